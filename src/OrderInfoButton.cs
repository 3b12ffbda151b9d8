/*
 * Opens and closes an info panel on request, and forces it closed whenever this component is
 * enabled or disabled. Panel must be assigned.
 */
using UnityEngine;

public partial class OrderInfoButton : MonoBehaviour
{
	private float saveTimeScale;
	public GameObject Panel;

	private void OnEnable()
	{
		Panel.SetActive(value: false);
	}

	public void OpenIconPanel()
	{
		Panel.SetActive(value: true);
	}

	public void CloseIconPanel()
	{
		Panel.SetActive(value: false);
	}

	private void OnDisable()
	{
		Panel.SetActive(value: false);
	}
}
