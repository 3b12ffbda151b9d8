/*
 * Fills one collection card for either a squad type or a command type. Each entry method reads the
 * portrait, rank, unlock level and required officer from its own manager, sets the labels, and
 * then passes the officer to SetOfficerInsignia. Each call overwrites unlockLevel and notFound, so
 * the read-only properties report whichever preview ran last. Comparing the unlock level with
 * ProfileManager.m_PlayerRank decides which label is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using PlayerUnitsModule;

public partial class CardCollectionItemPreview : MonoBehaviour
{
    #region Member variables
    [Header( "Visual Info" )]
    public Image CardPortraitSprite = null;
    public Image OfficersInsignia = null;
    public TextMeshProUGUI UnlockLevelText = null;

    private int unlockLevel;
    private string unlockLevelString = string.Empty;

    private bool notFound = true;
    public GameObject LegendaryStarStatus, UnlockLabel, NotFoundLabel, OfficersInsigniaContent;
    #endregion Member variables

    #region Properties
    public int UnlockLevel {
        get { return unlockLevel; }
    }

    public bool IsNotFound {
        get { return notFound; }
    }
    #endregion Properties

    #region Member functions
    internal void ShowUnitPreview( CharacterManager.SquadTypes squadType )
    {
        // The legendary star is active only when the rank is exactly 5.
        ToolKit.SetActive( LegendaryStarStatus, CharacterManager.GetRank( squadType ) == 5 );

        // Set the unit portrait, based on his character type.
        if( CardPortraitSprite != null ) {
            CardPortraitSprite.sprite = PlayerUnitsManager.GetCardSprite( squadType );
        }
        
        unlockLevel = CharacterManager.GetUnlockLevel( squadType );
        unlockLevelString = unlockLevel.ToString();

        // UnlockLabel shows only when the unlock level is above the player's rank: level 7 at rank
        // 5 shows it, while level 5 at rank 5 hides it.
        ToolKit.SetActive( UnlockLabel, unlockLevel > ProfileManager.m_PlayerRank );

        UnlockLevelText.text = unlockLevelString;

        // notFound is the exact opposite of the UnlockLabel test, so one of the two labels ends up
        // active: level 3 at rank 5 gives notFound true.
        notFound = unlockLevel <= ProfileManager.m_PlayerRank;

        ToolKit.SetActive( NotFoundLabel, notFound );

        SetOfficerInsignia( CharacterManager.GetPreconditionOfficer( squadType ) );
    }

    internal void ShowCommandPreview( CommandManager.CommandTypes commandType )
    {
        ToolKit.SetActive( LegendaryStarStatus, CommandManager.GetRank( commandType ) == 5 );

        // Set the command portrait, based on its command type.
        if( CardPortraitSprite != null ) {
            CardPortraitSprite.sprite = PlayerCommandsManager.GetCardSprite( commandType );
        }

        unlockLevel = CommandManager.GetUnlockLevel( commandType );
        unlockLevelString = unlockLevel.ToString();

        notFound = unlockLevel <= ProfileManager.m_PlayerRank;

        // !notFound is the same unlockLevel > m_PlayerRank test used in the squad path, reusing
        // the flag computed just above.
        ToolKit.SetActive( UnlockLabel, !notFound );

        UnlockLevelText.text = unlockLevelString;

        ToolKit.SetActive( NotFoundLabel, notFound );

        SetOfficerInsignia( CommandManager.GetPreconditionOfficer( commandType ) );
    }

    private void SetOfficerInsignia( Officer.OfficerType officer )
    {
        // A missing insignia Image hides the whole insignia group, just as an officer type of NONE
        // does, so no sprite is assigned.
        if( officer == Officer.OfficerType.NONE ||
            OfficersInsignia == null ) {
            ToolKit.SetActive( OfficersInsigniaContent, false );
            return;
        }

        ToolKit.SetActive( OfficersInsigniaContent, true );

        OfficersInsignia.sprite = Officer.OfficerManager.GetOfficerIcon( officer );
    }

    #endregion Member functions
}
