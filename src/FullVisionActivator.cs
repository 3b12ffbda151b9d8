/*
 * Waits until a match is starting, then removes this object unless the mission is an assassination
 * or the first-time tutorial is running. The destroy itself happens in Update.
 */
using UnityEngine;

public class FullVisionActivator : MonoBehaviour
{
    private bool _destroyThis;
	
	private System.Collections.IEnumerator Start()
	{
		while (MatchManager.instance == null || !MatchManager.instance.matchStarting)
		{
			yield return new WaitForEndOfFrame();
		}
		
		if (!MatchManager.IsAssassinationMission)
		{
			if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInFTUETutorial())
			    _destroyThis = true;
		}
	}

    private void Update()
    {
        if (_destroyThis)
            Destroy(gameObject);
    }
}
