/*
 * Empty component; its Start and Update methods do nothing.
 */
using UnityEngine;

public class LobbyTopPanel : MonoBehaviour
{
	void Start ()
	{
	}
	
	void Update ()
	{
	}
}
