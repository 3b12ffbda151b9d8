/*
 * Card request screen for the company chat. Each time it is enabled, it hides the bottom menu and
 * rebuilds its grid from the owned units and commands. Choosing an item closes the panel and
 * passes the card's type, name and rarity to the chat panel as a donation request. Disabling shows
 * the bottom menu again unless a friendly match is being hosted.
 */
using UnityEngine;
using PlayerCommandsModule;
using PlayerUnitsModule;

public class RequestCardPanel : MonoBehaviour
{
    public static RequestCardPanel instance;
    public CompanyModule.CompanyChatPanel _companyChatPanel;
    public GameObject RequestCardItem;
    public Transform CardGrid;

    private void OnEnable()
    {
        if (GUIManager.instance != null)
            GUIManager.instance.ShowBottomMenu(false);
        FillCardGrid();
    }

    /// <summary>
    /// One item per card the player owns, shown as the donate window shows it; tapping one requests it.
    /// </summary>
    private void FillCardGrid()
    {
        // Old items are removed first, so reopening the panel does not stack duplicates; Destroy
        // takes effect at the end of the frame.
        foreach (Transform item in CardGrid)
            Destroy(item.gameObject);
        foreach (PlayerCard card in PlayerUnitsManager._playerunits)
            Instantiate(RequestCardItem, CardGrid).GetComponent<CardCollectionItem>().ShowUnitDonateWindow(card.Id);
        foreach (PlayerCommand command in PlayerCommandsManager._playercommands)
            Instantiate(RequestCardItem, CardGrid).GetComponent<CardCollectionItem>().ShowCommandDonateWindow(command.Id);
    }
    private void OnDisable()
    {
        if (GUIManager.instance != null && NGNetworkManager.instance != null && !NGNetworkManager.instance.IsFriendlyMatchHosting)
            GUIManager.instance.ShowBottomMenu(true);
    }
    private void Awake()
    {
        // Keeps a single instance: a later copy destroys itself, so the static instance used by
        // RequestDonationCard stays the first one.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
    }

    public void OnItemClick(string cardType, string cardName, string cardRarity)
    {
        gameObject.SetActive(false);
        _companyChatPanel.CreateDonationRequest(cardType, cardName, cardRarity);
    }
}
