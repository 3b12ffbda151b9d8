/*
 * Lets the local player remove cover that belongs to their own team, and hides enemy cover that
 * cannot be seen. Start clicks a removal indicator onto the cover only when the local player's
 * squad is on the cover's team. A click sends the request to the server through that player squad.
 * For enemy cover, Update turns the child renderers on or off each frame to match the Character on
 * the same object. IsVisible decides separately whether a transform can be seen by the side
 * opposing the cover's team.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

[SelectionBase]
public partial class Cover : NGBehaviour
{
	public Squad squad;

	/// <summary>
	/// Created only for a cover on the player's own team. OnDestroy destroys its object so the
	/// indicator does not outlive the cover.
	/// </summary>
	Indicator removeButton = null;

	/// <summary>
	/// Filled once in Start. Passing true also collects renderers on inactive children, so Update
	/// can switch those on later.
	/// </summary>
	List<Renderer> renderers = new List<Renderer>();
	public GameObject indicatorPrefab;

	public void RemoveCover()
	{
		if (Squad.playerInstance)
		{
			Squad.playerInstance.CallCmdRemoveCover(squad.netId);
		}
	}

	void Start()
	{
		// Both are needed to compare teams. Without them no indicator is made and the renderer
		// list stays empty.
		if (!Squad.playerInstance || !squad)
			return;
		
		GetComponentsInChildren<Renderer> (true, renderers);

		if (Squad.playerInstance.team == squad.team) 
		{
			removeButton = GUIManager.instance.AddIndicator (cachedTransform, Vector3.zero, indicatorPrefab);
			if (removeButton) 
			{
				removeButton.onClick += RemoveCover;
			}
		}
	}

	void OnDestroy()
	{
		if (removeButton) 
		{
			Destroy (removeButton.gameObject);
		}
	}

	void Update()
	{
		// Only enemy cover is toggled. Renderers on the player's own cover are never changed here.
		if (squad && Squad.playerInstance && squad.team != Squad.playerInstance.team) 
		{
			Character character = GetComponent<Character> ();
			if (character == null)
				return;

			bool isVisible = character.isVisible;
			for (int i = 0; i < renderers.Count; i++) 
			{
				Renderer r = renderers [i];
				// A renderer is written only when its state differs from the character's
				// visibility.
				if (r.enabled != isVisible)
				{
					r.enabled = isVisible;
				}
			}
		}
	}

	public bool IsVisible(Transform t)
	{
		// With no squad the team is -1. Neither HQ branch then runs, and every character with a
		// team other than -1 counts as an observer.
		int squadTeam = squad ? squad.team : -1;
		// The local player's own team always sees its own cover.
		if (Squad.playerInstance && squad && Squad.playerInstance.team == squadTeam)
			return true;

		// If we're close to an HQ, then we can see it
		if(squadTeam == 0 && Building_HQ.team1)
		{
			// The team-0 cover is checked against the team-1 HQ, and the team-1 cover against the
			// team-0 HQ. Each distance is compared with that HQ's visionRange.
			float dist = Vector3.Distance(Building_HQ.team1.cachedTransform.position, t.position);
			if(dist <= Building_HQ.team1.visionRange)
			{
				return true;
			}
		}
		else if(squadTeam == 1 && Building_HQ.team0)
		{
			float dist = Vector3.Distance(Building_HQ.team0.cachedTransform.position, t.position);
			if(dist <= Building_HQ.team0.visionRange)
			{
				return true;
			}
		}

		// If we're close to an enemy character, then we can see it
		for(int i=0; i<Character.allInstances.Count; i++)
		{
			Character character = Character.allInstances[i];
			// Characters on the cover's own team are skipped, so only the opposing side's vision
			// counts.
			if(!character || character.team == squadTeam)
				continue;

			float dist = Vector3.Distance(character.cachedTransform.position, t.position);
			if(dist <= character.visionRange)
			{
				return true;
			}
		}

		// No viable targets? Then we are not visible
		return false;
	}	
	

}
