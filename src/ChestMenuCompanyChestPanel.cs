/*
 * Fetches the company chest state from the server and switches this panel between an
 * ongoing-progress container, a waiting countdown, and handing the claim over to ChestMenu's free
 * unlock button. GetCompanyChestCanAfford sends the request, and CompanyChestProgressCallback
 * parses the reply into the same win and contributor fields that ChestMenu uses. It then picks
 * which container to show. It works only through ChestMenu.Instance and touches no other ChestMenu
 * state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using P31RestKit;
using ChatModule;
using CompanyModule;

public partial class ChestMenuCompanyChestPanel : MonoBehaviour
{
    public Text WaitingNextAvailableText;
    private string endtime;
    /// <summary>
    /// Starts as true, so the chest counts as claimed until the response marks this player's entry
    /// otherwise.
    /// </summary>
    private bool _hasClaimed = true;
    private List<string> contributorsIds = new List<string>();
    public GameObject _loadingIcon, _waitingNextContainer, _onGoingContainer;

    private string playerId
    {
        get { return ProfileManager.m_PlayerId; }
    }
    

    /// <summary>
    /// True only when team wins reach tier 1, the player is a contributor with enough personal
    /// wins, and has not claimed yet.
    /// </summary>
    public bool IsCompanyChestUnlockable
    {
        get
        {
            if (_wins >= _tier1WinReq && contributorsIds.Contains(playerId) && _playerCurrentWins >= _playerWinReq && !_hasClaimed)
            {
                return true;
            }

            return false;
        }
    }

    private int GetPlayerWinsNeeded

    {
        get
        {
            if (_playerWinReq - _playerCurrentWins <= 0)
            {
                return 0;
            }
            return (_playerWinReq - _playerCurrentWins);
        }
    }

    private int _tier3WinReq;
    private int _tier2WinReq;
    private int _tier1WinReq;
    private int _playerWinReq;
    private int _playerCurrentWins;
    private List<int> _chestWinRequirements;
    private int _wins;

    #region Company Chest

    public void GetCompanyChestCanAfford()
    {
        if (this == null)
        {
            return;
        }

        // The request is skipped when there is no network manager, which leaves the loading icon
        // and containers as they were.
        if (NetworkRequestManager.Instance != null)
            ChatModuleRequests.SendCompanyChestGetRequest(NetworkRequestManager.Instance, CompanyChestProgressCallback);
    }


    #endregion

    private void CompanyChestProgressCallback(string data)
    {
        if (this == null)
        {
            return;
        }

        // The loading icon is hidden before the active check, so it goes away even when the panel
        // is not showing.
        ToolKit.SetActive(_loadingIcon, false);
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
       

        

        JSONObject json = new JSONObject(data);
        if (json == null)
        {
            return;
        }

        if (json.HasField("status"))
        {
            bool status = json.GetBool("status");
            _wins = json.GetInt("wins");
            endtime = json.GetString("end_time");

            _playerCurrentWins = 0;
            contributorsIds = new List<string>();

            for (int i = 0; i < json["contributors"].Count; i++)
            {
                string contributorId = json["contributors"][i].GetString("contributorId");
                contributorsIds.Add(contributorId);
                if (playerId == contributorId)
                {
                    _hasClaimed = json["contributors"][i].GetBool("hasClaimed");
                    _playerCurrentWins = json["contributors"][i].GetInt("wins");
                }
            }


            if (json.HasField("config"))
            {
                _tier3WinReq = json["config"].GetInt("tier3WinRequirement");
                _tier2WinReq = json["config"].GetInt("tier2WinRequirement");
                _tier1WinReq = json["config"].GetInt("tier1WinRequirement");
                _playerWinReq = json["config"].GetInt("playerWinRequirement", 1);

                _chestWinRequirements = new List<int>() { _tier1WinReq, _tier2WinReq, _tier3WinReq };
            }

            // A true status shows the ongoing container and hides the countdown.
            if (status)
            {
                ToolKit.SetActive(_waitingNextContainer, false);
                CompanyChestProgressPanel onGoingContainer = _onGoingContainer == null ? null : _onGoingContainer.GetComponent<CompanyChestProgressPanel>();

                ToolKit.SetActive(_onGoingContainer, true);

            }
            else
            {
                ToolKit.SetActive(_onGoingContainer, false);
                ToolKit.SetActive(_waitingNextContainer, false);
                // With status false, an unclaimable chest shows a countdown to end_time, and a
                // claimable one shows ChestMenu's unlock button and hides this panel.
                if (!IsCompanyChestUnlockable)
                {
                    DateTimeOffset parsedEndTime, parsedCurrentTime;

                    if (DateTimeOffset.TryParse(endtime, out parsedEndTime))
                    {
                        // The current time is the UTC clock sent through its round-trip "o"
                        // string. Example: end 10:00 UTC at 09:30 gives a 30-minute span for
                        // ParseTime.
                        if (!DateTimeOffset.TryParse(DateTime.UtcNow.ToString("o"), out parsedCurrentTime))
                            Debug.LogError("*** ChestMenuCompanyChestPanel.CompanyChestProgressCallback: DateTimeOffset.TryParse Failed!", null);
                        var diff = parsedEndTime - parsedCurrentTime;
                        // An end time already passed shows "0" instead of a negative span.
                        if (diff.TotalSeconds < 0)
                        {
                            WaitingNextAvailableText.text = ScriptLocalization.Get("MoW/CHEST_DAILY_NEXT_AVAILABLE") + " " + "0";
                        }
                        else
                        {
                            WaitingNextAvailableText.text = ScriptLocalization.Get("MoW/CHEST_DAILY_NEXT_AVAILABLE") + ProfileManager.Instance.ParseTime(diff);
                        }

                        ToolKit.SetActive(_waitingNextContainer, true);
                    }
                    else
                    {
                        Debug.Log("Parse Error! \nendtime: " + endtime);
                    }
                }
                else
                {
                    //Player can claim here, it should be the right panel
                    if (ChestMenu.Instance != null)
                    {
                        ToolKit.SetActive(ChestMenu.Instance.m_FreeChestUnlockButton, true);
                    }

                    ToolKit.SetActive(gameObject, false);
                }
            }
        }
        else
        {
            // A response without "status" hides the claim button and shows the time until the next
            // chest, read from msg.nextIn.
            ToolKit.SetActive(_onGoingContainer, false);

            if (ChestMenu.Instance != null)
            {
                ToolKit.SetActive(ChestMenu.Instance.m_FreeChestUnlockButton, false);
            }

            endtime = json["msg"].GetString("nextIn");

            DateTimeOffset parsedEndTime;
            if (DateTimeOffset.TryParse(endtime, out parsedEndTime))
            {
                var diff = parsedEndTime - DateTime.UtcNow;
                WaitingNextAvailableText.text = ScriptLocalization.Get("MoW/CHEST_DAILY_NEXT_AVAILABLE") + ProfileManager.Instance.ParseTime(diff);
            }
            else
            {
                Debug.Log("Parse Error! \nendtime: " + endtime);
            }

            ToolKit.SetActive(gameObject, true);
            ToolKit.SetActive(_waitingNextContainer, true);
        }
    }
}
