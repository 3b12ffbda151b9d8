/*
 * Shows one team's remaining points as text and a fill bar, plus the team name. A coroutine
 * refreshes them every frame while a match is starting or running. The team number can be swapped
 * so that a label set up for team 0 shows the local player's team. Names also update through
 * MatchManager.onNamesChanged, which is subscribed while the label is enabled.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class TeamPointsLabel : MonoBehaviour {
	public int m_Team;
	/// <summary>
	/// Team as set in the inspector, captured in Awake before any swap so the swap can be undone.
	/// </summary>
	private int m_OriginalTeam;
	public Text m_Label;
	public Image m_Bar;
	public Text m_PlayerNameLabel;

    bool needInit = true;

	void Awake()
	{
		m_OriginalTeam = m_Team;
	}
	
	void OnEnable()
	{
        // Forces the team check to run again each time the label is enabled.
        needInit = true;

        if (!m_Label) m_Label = GetComponent<Text>();
		// Falls back to a Text on this object and an Image on the parent.
		if (!m_Bar) m_Bar = transform.parent ? transform.parent.GetComponent<Image>() : null;

		if (m_PlayerNameLabel)
		{
			m_PlayerNameLabel.text = string.Empty;
		}

		if(m_Label)
		{
			m_Label.text = string.Empty;
		}

		if(m_Bar)
		{
			m_Bar.fillAmount = 1f;
		}
		
        InitTeam();
        if (m_PlayerNameLabel) m_PlayerNameLabel.color = MatchManager.GetTeamColor(m_Team);

		MatchManager.onNamesChanged += OnNamesChanged;
		if (m_PlayerNameLabel)
		{
			m_PlayerNameLabel.text = !MatchManager.instance ? string.Empty : MatchManager.instance.GetTeamName(m_Team);
		}


        StartCoroutine(UpdateLabel());
	}

	void OnDisable()
	{
		MatchManager.onNamesChanged -= OnNamesChanged;
	}

    void InitTeam()
    {
        // Runs once per enable, and only after the player's squad has a team other than -1. With
        // the player on team 1, a label set to 0 switches to 1 and one set to 1 switches to 0; a
        // player on team 0 brings back the inspector value.
        if (needInit && Squad.playerInstance && Squad.playerInstance.team != -1)
        {
            if (Squad.playerInstance.team > 0 && m_OriginalTeam == m_Team)
            {
                m_Team = m_Team == 0 ? 1 : 0;
            }
            else if (Squad.playerInstance.team == 0 && m_OriginalTeam != m_Team)
            {
                m_Team = m_OriginalTeam;
            }
            needInit = false;
            if (m_PlayerNameLabel) m_PlayerNameLabel.color = MatchManager.GetTeamColor(m_Team);
        }
    }

    void OnNamesChanged(string team0, string team1)
	{
		if (!m_PlayerNameLabel)
		{
			return;
		}

		m_PlayerNameLabel.text = m_Team == 0 ? team0 : team1;
	}

    IEnumerator UpdateLabel()
    {
        while (true)
        {
            if (MatchManager.instance)
            {
                if (MatchManager.instance.matchStarted || MatchManager.instance.matchStarting)
                {
                    if (!MatchManager.instance.resultSequence)
                    {
                        InitTeam();
                        // Fill is current points over initial points for the shown team, so 150 of
                        // 300 gives 0.5.
                        float total = (float)MatchManager.instance.GetTeamPoints(m_Team) / (float)(m_Team == 0 ? MatchManager.instance.m_InitialTeam0Points : MatchManager.instance.m_InitialTeam1Points);
                        if (m_Label)
                        {
                            m_Label.text = MatchManager.instance.GetTeamPoints(m_Team).ToString();
                        }

                        if (m_Bar)
                        {
                            m_Bar.fillAmount = total;
                        }

                        if (m_PlayerNameLabel)
                        {
                            m_PlayerNameLabel.text = MatchManager.instance.GetTeamName(m_Team);
                        }
                    }
                }
            }

            yield return null;
        }
    }
}
