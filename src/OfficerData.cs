/*
 * One officer entry of the officer switcher: which officer it is and the object shown for it.
 */
using System;
using UnityEngine;

[Serializable]
public class OfficerData
{
	public ChangeOfficer.Officer OfficerEnum;
	public GameObject ActiveObject;
}
