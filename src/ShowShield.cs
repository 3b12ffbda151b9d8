using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the shield icon only while the leader of the squad owning the parent health bar is in
/// cover.
/// </summary>
public class ShowShield : MonoBehaviour {
	Image thisSprite;
	HealthBar parentBar;
	Squad thisSquad;

	// Use this for initialization
	void Start () {
		thisSprite = GetComponent<Image>();
		// Requires a HealthBar on the parent whose target is a Squad.
		parentBar = gameObject.transform.parent.GetComponent<HealthBar>();
		thisSquad = parentBar.targetHealth as Squad;
	}
	
	// Update is called once per frame
	void Update () {
		thisSprite.enabled = thisSquad.leaderCharacter.IsInCover;
	}
}
