/*
 * Cooldown on the donation request button. The next allowed time is saved in PlayerPrefs as a
 * DateTime.ToBinary string. Until that time passes, the button is disabled and a countdown runs
 * once per second, after which the button is enabled again. RequestSent starts a cooldown of
 * HoursToAdd hours (8).
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CompanyModule;

public partial class DonationTimer : MonoBehaviour
{
    private static DonationTimer _instance;
    public GameObject TimerText, ButtonLabel;
    public static DonationTimer Instance
    {
        get { return _instance; }
    }

    public static int HoursToAdd = 8;

    static string NEXTREQUEST           = "NEXTREQUESTAVAILABLE";
    public static string NextRequestAvailable
    {
        get
        {
            // With nothing stored, the default is DateTime.MinValue, so the first check always
            // finds a request possible.
            return PlayerPrefs.GetString(NEXTREQUEST, System.DateTime.MinValue.ToBinary().ToString());
        }
        set
        {
            PlayerPrefs.SetString(NEXTREQUEST,value);
        }
    }

    static DateTime nextRequestAvailable;

    private void Awake()
    {
        _instance = this;
    }

    private void OnEnable()
    {
        CheckIfRequestPossible();
    }

    void CheckIfRequestPossible()
    {
        long n = Convert.ToInt64(NextRequestAvailable);
        nextRequestAvailable = DateTime.FromBinary(n);

        if(nextRequestAvailable <= DateTime.Now)
        {
            TimerText.SetActive(false);
            GetComponent<Button>().interactable = true;
            ButtonLabel.GetComponent<Image>().color = (Color)CompanyChatPanel.ButtonTextEnableColor;
        }
        else
        {
            TimerText.SetActive(true);
            // CancelInvoke before InvokeRepeating keeps repeated checks from stacking several
            // timers.
            CancelInvoke("RequestTimer");
            InvokeRepeating("RequestTimer", 0, 1.0f);
            GetComponent<Button>().interactable = false;
            ButtonLabel.GetComponent<Image>().color = (Color)CompanyChatPanel.ButtonTextDisableColor;
        }
    }

    void RequestTimer()
    {
        if(gameObject.activeInHierarchy)
        {
            if (nextRequestAvailable >= DateTime.Now)
            {
                TimeSpan timeRemaining = nextRequestAvailable - DateTime.Now;
                // Shows only the hours, minutes and seconds components without padding, so 7:05:03
                // left reads "7:5:3"; with an 8-hour cooldown the days component stays zero.
                TimerText.GetComponent<TextMeshProUGUI>().text = string.Format("{0}:{1}:{2}", timeRemaining.Hours, timeRemaining.Minutes, timeRemaining.Seconds);
            }
            else
            {
                CancelInvoke("RequestTimer");
                CheckIfRequestPossible();
            }
        }
        else
        {
            // Stops counting while hidden; OnEnable checks the time again when the object returns.
            CancelInvoke("RequestTimer");
        }
    }

    void CalculateDate()
    {
        DateTime today = DateTime.Now;
        NextRequestAvailable = today.AddHours(HoursToAdd).ToBinary().ToString();
    }

    public void RequestSent()
    {
        CalculateDate();
        CheckIfRequestPossible();
    }
}
