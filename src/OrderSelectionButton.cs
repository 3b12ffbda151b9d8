/*
 * A battle HUD order button whose remaining cooldown is drawn as a radial fill. ActivateCooldown
 * flips the button's enabled state, sets the time left and shows the cooldown object.
 * OnCooldownResume starts a coroutine that counts that time down in unscaled seconds, then
 * ConsumeCooldown flips the button back, zeroes the time, hides the cooldown object and clears the
 * resume delegate.
 */
using Orders;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class OrderSelectionButton : MonoBehaviour
{
	internal Action<float> onCooldownResume;

	public Image m_cooldownSprite;

	public Image m_bgImage;

	public Button m_selectionButton;

	public Text m_orderNameLabel;

	public Text m_cooldownLabel;

	public OrderSelection m_orderSelection;

	private OrderBase m_associatedOrder;

	private string m_associatedOrderName = string.Empty;

	private float m_buttonCooldownLeft;

	private bool m_hasCooldownBeenForwarded;

	private BattleHUD m_refToBattleHUD;
	public GameObject m_cooldownObject;

	private void Awake()
	{
		if ((bool)m_selectionButton)
		{
			m_selectionButton.enabled = false;
		}
		// Without an associated order, the button hides itself at once.
		if (m_associatedOrder != null)
		{
			m_associatedOrderName = m_associatedOrder.Name;
		}
		else
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private void Start()
	{
		// The button also hides itself when the GUI manager or its in-game panel's BattleHUD is
		// missing.
		m_refToBattleHUD = (GUIManager.instance ? GUIManager.instance.ingamePanel.GetComponent<BattleHUD>() : null);
		if (m_refToBattleHUD == null)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private void Update()
	{
		// Maps the time left onto a fixed 20-second span: 10 seconds left gives a fill of 0.5, and
		// more than 20 stays full because fillAmount is clamped to 0–1.
		m_cooldownSprite.fillAmount = m_buttonCooldownLeft / 20f;
	}

	internal void OnCooldownResume(float cooldownLeft)
	{
		m_buttonCooldownLeft = cooldownLeft;
		StartCoroutine(OrderCooldownCoroutine(cooldownLeft));
		// Unsubscribes itself, so one resume starts only one countdown.
		onCooldownResume -= OnCooldownResume;
	}

	public void ActivateOrder()
	{
	}

	internal void ActivateCooldown(float orderCooldown)
	{
		ToggleCollider();
		m_buttonCooldownLeft = orderCooldown;
		EnableCooldownVisuals();
	}

	private IEnumerator OrderCooldownCoroutine(float cooldownLeft)
	{
		float l_cooldownLeft = cooldownLeft;
		// The loop tests the field, not the local copy, so anything that zeroes
		// m_buttonCooldownLeft ends the countdown at the next check. Unscaled time keeps counting
		// during a pause.
		while (m_buttonCooldownLeft > 0f)
		{
			l_cooldownLeft -= Time.unscaledDeltaTime;
			m_buttonCooldownLeft = l_cooldownLeft;
			yield return new WaitForEndOfFrame();
		}
		ConsumeCooldown();
	}

	private void ConsumeCooldown()
	{
		// Toggling means each ActivateCooldown must be matched by one ConsumeCooldown for the
		// button to return to its previous state.
		ToggleCollider();
		m_buttonCooldownLeft = 0f;
		DisableCooldownVisuals();
		if (onCooldownResume != null)
		{
			Action<float> action = onCooldownResume;
			// Removing the delegate from itself leaves null, so every remaining subscriber is
			// dropped once the cooldown ends.
			onCooldownResume = (Action<float>)Delegate.Remove(action, onCooldownResume);
		}
	}

	private void ToggleCollider()
	{
		if (m_selectionButton != null)
		{
			m_selectionButton.enabled = !m_selectionButton.enabled;
		}
	}

	private void EnableCooldownVisuals()
	{
		if (m_cooldownObject != null)
		{
			m_cooldownObject.SetActive(value: true);
		}
	}

	private void DisableCooldownVisuals()
	{
		if (m_cooldownObject != null)
		{
			m_cooldownObject.SetActive(value: false);
		}
	}
}
