/*
 * Tags a GameObject with an officer type, which is NONE until set in the Inspector.
 */
using UnityEngine;

public class OfficerIdentity : MonoBehaviour
{
	[Header("Identity")]
	public Officer.OfficerType Officer = global::Officer.OfficerType.NONE;
}
