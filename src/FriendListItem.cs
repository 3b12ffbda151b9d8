/*
 * One row of the friend list: the friend's picture, name and medals, and the hashed Facebook id
 * used to open their profile.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendListItem : MonoBehaviour
{
	public Image avatar;
	public TextMeshProUGUI friendName;
	public TextMeshProUGUI medals;

	[System.NonSerialized] public string id = string.Empty;
	[System.NonSerialized] public string friendFacebookId = string.Empty;
}
