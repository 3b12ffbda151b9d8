/*
 * Registers this object as the left or right spawn point of the match, checking once per frame
 * until MatchManager.instance exists.
 */
using System.Collections;
using UnityEngine;

public class NML_SpawnPoint : MonoBehaviour
{
	private void Start()
	{
		base.StartCoroutine(Register());
	}

    private IEnumerator Register()
    {
        while (MatchManager.instance == null)
        {
            yield return null;
        }
        // One object per side is kept; a later one for the same side replaces it.
        switch (this.side)
        {
        case Side.LEFT:
            MatchManager.instance.LeftNMLSpawnPoint = base.gameObject;
            break;
        case Side.RIGHT:
            MatchManager.instance.RightNMLSpawnPoint = base.gameObject;
            break;
        }
    }

    public Side side;

	public enum Side
	{
		LEFT,
        RIGHT
	}
}
