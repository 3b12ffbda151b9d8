/*
 * Turns on the officer's image and icon animators when the officer is selected.
 */
using UnityEngine;

public class OfficerVisual : MonoBehaviour {

    public Animator OfficerImageAnimator;
    public Animator OfficerIconAnimator;

    public void OnSelect()
    {
    	OfficerImageAnimator.enabled = true;
    	OfficerIconAnimator.enabled = true;
    }
}
