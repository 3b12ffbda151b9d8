/*
 * Each time this object is enabled, selects the assigned input field and simulates a click so it
 * takes focus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AutoKeyboardPopUp : MonoBehaviour
{
    public InputField inputField;

    void OnEnable()
    {
        EventSystem.current.SetSelectedGameObject(this.inputField.gameObject, null);
        this.inputField.OnPointerClick(new PointerEventData(EventSystem.current));
    }
}
