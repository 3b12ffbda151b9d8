/*
 * Cycles the company chat filter from All to Challenges to Donation requests and back to All on
 * each click, showing the matching label object and calling the matching ChatView filter. Exactly
 * one of the three flags is true at a time, starting with All.
 */
using UnityEngine;

public partial class CompanyChatFilterButton : MonoBehaviour
{
    bool _challenges;
    bool _donationRequests;
    bool _all = true;
    public GameObject All, Challenges, DonationRequests;

    /// <summary>
    /// Each branch sets only the next state's flag, so one click advances exactly one step.
    /// </summary>
    public void OnFilterButtonClick()
    {
        if(_all)
        {
            _all = false;
            _challenges = true;
            _donationRequests = false;

            All.SetActive(false);
            Challenges.SetActive(true);
            DonationRequests.SetActive(false);

            ChatModule.ChatView.Instance.ShowChallenges();
        }
        else if(_challenges)
        {
            _all = false;
            _challenges = false;
            _donationRequests = true;

            All.SetActive(false);
            Challenges.SetActive(false);
            DonationRequests.SetActive(true);

            ChatModule.ChatView.Instance.ShowDonationRequests();
        }
        else if(_donationRequests)
        {
            _all = true;
            _challenges = false;
            _donationRequests = false;

            All.SetActive(true);
            Challenges.SetActive(false);
            DonationRequests.SetActive(false);

            ChatModule.ChatView.Instance.ShowAll();
        }
    }
}
