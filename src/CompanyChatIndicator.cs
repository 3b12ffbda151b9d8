/*
 * Badge on the company chat button counting pending challenge and donation notifications. The
 * count lives in PlayerPrefs, so it survives restarts. BottomMenuPanel feeds it through
 * HandleChallenge and HandleDonation, and ClearIndications resets it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ChatModule;

public partial class CompanyChatIndicator : MonoBehaviour
{
    private static CompanyChatIndicator _instance;
    public GameObject Indicator;
    public static CompanyChatIndicator Instance
    {
        get { return _instance; }
    }

    public Image[] IndicatorImages;

    static string INDICATEDMESSAGESCOUNT = "INDICATEDMESSAGESCOUNT";

    /// <summary>
    /// Assigning adds the value to the stored count instead of replacing it, clamped at zero:
    /// stored 2 and assigning -1 gives 1, while stored 0 and assigning -1 stays 0.
    /// </summary>
    static int _indicatedMessagesCount
    {
        get
        {
            if(PlayerPrefs.HasKey(INDICATEDMESSAGESCOUNT))
            {
                return PlayerPrefs.GetInt(INDICATEDMESSAGESCOUNT);
            }
            return 0;
        }
        set
        {
            int tempval = PlayerPrefs.GetInt(INDICATEDMESSAGESCOUNT);
            tempval = tempval + value;
            if(tempval < 0)
            {
                tempval = 0;
            }
            PlayerPrefs.SetInt(INDICATEDMESSAGESCOUNT, tempval);
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        RefreshIndicator();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        
    }

    void RefreshIndicator()
    {
        // The badge is only refreshed while the company chat panel is not active in the hierarchy;
        // the count text is child index 1 of Indicator.
        if(!GUIManager.instance._companyChatPanel.activeInHierarchy)
        {
            if(_indicatedMessagesCount <= 0)
            {
                this.Indicator.SetActive(false);
                _indicatedMessagesCount = 0; //sanity check
            }
            else
            {
                this.Indicator.SetActive(true);
            }
            this.Indicator.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = _indicatedMessagesCount.ToString();
        }
    }

    /// <summary>
    /// Changes the count by one: +1 when add is true, -1 otherwise.
    /// </summary>
    public void RefreshChatIndicator(bool add)
    {
        if(add)
        {
            _indicatedMessagesCount = 1;
        }
        else
        {
            _indicatedMessagesCount = -1;
        }
        RefreshIndicator();
    }

    public void HandleChallenge(bool add)
    {
        RefreshChatIndicator(add);
    }

    public void HandleDonation(bool add)
    {
        RefreshChatIndicator(add);
    }

    public void ClearIndications()
    {
        this.Indicator.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "0";
        // Deleting the key makes the getter return 0 again.
        PlayerPrefs.DeleteKey(INDICATEDMESSAGESCOUNT);
        this.Indicator.SetActive(false);
    }
}
