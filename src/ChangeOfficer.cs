/*
 * Tracks the selected officer in a static field shared by all instances and shows only that
 * officer's object. Change takes an index into the Officers list, records that entry's officer
 * enum, hides every listed object and then shows the chosen one. An index outside the list throws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CharacterModule;
using CommandModule;
using I2.Loc;
using TMPro;

/// <summary>
/// Behaviour for ChangeOfficer.
/// </summary>
public partial class ChangeOfficer : MonoBehaviour
{
	public CardCollectionMenu CardCollection;

	public static Officer CurrentOfficer = Officer.Maverick;
	private List<OfficerData> Officers;

	public enum Officer
	{
		None = 0,
		Maverick = 1,
		Tincan = 2
	}

	public ChangeOfficer ()
	{
		Officers = new List<OfficerData> ();
	}

	public void Change (int officerInList)
	{
		OfficerData data = Officers [officerInList];
		CurrentOfficer = data.OfficerEnum;

		for (int i = 0; i < Officers.Count; i++)
		{
			var otherData = Officers [i];
			otherData.ActiveObject.SetActive (false);
		}

		Officers [officerInList].ActiveObject.SetActive (true);
	}
}
