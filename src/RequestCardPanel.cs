using UnityEngine;

/// <summary>
/// Single instance: any later copy destroys itself in Awake.
/// </summary>
public class RequestCardPanel : MonoBehaviour
{
    public static RequestCardPanel instance;
    public CompanyModule.CompanyChatPanel _companyChatPanel;

    private void OnEnable()
    {
        if (GUIManager.instance != null)
            GUIManager.instance.ShowBottomMenu(false);
    }
    private void OnDisable()
    {
        // The bottom menu stays hidden while a friendly match is hosted.
        if (GUIManager.instance != null && NGNetworkManager.instance != null && !NGNetworkManager.instance.IsFriendlyMatchHosting)
            GUIManager.instance.ShowBottomMenu(true);
    }
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    public void OnItemClick(string cardType, string cardName, string cardRarity)
    {
        // Hidden before the request is created so that the chat panel is in front.
        gameObject.SetActive(false);
        _companyChatPanel.CreateDonationRequest(cardType, cardName, cardRarity);
    }
}
