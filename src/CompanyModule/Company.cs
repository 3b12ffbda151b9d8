/*
 * Stores a company's score requirement, descriptive fields and member list, and decides whether
 * the current player may join.
 */
namespace CompanyModule {
// Data entity class for company
using System.Collections.Generic;
using UnityEngine;

/*
===========================================================================
*/
public class Company
{
    internal const int MAX_MEMBERS = 50;
    public bool IsFull { get { return _members.Count >= MAX_MEMBERS; } }

    internal int _score;
    internal int _scoreReq;
    internal string _id;
    internal string _name;
    internal string _type;
    internal string _icon;
    internal string _description;
    public List<CompanyMember> _members = new List<CompanyMember>();
	
	public bool Qualifies(int medals) { 
		// Meeting the requirement exactly counts: a requirement of 100 with 100 medals qualifies.
		return _scoreReq <= medals;
	}

	public bool CanJoin { get {
		if (ProfileManager.Instance == null) { return false; }
		// All three must hold: the player's clan id is empty, their medals meet the requirement,
		// and the company has fewer than MAX_MEMBERS members.
		return string.IsNullOrEmpty(ProfileManager.m_clanId) && Qualifies(ProfileManager.m_PlayerMedals) && !IsFull; 
	} }
}
}
/*
===========================================================================
*/
