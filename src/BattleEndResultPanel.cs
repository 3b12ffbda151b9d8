/*
 * Post-battle result panel. OnEnable fills in names and rank icons from MatchManager, clears the
 * clan and medal fields, and hides retry. SetBattleWinner then sets the victory, draw or defeat
 * text, the medal change, the music and any friendly-challenge report, all judged from the
 * client's team, and decides whether retry is allowed. Update keeps the retry button tied to the
 * continue button, and Continue and Retry run a one-second FadeOut that leads to the next panel or
 * restarts a campaign match. _winnerTeam is shared between SetBattleWinner and FadeOut, and -1
 * means a draw or no result yet.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.UI;
using I2.Loc;

public class BattleEndResultPanel : MonoBehaviour
{
	public Text BattleResultLabel = null;
	
	[Header("Client")]
	public Text ClientNameLabel = null;
	public Text ClientClanNameLabel = null;
	public Text ClientMedalsGainLabel = null;
	public Image ClientClanIconSprite = null;
	public Image ClientRankIconSprite = null;
	public Image ClientMedalsGainSprite = null;

	
	[Header("Opponent")]
	public Text OpponentNameLabel = null;
	public Text OpponentClanNameLabel = null;
	public Image OpponentClanIconSprite = null;
	public Image OpponentRankIconSprite = null;

	/// <summary>
	/// Reset to -1 in OnDisable. If FadeOut runs without a fresh SetBattleWinner, the draw screen
	/// is chosen.
	/// </summary>
	private int _winnerTeam = -1;
	
	[Space]

	public Button ContinueOkButton = null;
	public Button RetryButton = null;

    /// <summary>
    /// Retry is offered only while _tryCount is below this. With 1, the first campaign loss allows
    /// one retry and the next loss does not.
    /// </summary>
    public int MaxRetryCount = 1;

    private bool _allowRetry = false;

    /// <summary>
    /// Not reset by OnEnable or OnDisable; only Retry raises it and only ResetRetryCount clears it.
    /// </summary>
    private int _tryCount = 0;

	/// <summary>
	/// Fetched from the same GameObject in Awake. It may be null, so every use is guarded.
	/// </summary>
	private Animator _battleResultAnimator = null;
	
	void Awake(){
		_battleResultAnimator = gameObject.GetComponent<Animator>();
	}
	
	void Update(){
		// Each frame, the retry button copies the continue button's own active state while retry
		// is allowed, and is hidden otherwise.
		if (RetryButton)
		{
            if (ContinueOkButton && _allowRetry)
            {
                RetryButton.gameObject.SetActive(ContinueOkButton.gameObject.activeSelf);
            }
            else
            {
                RetryButton.gameObject.SetActive(false);
            }
		}
	}
	

    void OnEnable()
    {
        // Without a MatchManager, nothing here is refreshed, including the button states and
        // _allowRetry.
        if (MatchManager.instance)
        {
            ShowClientName();

            if (ClientClanNameLabel)
            {
                ClientClanNameLabel.text = string.Empty;
            }

            if (ClientClanIconSprite)
            {
                Color tmpColor = ClientClanIconSprite.color;

                // The clan icon becomes fully transparent but keeps its RGB values and stays
                // active.
                ClientClanIconSprite.color = new Color(tmpColor.r, tmpColor.g, tmpColor.b, 0f);

            }

            if (ClientRankIconSprite)
            {
                // Team 0 takes team0xp and the other team takes team1xp. The XP becomes a rank,
                // the rank becomes an icon name, and the icon name becomes a sprite.
                int xp = Squad.playerInstance.team == 0 ? MatchManager.instance.team0xp : MatchManager.instance.team1xp;

                ClientRankIconSprite.sprite = SpriteManager.Instance.GetSprite(ProfileManager.GetRankIcon(ProfileManager.GetRankForXP(xp)));
            }

            if (OpponentNameLabel)
            {
                OpponentNameLabel.text = Squad.playerInstance.team == 0 ? MatchManager.instance.team1name : MatchManager.instance.team0name;
            }

            if (OpponentClanNameLabel)
            {
                OpponentClanNameLabel.text = string.Empty;
            }

            if (OpponentClanIconSprite)
            {

                Color tmpColor = OpponentClanIconSprite.color;
                tmpColor.a = 0f;

                OpponentClanIconSprite.color = tmpColor;

            }

            if(OpponentRankIconSprite)
            {
                // The mirror of the client lookup, so the opponent takes the other team's XP.
                int xp = Squad.playerInstance.team == 0 ? MatchManager.instance.team1xp : MatchManager.instance.team0xp;

                OpponentRankIconSprite.sprite = SpriteManager.Instance.GetSprite(ProfileManager.GetRankIcon(ProfileManager.GetRankForXP(xp)));
            }

            if (ClientMedalsGainLabel)
            {
                ClientMedalsGainLabel.text = string.Empty;
            }

            if (ContinueOkButton)
                ContinueOkButton.enabled = true;

            if (RetryButton)
            {
                // Continue and Retry disable these buttons, so they are re-enabled each time the
                // panel opens.
                RetryButton.enabled = true;
                RetryButton.gameObject.SetActive(false);
            }

            // Stays false until SetBattleWinner decides otherwise.
            _allowRetry = false;
        }
    }

    void ShowClientName()
    {
        if (ClientNameLabel == null)
            return;

        // && binds tighter than ||, so "You" is shown when the tutorial is unfinished and the name
        // still equals the device name, or whenever the name is "<unknown>".
        if (ProfileManager.m_TutorialCompleted == false && ProfileManager.m_PlayerName == SystemInfo.deviceName
        || ProfileManager.m_PlayerName == "<unknown>")
        {
            ClientNameLabel.text = ScriptLocalization.Get("MoW/YOU");
        }
        else
        {
            ClientNameLabel.text = ProfileManager.m_PlayerName;
        }
    }

    void OnDisable()
    {
        _winnerTeam = -1;
    }

    public void SetBattleWinner(int winnerTeam)
    {
        _winnerTeam = winnerTeam;

        // With no player squad, the client is treated as team 0.
        int clientTeam = (Squad.playerInstance != null) ? Squad.playerInstance.team : 0;

        if (ClientMedalsGainLabel != null)
        {
            // With 25 medals, a win shows "+25" in green, a loss "-25" in red and a draw "25" in
            // white. Zero shows "-" and leaves the sprite as it was.
            if (ProfileManager.m_LastResultMedals != 0)
            { // Have some medals to spare. Show them.
                if (ClientMedalsGainSprite != null)
                    ClientMedalsGainSprite.gameObject.SetActive(true);

                if (_winnerTeam == clientTeam)
                {
                    ClientMedalsGainLabel.text = '+' + ProfileManager.m_LastResultMedals.ToString();
                    ClientMedalsGainLabel.color = Color.green;
                }
                else if (_winnerTeam == -1)
                {
                    ClientMedalsGainLabel.text = ProfileManager.m_LastResultMedals.ToString();
                    ClientMedalsGainLabel.color = Color.white;
                }
                else
                {
                    ClientMedalsGainLabel.text = '-' + ProfileManager.m_LastResultMedals.ToString();
                    ClientMedalsGainLabel.color = Color.red;
                }
            }
            else
            {
                ClientMedalsGainLabel.text = "-";
            }
        }


		if (BattleResultLabel != null)
		{
			if (_winnerTeam == clientTeam)
			{
				BattleResultLabel.text = ScriptLocalization.Get("MoW/VICTORY");
                AudioManager.instance.PlayAmbient(false);
                StartCoroutine(AudioFadeOut.InterludeMusic(AudioManager.instance.musicSource, AudioManager.instance.victorySound, true));

                // On victory, a friendly match reports the result, while any other match updates
                // the clan chest progress when the player has a clan.
                if (MatchManager.FriendlyPvP)
                {
                    SendChallengeResultRequest(_winnerTeam, NetworkRequestManager.Instance, OnResultSent);
                }
                else if (!string.IsNullOrEmpty(ProfileManager.m_clanId))
                {
                    CompanyModule.CompanyMenu.Instance.CompanyInfoPanel.UpdateCompanyChestProgress();
                }
            }
            else if (_winnerTeam == -1)
			{
				BattleResultLabel.text = ScriptLocalization.Get("MoW/DRAW");
                AudioManager.instance.PlayAmbient(false);
                StartCoroutine(AudioFadeOut.InterludeMusic(AudioManager.instance.musicSource, AudioManager.instance.drawSound, true));
                // On a draw, only the side hosting the friendly match sends the report. A defeat
                // sends nothing.
                if (MatchManager.FriendlyPvP && NGNetworkManager.instance.IsFriendlyMatchHosting)
                {
                    SendChallengeResultRequest(_winnerTeam, NetworkRequestManager.Instance, OnResultSent);
                }
            }
            else
			{
				BattleResultLabel.text = ScriptLocalization.Get("MoW/DEFEAT");
                AudioManager.instance.PlayAmbient(false);
                StartCoroutine(AudioFadeOut.InterludeMusic(AudioManager.instance.musicSource, AudioManager.instance.defeatSound, true));
            }
				
		}

        if (MatchManager.FriendlyPvP)
        {
            _allowRetry = false;
        }
        else
        {
            // A draw also counts as not winning, so it allows retry in a campaign match when tries
            // remain.
            _allowRetry = _winnerTeam != clientTeam && (NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch) && _tryCount < MaxRetryCount;
        }
	}

    /// <summary>
    /// Posts {"bundle": {clanId, result, winner, loser}} to the challenge-result path with the
    /// player ID appended. Any winnerTeam other than -1 is reported as a win, with the local
    /// player's name as winner and the opposing team's name as loser. A draw names the client's
    /// team as winner and the other team as loser.
    /// </summary>
    public void SendChallengeResultRequest(int winnerTeam, NetworkRequestManager manager, System.Action<string> callback)
    {
        JSONObject _dataToSend = new JSONObject(JSONObject.Type.OBJECT);

        _dataToSend.AddField("clanId", ProfileManager.m_clanId);

        if (winnerTeam != -1)
        {
            _dataToSend.AddField("result", "win");
            _dataToSend.AddField("winner", ProfileManager.m_PlayerName);
            _dataToSend.AddField("loser", Squad.playerInstance.team == 0 ? MatchManager.instance.team1name : MatchManager.instance.team0name);
        }
        else
        {
            _dataToSend.AddField("result", "draw");
            _dataToSend.AddField("winner", Squad.playerInstance.team == 0 ? MatchManager.instance.team0name : MatchManager.instance.team1name);
            _dataToSend.AddField("loser", Squad.playerInstance.team == 0 ? MatchManager.instance.team1name : MatchManager.instance.team0name);
        }

        JSONObject _data = new JSONObject(JSONObject.Type.OBJECT);
        _data.AddField("bundle", _dataToSend);

        manager.LegacyRequest("/clan/member/challenge/result/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(_data), NetworkRequestManager.GetWWWHeader(_data), callback);
    }

    void OnResultSent(string response)
    {

    }

    /// <summary>
    /// Acts only when no medals were gained. It hides the medal sprite and blanks the "-" that
    /// SetBattleWinner may have written.
    /// </summary>
    public void CheckClientMedalsGain()
    {
        if (ProfileManager.m_LastResultMedals != 0) return;

        if (ClientMedalsGainSprite != null && ClientMedalsGainSprite.gameObject.activeInHierarchy == true)
        {
            ClientMedalsGainSprite.gameObject.SetActive(false);
        }

        if (ClientMedalsGainLabel != null)
        {
            ClientMedalsGainLabel.text = string.Empty;
        }
    }

    public void Continue()
    {
        // The buttons are disabled at once, so further clicks cannot start another FadeOut during
        // the wait.
        if (ContinueOkButton)
            ContinueOkButton.enabled = false;

        if (RetryButton)
            RetryButton.enabled = false;

        if (_battleResultAnimator)
        {
            _battleResultAnimator.SetTrigger("Continue");
        }

        StartCoroutine(FadeOut());
    }

    public void Retry()
    {
        // Counted before the fade, so the next SetBattleWinner compares against the updated count.
        ++_tryCount;

        if (ContinueOkButton)
            ContinueOkButton.enabled = false;

        if (RetryButton)
            RetryButton.enabled = false;

        if (_battleResultAnimator)
        {
            _battleResultAnimator.SetTrigger("Continue");
        }

        StartCoroutine(FadeOut(true));
    }

    public void ResetRetryCount()
    {
        _tryCount = 0;
    }

    /// <summary>
    /// Waits one second of level time, checked at the end of each frame, then clears the Continue
    /// trigger so the next showing starts without it set.
    /// </summary>
    IEnumerator FadeOut(bool _retry = false)
    {
        float inTime = 1f;
        float startTime = Time.timeSinceLevelLoad;

        while ((Time.timeSinceLevelLoad - startTime) < inTime)
        {
            yield return new WaitForEndOfFrame();
        }

        if (_battleResultAnimator != null)
            _battleResultAnimator.ResetTrigger("Continue");
            
        if (_retry == true)
        {
            // The order matters here: the network is unwound, the connecting screen is shown, and
            // the host is stopped and given two seconds before the campaign menu's requests start.
            NGNetworkManager.instance.backDelegate();

            GUIManager.instance.ShowConnectingScreen(MatchCategory.CampaignMatch);

            yield return StartCoroutine(WaitStopHost());

            StartCoroutine(GUIManager.instance.campaignMenuPanel.GetComponent<CampaignMenu>().WaitForRequests());
        }
        else
        {
            if (MatchManager.FriendlyPvP)
            {
                // After a friendly match, the panel returns to company chat and clears the
                // friendly-match flags and search timers.
                NGNetworkManager.instance.SimpleBackClbk(false);

                GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);

                MatchManager.FriendlyPvP = false;
                MatchManager.CreatedFriendlyMatch = false;
                NGNetworkManager.FriendlyMatchSearchTime = 0;
                NGNetworkManager.FriendlyMatchSearchStartTime = 0;
            }
            else
            {
                // Picks the screen from the result relative to the client's team.
                int clientTeam = (Squad.playerInstance != null) ? Squad.playerInstance.team : 0;
                // For example, with clientTeam 1 and winner 0, the expression gives 1 and leads to
                // the defeat screen. A winner of -1 reaches the default case.
                switch (_winnerTeam == clientTeam ? 0 : (_winnerTeam == -1 ? -1 : 1))
                {
                    case 0:
                        GUIManager.instance.ChangeTo(GUIManager.Panel.VictoryScreen);
                        break;
                    case 1:
                        GUIManager.instance.ChangeTo(GUIManager.Panel.DefeatScreen);
                        break;
                    default:
                        GUIManager.instance.ChangeTo(GUIManager.Panel.DrawScreen);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// A fixed two-second wait after StopHost, with no check that the host has actually stopped.
    /// </summary>
    IEnumerator WaitStopHost()
	{
		NGNetworkManager.instance.StopHost ();

		yield return new WaitForSeconds (2f);
	}
}
