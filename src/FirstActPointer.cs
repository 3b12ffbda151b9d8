/*
 * On each enable, every pointer image shows only after the tutorial campaign battle is done and
 * campaign progress is at most 1020; the object is destroyed once the whole tutorial is completed.
 */
using UnityEngine;
using UnityEngine.UI;

public class FirstActPointer : MonoBehaviour
{
    public Image[] Pointer;

    void OnEnable()
    {
        for (int i = 0; i < Pointer.Length; i++)
        {
            Pointer[i].enabled = ProfileManager.m_TutorialCampaignBattleCompleted && ProfileManager.m_CampaignProgress <= 1020;
        }

        if (ProfileManager.m_TutorialCompleted)
        {
            Destroy(gameObject);
        }
    }
}
