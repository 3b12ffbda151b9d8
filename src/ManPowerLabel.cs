/*
 * Shows the player's team manpower as a whole number, updated from MatchManager's manPowerChanged
 * event while enabled. On enable it shows the configured PVP_START_SUPPLY (default 4) until the
 * first event arrives.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ManPowerLabel : MonoBehaviour
{
    public Text m_Label;
    public Text _rateLabel;

    WaitForSeconds m_Wait;

    void OnEnable()
    {
        if(!m_Label)
        {
            m_Label = GetComponent <Text>();
        }
        
        if(MatchManager.instance)
        {
            MatchManager.instance.manPowerChanged += ManPowerChanged;
        }

        ManPowerChanged(Squad.playerInstance.team, GameConfig.GetConfigValue ("PVP_START_SUPPLY", 4f));
    }

    void OnDisable()
    {
        StopAllCoroutines();

        // Matches the subscription in OnEnable, so each enable adds exactly one handler.
        if(MatchManager.instance)
        {
            MatchManager.instance.manPowerChanged -= ManPowerChanged;
        }
    }

    void ManPowerChanged(int team, float value)
    {
        // Events for other teams are ignored; the value is floored, so 3.9 shows as "3".
        if (team == Squad.playerInstance.team && m_Label)
        {
            m_Label.text = Mathf.FloorToInt(value).ToString();
        }
    }

    /// <summary>
    /// Loops forever, writing the floored manpower and the base increase rate, such as "10/sec", on
    /// each pass.
    /// </summary>
    IEnumerator UpdateLabel()
    {
        int baseIncreaseRate = GameConfig.GetConfigValue("MAN_POWER_LABEL_BASE_INCREASE_RATE", 10);
        int baseIncreaseEnergyRate = GameConfig.GetConfigValue("MAN_POWER_LABEL_BASE_INCREASE_ENERGY_RATE", 5); 

        while (true)
        {
            if(Squad.playerInstance && MatchManager.instance)
            {
                if(m_Label)
                {
                	m_Label.text = Mathf.FloorToInt(MatchManager.instance.GetManPower( Squad.playerInstance.team)).ToString();
                }
				if(_rateLabel)
				{
					int currentRate = baseIncreaseRate;

					_rateLabel.text = currentRate + "/sec";
				}
            }

            yield return m_Wait;
        }
    }
}
