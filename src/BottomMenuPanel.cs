/*
 * Holds the bottom menu tabs, tracks the selected one in a static field shared with
 * BottomMenuItem, and drives their Animator "Selected" flags. It also shows an offer badge once
 * the IAP offers have loaded and one of them is unacknowledged. While started, a coroutine polls
 * the company chat every few seconds from the last message id stored in PlayerPrefs. It turns
 * challenge and donation messages into calls on CompanyChatIndicator.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using TMPro;
using P31RestKit;
using System.Collections.Generic;
using I2.Loc;
using ChatModule;

public partial class BottomMenuPanel : MonoBehaviour
{
    public static BottomMenuPanel Instance;
    /// <summary>
    /// Static, so the selection survives this panel being disabled and re-enabled, and
    /// BottomMenuItem.OnClick reads it directly.
    /// </summary>
    public static BottomMenuItem _activeItem;

    private Coroutine _updateRoutine;
    private bool _loading;
    private bool _challengeReceived;
    private bool _donationReceived;
    private bool _challengeCancelled;

    public BottomMenuItem[] _menuItems = new BottomMenuItem[4];

    static string LASTRECEIVEDID = "LASTRECEIVEDID";

    float _refreshInterval = 5f;
    public GameObject offerNotification, offerVFX, MenuGrid, MultiSell;


    void Start ()
    {
        Instance = this;
    }

    /// <summary>
    /// With no selection yet, the first item bound to the army panel becomes the default and its
    /// animator is marked selected; otherwise the stored item is selected again through
    /// SetItemActive.
    /// </summary>
    void OnEnable()
    {
        ShowOfferNotification (false);

        if (_activeItem == null)
        {
            for (int i = 0; i < _menuItems.Length; i++)
            {
                if (_menuItems [i] != null && _menuItems [i].m_MenuPanel == GUIManager.Panel.ArmyPanel)
                {
                    Animator animator = _menuItems [i].GetComponent <Animator>();

                    if (animator != null)
                    {
                        animator.TrySetBool ("Selected", true);
                    }
                    _activeItem = _menuItems [i];  
                    break;
                }
            }
		}
		else
		{
			SetItemActive(_activeItem);
		}

		DeactivateItems();

        ShowOfferNotification (false);
    }

    /// <summary>
    /// Notificationを表示
    /// </summary>
    public void ShowOfferNotification(bool b)
    {
        ToolKit.SetActive (offerNotification, b);
        ToolKit.SetActive (offerVFX, b);

        if (b && offerNotification != null)
        {
            Animator animator = offerNotification.GetComponent <Animator>();

            if (animator)
            {
                animator.TrySetBool ("Selected", true);
            }
        }
    }

    public void ShowOfferNotification()
    {
        StartCoroutine(WaitOffersToLoad());
    }

    /// <summary>
    /// Waits a frame at a time until the offer manager exists and has finished both offer loads,
    /// then waits two more end-of-frame steps before scanning the special items.
    /// </summary>
    IEnumerator WaitOffersToLoad()
    {
        //待ち
        while (IapOfferManager.Instance == null)
        {
            yield return null;
        }

        while (IapOfferManager.isLoadingOffers || IapOfferManager.isLoadingDeltaOffers)
        {
            yield return null;
        }

        if (IapOfferManager.Instance.special_items == null)
        {
            yield break;
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
       
        for (int i = 0; i < IapOfferManager.Instance.special_items.Count; i++)
        {
            JSONObject item = IapOfferManager.Instance.special_items[i];
            // A missing acknowledged field counts as acknowledged, so only items explicitly marked
            // false raise the badge. The scan stops at the first such item, and the badge stays
            // hidden during the tutorial or when TutorialManager is absent.
            bool acknowledged = item.GetBool("acknowledged", true);

            Debug.Log("OFFER Notified " + IapOfferManager.Instance.special_items[i].ToString());
           
            if (!acknowledged)
            {
                if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial () == false)
                {
                    ShowOfferNotification (true);
                }
                else
                {
                    ShowOfferNotification (false);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Only children of MenuGrid that carry both a Button and a BottomMenuItem are touched; items
    /// whose panel is listed in exceptions keep their current interactable state.
    /// </summary>
    public void SetButtonInteractibilites(bool state, params GUIManager.Panel[] exceptions)
    {
        foreach (Transform trans in MenuGrid.transform)
        {
            var btn = trans.GetComponent<UnityEngine.UI.Button>();
            if (btn == null) continue;
            var item = trans.GetComponent<BottomMenuItem>();
            if (item == null) continue;

            bool exception = false;
            for (int i = 0; i < exceptions.Length; i++)
            {
                if (exceptions[i] == item.m_MenuPanel)
                {
                    exception = true;
                    break;
                }
            }
            if (exception) continue;

            if (btn.interactable != state)
            {
                btn.interactable = state;
            }
        }
    }

    /// <summary>
    /// Items are compared by panel, not by reference, so every item sharing the active item's panel
    /// keeps its Selected flag.
    /// </summary>
    public void DeactivateItems()
    {
        foreach (BottomMenuItem item in _menuItems)
        {
            if (item.m_MenuPanel != _activeItem.m_MenuPanel)
            {
                item.GetComponent <Animator>().TrySetBool ("Selected", false);
            }
        }

        if (MultiSell)
        {
            MultiSell.SetActive(false);
        }
    }

    public void SetItemActive(GUIManager.Panel menuPanel)
    {
        // This local hides the static field and only holds the match; the static is set by the
        // overload called below. With several items on the same panel the last one wins, and an
        // unknown panel changes nothing.
        BottomMenuItem _activeItem = null;

        for (int i = 0; i < _menuItems.Length; i++)
        {
            if (_menuItems [i] != null && menuPanel == _menuItems [i].m_MenuPanel)
            {
                _activeItem = _menuItems [i];
            }
        }

        if (_activeItem == null)
        {
            return;
        }

        SetItemActive(_activeItem);
    }

    public void SetItemActive(BottomMenuItem item)
    {
        _activeItem = item;
		
        DeactivateItems();
		Debug.Log ("Setselected");
		item.GetComponent<Animator> ().TrySetBool("Selected", true);
    }

    /// <summary>
    /// Persisted in PlayerPrefs so chat polling resumes after the last seen message across
    /// sessions; empty when nothing has been stored.
    /// </summary>
    private static string _lastReceivedId
    {
        get
        {
            if (PlayerPrefs.HasKey(LASTRECEIVEDID))
            {
                return PlayerPrefs.GetString(LASTRECEIVEDID);
            }
            return string.Empty;
        }
        set
        {
            PlayerPrefs.SetString(LASTRECEIVEDID, value);
        }
    }

    public void StartChatUpdate()
    {
        // Needs a company id, and refuses to start a second poll while one is running.
        if (string.IsNullOrEmpty(ProfileManager.m_clanId) || _updateRoutine != null)
            return;

        _updateRoutine = StartCoroutine(UpdateChatRoutine());
    }

    public void StopChatUpdate()
    {
        if (_updateRoutine != null)
        {
            StopCoroutine(_updateRoutine);
        }
        _updateRoutine = null;
    }

    public IEnumerator UpdateChatRoutine()
    {
		// The first request comes one second after start, then every _refreshInterval seconds (5)
		// while the component is enabled and its object is active. Leaving the loop clears the
		// handle so StartChatUpdate can run again.
		yield return new WaitForSeconds(1);

        while (this != null && enabled && gameObject.activeInHierarchy)
        {
            GetChatData();

            yield return new WaitForSeconds(_refreshInterval);
        }

        _updateRoutine = null;
    }

    private void GetChatData()
    {
        // Only one request is in flight at a time; OnChatReceived clears the flag.
        if (_loading)
            return;

        _loading = true;

        ChatModuleRequests.GetChat(NetworkRequestManager.Instance, _lastReceivedId, OnChatReceived);
    }

    private void OnChatReceived(string data)
    {
        _loading = false;

        // Unity's null check is true once this component is destroyed, so a late response is
        // dropped.
        if (this == null)
            return;

        JSONObject res = new JSONObject(data);

        if (res && res.IsArray) //received new messages
        {
            // Walking from the last element to the first leaves the id of element 0 stored as the
            // resume point; for elements with ids x, y, z the stored id ends as x.
            for (int i = res.Count - 1; i >= 0; i--)
            {
                if (!res[i].HasField("_id"))
                {
                    continue;
                }

                if (res[i].HasField("_id"))
                {
                    _lastReceivedId = res[i].GetString("_id", string.Empty);
                }

                string _subtype = !res[i].HasField("message") ? string.Empty : res[i]["message"].GetString("sub_type", string.Empty);

                // Flags are reset for each message, and exactly one is set before
                // HandleNotificationIcon, which picks its branch from them. Challenges and
                // donation requests add to the badge count, a cancel subtracts from it, and other
                // subtypes change nothing.
                _challengeReceived = false;
                _donationReceived = false;
                _challengeCancelled = false;

                if(_subtype == "CHALLENGE")
                {
                    _challengeReceived = true;
                    HandleNotificationIcon(true);
                }
                else if (_subtype == "CHALLENGE_CANCEL")
                {
                    _challengeCancelled = true;
                    HandleNotificationIcon(false);
                }
                else if(_subtype == "REQUEST_DONATION")
                {
                    _donationReceived = true;
                    HandleNotificationIcon(true);
                }
                else if(_subtype == "REQUEST_DONATION_FULL")
                {
                    _donationReceived = true;
                    HandleNotificationIcon(true);
                }
            }
            _challengeReceived = false;
            _donationReceived = false;
            _challengeCancelled = false;
        }
    }

    private void HandleNotificationIcon(bool add)
    {
        if (CompanyChatIndicator.Instance == null)
            return;

        if (_challengeReceived) //show challenge notification
        {            
            CompanyChatIndicator.Instance.HandleChallenge(add);
        }
        else if (_donationReceived) //show donation notification
        {
            CompanyChatIndicator.Instance.HandleDonation(add);
        }
        else if (_challengeCancelled) //reset challenge notification
        {
            CompanyChatIndicator.Instance.HandleChallenge(add);
        }
    }
}
