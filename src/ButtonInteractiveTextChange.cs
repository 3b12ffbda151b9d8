using UnityEngine;
using UnityEngine.UI;

public class ButtonInteractiveTextChange : MonoBehaviour
{
    public Button ParentButton;
    private Text MyLabel;

    // Use this for initialization
    void Start()
    {
        // Expects a Text component on this same object; without one Update does nothing.
        MyLabel = this.GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (ParentButton != null && MyLabel != null)
        {
            // Polled every frame because Button raises no event when interactable changes.
            MyLabel.color = ParentButton.interactable ? Color.white : Color.gray;
        }
    }
}
