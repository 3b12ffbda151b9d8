/*
 * Shows the player's gold, keys and stamina in a top bar, refreshing them on every enable and
 * whenever ProfileManager or StaminaManager raise their update events. Each frame, Update drives a
 * mm:ss countdown label while stamina is generating and hides it otherwise. Callers can fire
 * highlight or spent animator triggers, count a key label from an old amount to a new one over one
 * second, toggle the direct child buttons, open the shop and play a fuel gain animation. Instance
 * is set in Start, so it stays null until a menu has started; OnDestroy removes the event
 * subscriptions.
 */
using UnityEngine;
using System.Text;
using TMPro;
using System.Collections;
using UnityEngine.UI;

public class TopMenu : MonoBehaviour
{
    #region Members

    /// <summary>
    /// Assigned in Start; each TopMenu that starts replaces the previous reference.
    /// </summary>
    public static TopMenu Instance;

    public TextMeshProUGUI m_GoldLabel;
    public TextMeshProUGUI m_SilverKeysLabel;
    public TextMeshProUGUI m_GoldenKeysLabel;

    public TextMeshProUGUI m_StaminaLabel;
    public TextMeshProUGUI m_StaminaTimer;
    public GameObject GoldContainer;

    public Animator FuelGainAnimator;

    [Header("Animator")]
    public Animator CurrencyAnimator;
    
    /// <summary>
    /// Reused for every timer update and emptied by setting Length to 0.
    /// </summary>
    StringBuilder sb = new StringBuilder ();
    /// <summary>
    /// These start at -1, so the first timer update differs from them and writes the label.
    /// </summary>
    int _currentMinutes = -1;
    int _currentSeconds = -1;

    #endregion

    #region Methods

    void Start () {
        // Refresh can run from these events while the menu is inactive; its own guard skips that
        // case.
        ProfileManager.OnCurrencyUpdate += Refresh;
        StaminaManager.OnStaminaUpdate += Refresh;

        Instance = this;
    }

    void OnDestroy () {
        ProfileManager.OnCurrencyUpdate -= Refresh;
        StaminaManager.OnStaminaUpdate -= Refresh;
    }

    void OnEnable () {
        Refresh ();
    }

    public void ShowSpentCurrencyHighlight (InGameCurrency inGameCurrency) {
        if (CurrencyAnimator == null) {
            return;
        }

        switch (inGameCurrency) {
            case InGameCurrency.GOLD:
                CurrencyAnimator.TrySetTrigger ("spent_gold");
                break;
            case InGameCurrency.SILVER_KEYS:
                CurrencyAnimator.TrySetTrigger ("spent_silver_key");
                break;
            case InGameCurrency.GOLDEN_KEYS:
                CurrencyAnimator.TrySetTrigger ("spent_gold_key");
                break;
            case InGameCurrency.ENERGY:
                CurrencyAnimator.TrySetTrigger ("spent_fuel");
                break;
        }
    }

    public void ShowSpentAmountRoutine (InGameCurrency inGameCurrency, int oldAmount, int newAmount) {
        // Both key labels must be assigned even though only one is animated; any currency other
        // than the two key types does nothing.
        if (m_GoldenKeysLabel == null || m_SilverKeysLabel == null) {
            return;
        }

        switch (inGameCurrency)
        {
            case InGameCurrency.GOLDEN_KEYS:
                StartCoroutine (SetAmountOnLabelRoutine (m_GoldenKeysLabel, oldAmount, newAmount));
                break;
            case InGameCurrency.SILVER_KEYS:
                StartCoroutine (SetAmountOnLabelRoutine (m_SilverKeysLabel, oldAmount, newAmount));
                break;
        }
    }

    IEnumerator SetAmountOnLabelRoutine (TextMeshProUGUI label, int oldAmount, int newAmount) {
        float routineTime = 1f;
        float step = 0.0f;
        
        // Step grows by deltaTime per second of routineTime. For example, going from 10 to 4, step
        // 0.5 shows 7. The cast truncates toward zero, and Mathf.Lerp clamps step, so an overshoot
        // past 1 on the last frame still shows exactly newAmount.
        while (step < 1.0f) {
            step += Time.deltaTime / routineTime;
            label.text = ((int) Mathf.Lerp (oldAmount, newAmount, step)).ToString ();
            yield return null;
        }
    }

    public void ShowCurrencyHighlight (InGameCurrency inGameCurrency) {
        if (CurrencyAnimator == null) {
            return;
        }

        switch (inGameCurrency) {
            case InGameCurrency.GOLD:
                CurrencyAnimator.TrySetTrigger ("highlight_gold");
                break;
            case InGameCurrency.SILVER_KEYS:
                CurrencyAnimator.TrySetTrigger ("highlight_silver_key");
                break;
            case InGameCurrency.GOLDEN_KEYS:
                CurrencyAnimator.TrySetTrigger ("highlight_gold_key");
                break;
            case InGameCurrency.ENERGY:
                CurrencyAnimator.TrySetTrigger ("highlight_fuel");
                break;
        }
    }

    public void SetButtonInteractibilites (bool state) {
        // Only direct children are visited, and each button is written only when its state
        // differs.
        foreach (Transform child in transform) {
            Button currentButton = child.GetComponent<Button> ();

            if (currentButton == null) {
                continue;
            }

            if (currentButton.interactable != state) {
                currentButton.interactable = state;
            }
        }
    }

    void Refresh () {
        // A destroyed or inactive TopMenu instance may still be
        // refreshed through the update events so we must ignore it.
        if (this == null || gameObject == null || !gameObject.activeSelf) {
            return;
        }
        
        if (m_GoldLabel != null) {
            // Zero and negatives are written as "0" because # placeholders print no digit for
            // zero; the custom format groups digits in threes with spaces, so 1234567 becomes "1
            // 234 567".
            if (ProfileManager.m_PlayerGold <= 0) {
                m_GoldLabel.text = "0";
            }
            else {
                m_GoldLabel.text = ProfileManager.m_PlayerGold.ToString ("### ### ###");
            }
        }
        if (m_SilverKeysLabel) {
            m_SilverKeysLabel.text = ProfileManager.m_PlayerSilverKeys.ToString ();
        }
        if (m_GoldenKeysLabel) {
            m_GoldenKeysLabel.text = ProfileManager.m_PlayerGoldenKeys.ToString ();
        }

        // With no StaminaManager instance, the label shows the fixed text "10/10".
        if (!StaminaManager.instance) {
            if (m_StaminaLabel) {
                m_StaminaLabel.text = "10/10";
            }
            return;
        }

        // A current amount of -1 also falls back to "10/10".
        if (m_StaminaLabel && StaminaManager.instance.currentStaminaAmount != -1) {
            m_StaminaLabel.text = StaminaManager.instance.currentStaminaAmount + "/" + StaminaManager.instance.maxStaminaAmount;
        }
        else if (m_StaminaLabel) {
            m_StaminaLabel.text = "10/10";
        }
    }

    void Update () {
        if (StaminaManager.instance == null || m_StaminaTimer == null) {
            return;
        }

        if (StaminaManager.instance.IsGenerating) {
            UpdateStaminaTimer ();
        }
        else if (m_StaminaTimer.gameObject.activeInHierarchy) {
            m_StaminaTimer.gameObject.SetActive (false);
        }
    }

    void UpdateStaminaTimer () {
        if (m_StaminaTimer != null) {
            if (!m_StaminaTimer.gameObject.activeInHierarchy) {
                m_StaminaTimer.gameObject.SetActive (true);
            }

            float t = StaminaManager.instance.timer;
            // For example, t = 125.7 gives minutes 2 and seconds 5, shown as "02:05"; 100 minutes
            // or more print three digits.
            int minutes = Mathf.FloorToInt (t / 60F);
            int seconds = Mathf.FloorToInt (t) % 60;
            // The label is rebuilt only when the whole second changes, not on every frame.
            if (minutes != _currentMinutes || seconds != _currentSeconds) {
                _currentMinutes = minutes;
                _currentSeconds = seconds;
                sb.Length = 0;
                if (_currentMinutes < 10) {
                    sb.Append ('0');
                }
                sb.AppendNumber (_currentMinutes);
                sb.Append (':');
                if (_currentSeconds < 10) {
                    sb.Append ('0');
                }
                sb.AppendNumber (_currentSeconds);
                m_StaminaTimer.text = sb.ToString ();
            }
        }
    }

    public void GoToStore () {
        if (GUIManager.instance == null) {
            return;
        }

        // Opening the shop is a no-op when it is already open, when the army panel is open and
        // LobbyMainMenu.HasEnoughCards(true) is false, or when GUIManager disallows changing
        // menus.
        if (GUIManager.CurrentPanel == GUIManager.Panel.ShopPanel) {
            return;
        }

        if (GUIManager.CurrentPanel == GUIManager.Panel.ArmyPanel && !LobbyMainMenu.HasEnoughCards (true)) {
            return;
        }

        if (GUIManager.instance.AllowedToGoToDifferentMenu) {
            GUIManager.instance.ChangeTo (GUIManager.Panel.ShopPanel);
        }
    }

    public void PlayFuelGain () {
        // Fires the "ResourceGain" trigger only when an animator is assigned.
        if (FuelGainAnimator != null) {
            FuelGainAnimator.SetTrigger ("ResourceGain");
        }
    }
    #endregion
} // End of class: TopMenu
