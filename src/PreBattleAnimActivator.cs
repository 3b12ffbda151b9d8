/*
 * Fills the pre-battle intro's name labels, rank insignias and show-off achievement badge for the
 * local player and the opponent from MatchManager name and rank events. The handlers are attached
 * while the object is enabled and removed on disable, and OnEnable first hides both insignias.
 * OnNamesChanged puts the local squad's name on the player label whichever argument carries it,
 * and OnRanksChanged swaps in rank sprites for positive ranks.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class PreBattleAnimActivator : MonoBehaviour
{
    public Text playerNameLabel;
    public Text opponenNameLabel;
    public Image playerRankSprite;
    public Image playerShowOffAchievement =null;
    public Image opponentRankSprite;
    public Image opponentShowOffAchievement = null;
    /// <summary>
    /// Child named "BattleStart", looked up in Awake; stays null when there is no such child.
    /// </summary>
    private GameObject battleStart;

    void Awake()
    {
        if(battleStart == null)
        {
            Transform beginAnimTrans = transform.Find("BattleStart");
            if (beginAnimTrans != null)
                battleStart = beginAnimTrans.gameObject;
        }
    }

    void OnEnable()
    {
        if (playerRankSprite)
        {
            playerRankSprite.gameObject.SetActive(false);
        }

        if (opponentRankSprite)
        {
            opponentRankSprite.gameObject.SetActive(false);
        }
        Subscribe();
    }

    void OnDisable()
    {
        UnSubscribe();
    }

    void Subscribe()
    {
        // Removing first keeps a single subscription per handler if Subscribe runs more than once.
        UnSubscribe();

        MatchManager.onNamesChanged += OnNamesChanged;
        MatchManager.onRanksChanged += OnRanksChanged;
    }

    void UnSubscribe()
    {
        MatchManager.onNamesChanged -= OnNamesChanged;
        MatchManager.onRanksChanged -= OnRanksChanged;
    }

    /// <summary>
    /// Activates the BattleStart child, when found, before filling the labels.
    /// </summary>
    void OnStartPreBattleAnim(string player, string opponent)
    {
        if (battleStart != null)
        {
            battleStart.SetActive(true);
        }

        OnNamesChanged(player, opponent);
    }

    void OnNamesChanged(string player, string opponent)
    {
        //player
        if (playerNameLabel != null)
        {
            // The local squad came as the player argument, so its own name, or a placeholder, goes
            // on the player label.
            if (Squad.playerInstance != null && Squad.playerInstance.playerName == player)
            {
                // Shows the localized "YOU" while the tutorial is unfinished and the name still
                // equals the device name, or when the name is "<unknown>".
                if ((!ProfileManager.m_TutorialCompleted && ProfileManager.m_PlayerName == SystemInfo.deviceName) || ProfileManager.m_PlayerName == "<unknown>")   //Replace with "YOU"
                {
                    playerNameLabel.text = I2.Loc.ScriptLocalization.Get("MoW/YOU");
                }
                else
                {
                    playerNameLabel.text = player;
                }

                // The insignia comes from the profile's medal rank but is left hidden.
                playerRankSprite.sprite = SpriteManager.Instance.GetRankInsignia(ProfileManager.m_CurrentMedalRank);
                playerRankSprite.gameObject.SetActive(false);

                SpriteManager.AchievementSprite achievementSprite = SpriteManager.Instance.GetAchievementMedal(ProfileManager.ShowOffAchievement.ID, ProfileManager.ShowOffAchievement.step);
                // In this branch the player's badge is hidden and its sprite cleared.
                if (playerShowOffAchievement != null)
                {
                    playerShowOffAchievement.gameObject.SetActive(false);
                    playerShowOffAchievement.sprite = null;
                }
            }
            else
            {
                // Any other case, including no local squad, puts the opponent argument on the
                // player label; the badge is shown only when an achievement sprite is found.
                playerNameLabel.text = opponent;

                playerRankSprite.sprite = SpriteManager.Instance.GetRankInsignia(ProfileManager.m_CurrentMedalRank);
                playerRankSprite.gameObject.SetActive(false);

                SpriteManager.AchievementSprite achievementSprite = SpriteManager.Instance.GetAchievementMedal(ProfileManager.ShowOffAchievement.ID, ProfileManager.ShowOffAchievement.step);
                if (playerShowOffAchievement != null)
                {

                    if (achievementSprite != null)
                    {
                        playerShowOffAchievement.sprite = achievementSprite.medalSprite;
                        playerShowOffAchievement.gameObject.SetActive(true);
                    }
                    else
                    {
                        playerShowOffAchievement.gameObject.SetActive(false);
                        playerShowOffAchievement.sprite = null;
                    }
                }
            }
        }

        //opponent
        if (opponenNameLabel != null)
        {
            // When the local squad is the opponent argument the names swap, so the player argument
            // appears on the opponent label.
            if (Squad.playerInstance != null && Squad.playerInstance.playerName == opponent)
            {
                opponenNameLabel.text = player;
                // Uses the medal rank of the first non-null author squad that is not the local
                // squad for the opponent insignia.
                for (int i = 0; i < Squad.allInstances.Count; i++)
                {
                    if (Squad.allInstances[i] != null && Squad.allInstances[i].isAuthorSquad && Squad.allInstances[i] != Squad.playerInstance)
                    {
                        opponentRankSprite.sprite = SpriteManager.Instance.GetRankInsignia(Squad.allInstances[i].PlayerMedalRank);
                        opponentRankSprite.gameObject.SetActive(false);
                        break;
                    }
                }
            }
            else
            {
                opponenNameLabel.text = opponent;

                for (int i = 0; i < Squad.allInstances.Count; i++)
                {
                    if (Squad.allInstances[i] != null && Squad.allInstances[i].isAuthorSquad && Squad.allInstances[i] != Squad.playerInstance)
                    {
                        opponentRankSprite.sprite = SpriteManager.Instance.GetRankInsignia(Squad.allInstances[i].PlayerMedalRank);
                        break;
                    }
                }
            }
        }

        // Outside ranked matches the opponent insignia is hidden, and the opponent's badge is
        // hidden in every case.
        if (NGNetworkManager.instance._matchCategory != MatchCategory.RankedMatch && opponentRankSprite != null)
        {
            opponentRankSprite.gameObject.SetActive(false);
        }

        if (opponentShowOffAchievement != null)
        {
            opponentShowOffAchievement.gameObject.SetActive(false);
        }
    }

    void OnRanksChanged(int player, int opponent)
    {
        // A rank of 0 or below keeps the current sprite; a positive rank loads "Ranks/" plus its
        // icon name from Resources, with the insignia kept hidden.
        if (playerRankSprite != null && player > 0)
        {
            playerRankSprite.gameObject.SetActive(false);
            playerRankSprite.sprite = Resources.Load<Sprite>("Ranks/" + ProfileManager.GetRankIcon(player));
        }

        if (opponentRankSprite != null && opponent > 0)
        {
            opponentRankSprite.gameObject.SetActive(false);
            opponentRankSprite.sprite = Resources.Load<Sprite>("Ranks/" + ProfileManager.GetRankIcon(opponent));
        }
    }
}
