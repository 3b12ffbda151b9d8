/*
 * Either turns off this object's Animator, or resets its move_out trigger and deactivates the
 * object.
 */
using UnityEngine;

public class DisableAnimator : MonoBehaviour
{
	public void DisableAnimations()
	{
		Animator panelAnimator = this.GetComponent<Animator>();
		if (panelAnimator)
		{
			panelAnimator.enabled = false;
		}
	}
	public void DisableObject()
	{
		this.GetComponent<Animator>().ResetTrigger("move_out");
		this.gameObject.SetActive(false);	
	}
}
