/*
 * The frame of a message shown to the player (a news article, an inbox message), with an optional
 * button to collect what the message gives.
 */
using UnityEngine;

public class MessageDisplay : MonoBehaviour
{
	public GameObject collectButton;

	public void ShowCollectButton(bool visible)
	{
		ToolKit.SetActive(collectButton, visible);
	}
}
