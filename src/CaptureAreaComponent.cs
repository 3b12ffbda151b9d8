/*
 * Tracks which team controls a trigger-volume capture area in a networked match and turns who is
 * standing in it into synced ownership. On the server, OnTriggerEnter and OnTriggerExit add and
 * remove Character entries, grouped into one CapturerTeam record per team number. Once lockdown
 * ends, Update prunes dead members and, every half second, picks the team record with the highest
 * captured amount. When the area is not contested, it passes that record to HandleCaptureAmount,
 * which moves captured amounts and calls SetOwnershipToTeam when a value reaches 1 or 0. Ownership
 * reaches clients through SyncVars and the RefreshClientTeamInfo RPC, while the UpdateBorderColor
 * RPC and LateUpdate tint the border material, and a server coroutine started in Start takes
 * points from the non-owning team each second while the area is owned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using CharacterModule;

public class CaptureAreaComponent : NGNetworkBehaviour
{
	public int AmountCaptured { get { return m_amountCaptured; } }

	/// <summary>
	/// SyncVar hook for m_currentTeamOwner: OnDeserialize calls it with each incoming value, and
	/// the Networkm_currentTeamOwner setter calls it on a host. When the value differs, it stores
	/// the value through that setter, whose hook guard keeps this method from being re-entered.
	/// </summary>
	private void OnOwnerChanged(int value)
	{
		if (m_currentTeamOwner == value) return;

		// assign a new owner
		Networkm_currentTeamOwner = value;
	}

	public int CurrentTeamOwner { get { return m_currentTeamOwner; } }

	public bool IsContested { get { return _isContested; } }

	/// <summary>
	/// True when there are no team records, or when the first one or two records have no members.
	/// Only list sizes 0, 1 and 2 are examined; a list of three or more records yields false.
	/// </summary>
	public bool m_Empty { get {
		if(m_capturerTeams.Count == 0)
		{
			return true;
		}
		if(m_capturerTeams.Count == 1 && m_capturerTeams[0].m_capturerTeamMembers.Count == 0)
		{
			return true;
		}
		if(m_capturerTeams.Count == 2 && m_capturerTeams[0].m_capturerTeamMembers.Count == 0 && m_capturerTeams[1].m_capturerTeamMembers.Count == 0)
		{
			return true;
		}
		return false;
	}}
    /// <summary>
    /// SyncVar hook for m_previousTeamOwner, following the same pattern as OnOwnerChanged: it
    /// writes through the network setter only when the value differs.
    /// </summary>
    private void OnPreviousOwnerChanged(int value)
	{
		if (m_previousTeamOwner != value)
		{
			Networkm_previousTeamOwner = value;
		}
	}
	public int PreviousTeamOwner { get { return m_previousTeamOwner; } }

    public float StartLockdownTime { get { return m_startLockdownTime; } }

    /// <summary>
    /// Half the collider's world-space width, so it needs Awake to have cached
    /// m_captureAreaCollider first.
    /// </summary>
    public float CaptureAreaExtentX { get { return m_captureAreaCollider.bounds.extents.x; } }

	/// <summary>
	/// Empty records stay in m_capturerTeams after their members leave, so the list count alone
	/// does not decide this. The area is contested only when the first two records both have
	/// members. Example: team 0 with two members and team 1 with none gives false.
	/// </summary>
	[Server]
	public void CheckContestedState()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CaptureAreaComponent::CheckContestedState()' called on client");
			return;
		}

		if (m_capturerTeams.Count < 2)
		{
			Network_isContested = false;
			return;
		}

		if (m_capturerTeams[0].m_capturerTeamMembers.Count > 0 
			&& m_capturerTeams[1].m_capturerTeamMembers.Count > 0)
		{
			Network_isContested = true;
			return;
		}
		Network_isContested = false;
	}

	/// <summary>
	/// Looks up the record whose team number matches the character's team, then compares members by
	/// reference; false when the team has no record.
	/// </summary>
	public bool IsCapturing(Character character)
	{
		CapturerTeam foundTeam = null;
		for (int i = 0; i < m_capturerTeams.Count; i++)
		{
			if (m_capturerTeams[i].m_capturerTeam == character.team)
			{
				foundTeam = m_capturerTeams[i];
				break;
			}
		}

		if (foundTeam != null)
		{
			for (int i = 0; i < foundTeam.m_capturerTeamMembers.Count; i++)
			{
				if (character == foundTeam.m_capturerTeamMembers[i])
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the team's live member list, which includes the character itself, so changes made by
	/// a caller change this area's state. Returns null when the team has no record.
	/// </summary>
	public List<Character> OthersCapturing(Character character)
	{
		CapturerTeam foundTeam = null;
		for (int i = 0; i < m_capturerTeams.Count; i++)
		{
			if (m_capturerTeams[i].m_capturerTeam == character.team)
			{
				foundTeam = m_capturerTeams[i];
				break;
			}
		}

		if (foundTeam != null)
		{
			return foundTeam.m_capturerTeamMembers;
		}
		return null;
	}

	protected virtual void Awake()
	{
		// The list must exist before any trigger callback reaches AddCapturer.
		m_capturerTeams = new List<CapturerTeam>();
		m_captureAreaCollider = gameObject.GetComponent<Collider>();
		// Requires at least one entry in m_borderLines. Reading renderer.materials gives this
		// renderer its own material instances, so tinting BorderMaterial affects only this area.
		Renderer renderer = m_borderLines[0].GetComponent<Renderer>();
		if (renderer == null || renderer.materials.Length == 0)
			return;
		BorderMaterial = renderer.materials[0];
	}

	protected virtual void Start()
	{
		// Update the gain of points every second.
		if (isServer)
		{
			// The point-drain coroutine runs only on the server and is started once per component.
			StartCoroutine(UpdatePointGain());
		}
	}

	// Update is called once per frame
	[ServerCallback]
	protected virtual void Update()
	{
		// Guards run in a fixed order: tutorial, then results, then lockdown, each returning
		// before any capture work. No capture amounts move until lockdown ends.
		if (!NetworkServer.active) return;
		if (!isServer) return;

		if (MatchManager.instance == null || MatchManager.instance.TutorialFTUEIsActive) return;

        if (MatchManager.instance.resultSequence)
        {
			// During results the synced total is forced to 0 on every frame, so clients receive a
			// zero fraction.
			Networkm_totalCaptureAmount = 0;
			return;
        }

		if (m_isOnLockdown)
		{
			// While locked down, even dead capturers are not pruned; this only checks whether the
			// lockdown has expired.
			HandleLockdownTime();
			return;
		}

		// Remove members that have died from the capturer teams.
		RemoveDeadCapturers();

		// For each record with members, the first member's client is told to turn the indicator
		// on. The call is skipped for the owning team once the total reaches 1.
		if (m_capturerTeams.Count > 0)
		{
			for (int i = 0; i < m_capturerTeams.Count; i++)
			{
				CapturerTeam team = m_capturerTeams[i];
				if (team == null) continue;
				if (team.m_capturerTeamMembers.Count == 0) continue;
				if (team.m_capturerTeamMembers[0].team == CurrentTeamOwner
					&& this.m_totalCaptureAmount >= 1) continue;

				// Skip if this is null. We haven't finished loading yet.
				if (team.m_capturerTeamMembers[0] == null) continue;
				team.m_capturerTeamMembers[0].CallRpcEnableNoManslandIndic(true);
			}
		}

		// Unscaled time keeps the half-second capture tick independent of Time.timeScale. The
		// timer is reset to 0 rather than reduced, so any overshoot past 0.5 s is dropped.
		m_elapsedTime += Time.unscaledDeltaTime;
		if (m_elapsedTime > m_captureAmountUpdateInterval && m_capturerTeams.Count > 0)
		{
			m_elapsedTime = 0f;

			CapturerTeam strongestCapturerTeam = null;
			// Starting at -1 lets a team with an amount of 0 still be chosen. On ties, the earlier
			// record in the list wins. If every record is empty, strongestCapturerTeam stays null
			// and HandleCaptureAmount returns at once.
			float strongestCapturedAmount = -1f;
			bool allAreEmpty = true;

			for (int i = 0; i < m_capturerTeams.Count; i++)
			{
				CapturerTeam team = m_capturerTeams[i];
				if (team.m_capturerTeamMembers.Count == 0) continue;
				allAreEmpty = false;

				if (team.CapturedAmount > strongestCapturedAmount)
				{
					strongestCapturerTeam = team;
					strongestCapturedAmount = team.CapturedAmount;
				}
			}

			// Contest state is refreshed before the capture step, so no amounts move while the
			// first two teams are both present.
			CheckContestedState();
			if (!_isContested)
			{
				HandleCaptureAmount(strongestCapturerTeam);
			}

			// If all are empty and our current team owner is the neutral owner
			if (allAreEmpty && m_currentTeamOwner == -1)
			{
				// Decay of a neutral area happens only when nobody is inside and no team owns it.
				DepleteNeutralCaptureAmount();
			}

			// Update all our clients on the status of who's dominating currently.
			CallRpcUpdateBorderColor(m_totalCaptureAmount, _isContested);
		}
	}

	/// <summary>
	/// Client-side border flash started by RpcRefreshClientTeamInfo. It runs for _flashTime (1 s),
	/// split into two phases of _flashPhaseTime (0.5 s). At 0.25 s, _flashStep is 0.5, so the
	/// colour is halfway from the prior colour to FlashColor. On the first frame past 0.5 s the
	/// step resets to 0, and the colour lerps back toward the prior colour.
	/// </summary>
	[ClientCallback]
	private void LateUpdate()
	{
		if (!NetworkClient.active) return;

		if (BorderMaterial == null || ColorManager.Instance == null) return;
		if (!_isFlashing) return;

		_timeElapsed += Time.deltaTime;
		_flashStep += Time.deltaTime / _flashPhaseTime;

		if (_timeElapsed > _flashPhaseTime && !_hasResetStep)
        {
			_hasResetStep = true;
			_flashStep = 0;
        }

		Color32 color;
		
		if (_timeElapsed <= _flashPhaseTime)
        {
			color = Color32.Lerp(_priorToFlashColor, ColorManager.Instance.FlashColor, _flashStep);
        }
		else
        {
			color = Color32.Lerp(ColorManager.Instance.FlashColor, _priorToFlashColor, _flashStep);
		}

		// The last frame past _flashTime still applies its computed colour before the state
		// resets. From then on, RpcUpdateBorderColor is allowed to tint the border again.
		if (_timeElapsed > _flashTime)
        {
			_isFlashing = false;
			_hasResetStep = false;
			_timeElapsed = 0;
			_flashStep = 0;
        }
		
		BorderMaterial.SetColor("_TintColor", color);
	}

	/// <summary>
	/// Flash state used by LateUpdate. While _isFlashing is set, RpcUpdateBorderColor leaves the
	/// border alone.
	/// </summary>
	private bool _isFlashing = false;
	private bool _hasResetStep = false;
	private float _timeElapsed = 0f;
	private float _flashTime = 1f;
	private float _flashPhaseTime = 0.5f;
	private float _flashStep = 0f;
	private Color32 _priorToFlashColor;
	/// <summary>
	/// Ensures TutorialSetOwnershipToTeam inserts a team record only on its first call for this
	/// component.
	/// </summary>
	private bool _tutorialHasAddedClientTeam = false;

	/// <summary>
	/// Runs on clients, using the dominating team and owner that have been synced there. value is
	/// the server's total in [0,1] and is used as the lerp weight. Example: 0.5 on a neutral area
	/// paints the border halfway between the neutral colour and the dominating team's colour.
	/// </summary>
	[ClientRpc()]
	public void RpcUpdateBorderColor(float value, bool isContested)
	{
		if (Squad.playerInstance == null || GUIManager.instance == null) return;
		if (BorderMaterial == null || _isFlashing) return;
		if (isContested)
		{
			BorderMaterial.SetColor("_TintColor", ColorManager.Instance.ContestedColor);
		}
		else
		{
			// Sets based on Server
			Color32 teamDominantColor = MatchManager.GetTeamColor(m_dominatingTeam);
			Color32 teamOwnersColor = MatchManager.GetTeamColor(m_currentTeamOwner);

			Color32 neutralColor = ColorManager.Instance.GetTeamColor(TEAM.NEUTRAL);

			Color32 colorToUse;

			if (m_currentTeamOwner == -1)
			{
				colorToUse = Color32.Lerp(neutralColor, teamDominantColor, value);
			}
			else
			{
				colorToUse = Color32.Lerp(neutralColor, teamOwnersColor, value);
			}

			BorderMaterial.SetColor("_TintColor", colorToUse);
		}
	}

	/// <summary>
	/// Lockdown ends once the seconds since level load, minus m_timeElapsedSinceStart, exceed
	/// m_startLockdownTime. With both at their defaults, that is 8 seconds after the level loads.
	/// </summary>
	protected void HandleLockdownTime()
	{
		if (Time.timeSinceLevelLoad - m_timeElapsedSinceStart > m_startLockdownTime)
		{
			Networkm_isOnLockdown = false;
		}
	}

	/// <summary>
	/// Removes one power step per tick from the total and from every team record, and the
	/// CapturedAmount setter stops each record at 0. Example with a step of 0.05: 0.12 becomes
	/// 0.07, then 0.02, then 0.
	/// </summary>
	[Server]
	protected void DepleteNeutralCaptureAmount()
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CaptureAreaComponent::DepleteNeutralCaptureAmount()' called on client");
			return;
		}

		// Clamp down the value so we don't double deplete even if the capture logic has depleted the team owner already
		// to zero.
		this.Networkm_totalCaptureAmount = Mathf.Max(0, m_totalCaptureAmount - m_capturerPowerStep);
		foreach (CapturerTeam capturerTeam in m_capturerTeams)
		{
			capturerTeam.CapturedAmount -= m_capturerPowerStep;
		}
	}

	/// <summary>
	/// The team passed in is the record with the highest captured amount. If it owns the area, it
	/// gains its power minus the strongest rival power. Example with a step of 0.05: three owners
	/// (0.15) against one rival (0.05) gain 0.10 per tick.
	/// </summary>
	protected void HandleCaptureAmount(CapturerTeam team)
	{
		// If the only capturer has left the area but was the owner, just quietly return.
		if (team == null) { return; }

		if (m_currentTeamOwner == team.m_capturerTeam)
		{
			// Check if our capturer team is fully captured and just exit immediately.
			if (team.CapturedAmount == 1f) { return; }

			float strongestContender = GetStrongestContenderAgainstTeam(team);

			team.CapturedAmount += Mathf.Max(0, team.CapturerPower - strongestContender);
			this.Networkm_totalCaptureAmount = team.CapturedAmount;
			return;

		} else if (m_currentTeamOwner == -1) {

			// Check to see if we're the current dominating team after depleting, or losing to another team who weren't the dominating team.
			// If we're now dominating and above 0, this team can now start earning it's way to a 100% capture.

			CapturerTeam strongestCapturerTeam = team;
			// Scans all records, including empty ones, for the highest captured amount. Starting
			// from the passed team means it keeps the lead on a tie. The result becomes the
			// dominating team, which sets the border colour on clients.
			for (int i = 0; i < m_capturerTeams.Count; i++)
			{
				if (m_capturerTeams[i].CapturedAmount > strongestCapturerTeam.CapturedAmount)
				{
					strongestCapturerTeam = m_capturerTeams[i];
				}
			}
			if (this.m_dominatingTeam != strongestCapturerTeam.m_capturerTeam)
			{
				Networkm_dominatingTeam = strongestCapturerTeam.m_capturerTeam;
			}

			float strongestContender = GetStrongestContenderAgainstTeam(team);
			// Only the leading team gains on a neutral area. Example: 0.95 plus 0.10 clamps to 1,
			// which hands it ownership. From 0, one member with a step of 0.05 needs 20 ticks, or
			// about 10 s.
			if (team.m_capturerTeam == strongestCapturerTeam.m_capturerTeam)
			{
				team.CapturedAmount += Mathf.Max(0, team.CapturerPower - strongestContender);
				this.Networkm_totalCaptureAmount = team.CapturedAmount;
				if (this.m_totalCaptureAmount == 1f && CurrentTeamOwner != team.m_capturerTeam)
				{
					SetOwnershipToTeam(team);
					return;
				}
			}
			else
			{
				// Other team is wasting its time capturing.
				strongestCapturerTeam.CapturedAmount -= Mathf.Max(0, team.CapturerPower - strongestCapturerTeam.CapturerPower);
				this.Networkm_totalCaptureAmount = strongestCapturerTeam.CapturedAmount;

				if (this.m_totalCaptureAmount == 0f && CurrentTeamOwner != -1)
				{
					SetOwnershipToTeam(-1);
				}
			}
		}

		// Another team is capturing an owned point: drain the owner's capture amount.
        if (m_currentTeamOwner != -1)
        {

            // An owned area is drained by the difference between the capturing team's power and
            // the owner's power. Example: two intruders (0.10) against an owner record with nobody
            // inside (0) take an amount of 1 to 0 in 10 ticks. If the owner has more power, the
            // difference is negative and the owner's amount rises, capped at 1.
            CapturerTeam ownerTeam = GetCurrentTeamOwner();
            float point = (team.CapturerPower - ownerTeam.CapturerPower);
                
			ownerTeam.CapturedAmount -= point;
            this.Networkm_totalCaptureAmount = ownerTeam.CapturedAmount;

            // When the owner's amount is clamped to 0, the dominating team is cleared and the area
            // returns to neutral.
            if (ownerTeam.CapturedAmount == 0)
            {
                this.Networkm_dominatingTeam = -1;
                SetOwnershipToTeam(-1);
            }
        }
	}

	/// <summary>
	/// Returns the highest CapturerPower among records of other teams, or 0 when there are none.
	/// Empty records contribute 0.
	/// </summary>
	protected float GetStrongestContenderAgainstTeam(CapturerTeam strongestCapturerTeam)
	{
		List<CapturerTeam> teamsThatAintIt = new List<CapturerTeam>();

		for (int i = 0; i < m_capturerTeams.Count; i++)
		{
			if (m_capturerTeams[i].m_capturerTeam != strongestCapturerTeam.m_capturerTeam)
			{
				teamsThatAintIt.Add(m_capturerTeams[i]);
			}
		}

		float highestPower = 0f;
		for (int i = 0; i < teamsThatAintIt.Count; i++)
		{
			highestPower = Mathf.Max(highestPower, teamsThatAintIt[i].CapturerPower);
		}
		return highestPower;
	}

	/// <summary>
	/// Returns null when the area is neutral or when the owning team has no record.
	/// </summary>
	protected CapturerTeam GetCurrentTeamOwner()
	{
		CapturerTeam team = null;
		for (int i = 0; i < m_capturerTeams.Count; i++)
		{
			if (m_capturerTeams[i].m_capturerTeam == m_currentTeamOwner)
			{
				team = m_capturerTeams[i];
				break;
			}
		}
		return team;
	}

	/// <summary>
	/// Synced fraction in [0,1] for the leading or owning team, sent to clients as the border lerp
	/// weight.
	/// </summary>
	[HideInInspector]
	[SyncVar] public float m_totalCaptureAmount;

	/// <summary>
	/// Runs only while the tutorial flag is set. The first call inserts a record with no members,
	/// so owner lookups such as GetCurrentTeamOwner can find this team.
	/// </summary>
	[Server]
	// Handles one-off scenarios when FTUE needs to be able to set a party to take over
	// a no man's land.
	internal void TutorialSetOwnershipToTeam (int team)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CaptureAreaComponent::TutorialSetOwnershipToTeam(System.Int32)' called on client");
			return;
		}

		if (!MatchManager.instance.TutorialFTUEIsActive) { return; }

		if (!_tutorialHasAddedClientTeam)
		{
			CapturerTeam newCapturerTeam = new CapturerTeam(team, m_capturerPowerStep);
			m_capturerTeams.Add(newCapturerTeam);
			_tutorialHasAddedClientTeam = true;
		}

		SetOwnershipToTeam(team);
	}

	/// <summary>
	/// Previous owner must be copied from the current owner before the current owner is
	/// overwritten. Both values go out in the RPC, the server's own border is refreshed, and
	/// MatchManager is notified last.
	/// </summary>
	[Server]
	protected void SetOwnershipToTeam(int team)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CaptureAreaComponent::SetOwnershipToTeam(System.Int32)' called on client");
			return;
		}

		Networkm_previousTeamOwner = CurrentTeamOwner;
		Networkm_currentTeamOwner = team;
		CallRpcRefreshClientTeamInfo(m_currentTeamOwner, m_previousTeamOwner);
		OnCaptureBorderRefresh();

		MatchManager.instance.NMLOwnershipChanged();
	}

	/// <summary>
	/// Applies the owner values directly, in case the SyncVar update has not arrived yet. It starts
	/// a flash whose base colour is the new owner's colour, so the border settles on that colour
	/// afterwards. A change to neutral (-1) does not flash.
	/// </summary>
	[ClientRpc]
	private void RpcRefreshClientTeamInfo(int currentTeamOwner, int previousTeamOwner)
	{
		if (this.m_currentTeamOwner != currentTeamOwner)
		{
			Networkm_currentTeamOwner = currentTeamOwner;
			OnCaptureBorderRefresh();
		}

		if (this.m_currentTeamOwner != -1)
        {
			_isFlashing = true;
			_priorToFlashColor = MatchManager.GetTeamColor(m_currentTeamOwner);
        }

		if (this.m_previousTeamOwner != previousTeamOwner)
		{
			Networkm_previousTeamOwner = previousTeamOwner;
		}
	}

	/// <summary>
	/// Same sequence as the integer overload; a null team sets the area to neutral (-1).
	/// </summary>
	[Server]
	protected void SetOwnershipToTeam(CapturerTeam team)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CaptureAreaComponent::SetOwnershipToTeam(CaptureAreaComponent/CapturerTeam)' called on client");
			return;
		}

		// Assign the last winner of this territory to be the new owner.
		Networkm_previousTeamOwner = m_currentTeamOwner;
		Networkm_currentTeamOwner = (team == null) ? -1 : team.m_capturerTeam;
		CallRpcRefreshClientTeamInfo(m_currentTeamOwner, m_previousTeamOwner);
		OnCaptureBorderRefresh();

		MatchManager.instance.NMLOwnershipChanged();
	}

	// Removes the dead capturers from every capturer team
	protected void RemoveDeadCapturers()
	{
		for (int i = 0; i < m_capturerTeams.Count; i++)
		{
			CapturerTeam team = m_capturerTeams[i];
			team.RemoveDeadCapturers();
		}
	}

	/// <summary>
	/// Checks once per second until both HQ buildings exist, then drains points every second for as
	/// long as the match is running.
	/// </summary>
	[ServerCallback]
	// Drains points from the team opposing the current owner while the area is owned.
	protected virtual IEnumerator UpdatePointGain()
	{
		if (!NetworkServer.active) { yield break; }

		while (Building_HQ.team0 == null || Building_HQ.team1 == null)
		{
			yield return m_Wait;
		}

		while (isServer && MatchManager.instance && MatchManager.instance.matchStarted
			   && !MatchManager.instance.resultSequence)
		{
			 // Every second the team that is not the owner loses 2 points. Nothing is drained while
			 // the zone is neutral, the loop ends once results begin, and Start launches this
			 // coroutine only once.
			 if (this.m_currentTeamOwner >= 0)
			 {
				 // The team that loses points is TEAM1 when TEAM0 owns the area, and TEAM0 for any
				 // other non-negative owner value.
				 MatchManager.instance.RemoveTeamPoints(m_currentTeamOwner != (int)TEAM.TEAM0 ? (int)TEAM.TEAM0 : (int)TEAM.TEAM1
					 , 2);
			 }

			yield return m_Wait;
		}
	}

	// Starts the capturing process if we're the server but do client checks as well.
	[ServerCallback]
	protected virtual void OnTriggerEnter(Collider other)
	{
		// Only colliders whose own GameObject carries a Character component count; other objects
		// are ignored.
		if (!NetworkServer.active) { return; }
		if (!isServer) { return; }
		Character character = other.gameObject.GetComponent<Character>();
		if (character == null) { return; }
		AddCapturer(character);
	}

	// Stops the capturing process if we've left the other. Useful for trimming down points costs if one exits the
	// area cap but doesn't actually die.
	[ServerCallback]
	protected virtual void OnTriggerExit(Collider other)
	{
		if (!NetworkServer.active) { return; }
		if (!isServer) { return; }
		// Leaving removes the character from its team's record but leaves the record in the list,
		// keeping its captured amount.
		Character character = other.gameObject.GetComponent<Character>();
		if (character == null) { return; }
		RemoveCapturer(character);
	}

	/// <summary>
	/// Tints the first border line's material straight to the owner's team colour, without the lerp
	/// or the flash.
	/// </summary>
	protected void OnCaptureBorderRefresh()
	{
		if (m_borderLines.Count == 0)
		{
			return;
		}
		Renderer renderer = m_borderLines[0].GetComponent<Renderer>();
		if (renderer == null)
		{
			return;
		}
		if (renderer.materials.Length == 0)
		{
			return;
		}
		Material mat = renderer.materials[0];
		mat.SetColor("_TintColor", MatchManager.GetTeamColor(m_currentTeamOwner));
	}

	[Server]
	protected virtual void AddCapturer(Character capturer)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CaptureAreaComponent::AddCapturer(Character)' called on client");
			return;
		}
		// Engineers never join a capturer team, so they do not count toward power or contest
		// state.
		if (capturer.characterType == CharacterModule.CharacterManager.CharacterTypes.ENGINEER) { return; }

		// There is no duplicate check: a character entering again is appended again, which raises
		// its team's power.
		CapturerTeam capturerTeam = FindExistingCapturerTeam(capturer.team);
		if (capturerTeam != null)
		{
			capturerTeam.AddCapturer(capturer);
			return;
		}
		if (capturerTeam == null)
		{
			// We might want to make a swap of the dominating team - do this if we're adding a captuerer to an empty no man's land
			if (m_capturerTeams.Count == 0)
			{
				Networkm_dominatingTeam = capturer.team;
			}

			// New records start with a captured amount of 0 and use the current power step.
			capturerTeam = new CapturerTeam(capturer.team,
				m_capturerPowerStep);
			capturerTeam.m_capturerTeamMembers.Add(capturer);
			capturer.IsInsideNML = true;
			m_capturerTeams.Add(capturerTeam);
		}
	}

	/// <summary>
	/// Linear search by team number that returns the first match, or null.
	/// </summary>
	private CapturerTeam FindExistingCapturerTeam(int team)
	{
		for (int i = 0; i < m_capturerTeams.Count; i++)
		{
			if (m_capturerTeams[i].m_capturerTeam == team)
			{
				return m_capturerTeams[i];
			}
		}
		return null;
	}

	[Server]
	// Will remove a capturer of the same team if they exist.
	protected virtual void RemoveCapturer(Character capturer)
	{
		if (!NetworkServer.active)
		{
			Debug.LogWarning("[Server] function 'System.Void CaptureAreaComponent::RemoveCapturer(Character)' called on client");
			return;
		}
		CapturerTeam capturerTeam = FindExistingCapturerTeam(capturer.team);
		if (capturerTeam != null)
		{
			capturerTeam.RemoveCapturer(capturer);
		}
	}

	/// <summary>
	/// Per-team record of who is inside and how far the team has captured. Power is the step times
	/// the member count. Example: three members at 0.05 give 0.15.
	/// </summary>
	public class CapturerTeam
	{
		public CapturerTeam(int team, float capturerPowerStep)
		{
			m_capturerTeam = team;
			m_capturerTeamMembersPowerStep = capturerPowerStep;
		}

		public float CapturerPower { get { return m_capturerTeamMembersPowerStep * m_capturerTeamMembers.Count; } }

		public float m_capturerTeamMembersPowerStep;
		public int m_capturerTeam = -1;

		public List<Character> m_capturerTeamMembers = new List<Character>();
		private float m_capturedAmount = 0f;

		/// <summary>
		/// Every write is clamped to [0,1]. Example: setting 1.07 stores 1, and setting -0.03
		/// stores 0.
		/// </summary>
		public float CapturedAmount
		{
			get { return m_capturedAmount; }
			set
			{
				m_capturedAmount = value;
				m_capturedAmount = Mathf.Clamp(m_capturedAmount, 0f, 1f);
			}
		}

		public void AddCapturer(Character capturer)
		{
			m_capturerTeamMembers.Add(capturer);
			capturer.IsInsideNML = true;
		}

		/// <summary>
		/// Members are matched by reference. Each match turns off that character's indicator and
		/// clears IsInsideNML before the entry is removed.
		/// </summary>
		public void RemoveCapturer(Character capturer)
		{
			for (int i = 0; i < m_capturerTeamMembers.Count; i++)
			{
				if (capturer == m_capturerTeamMembers[i])
				{
					m_capturerTeamMembers[i].CallRpcEnableNoManslandIndic(false);
					m_capturerTeamMembers[i].IsInsideNML = false;
					m_capturerTeamMembers.RemoveAt(i);
				}
			}
		}

		// Removes the dead capturers from this team
		public void RemoveDeadCapturers()
		{
			// Walks backwards so that RemoveAt does not shift entries that have not been visited
			// yet. Unlike RemoveCapturer, it sends no indicator RPC.
			for (int i = m_capturerTeamMembers.Count - 1; i >= 0; i--)
			{
				Character capturer = m_capturerTeamMembers[i];
				if (capturer.isAlive == false)
				{
					capturer.IsInsideNML = false;
					m_capturerTeamMembers.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Every client registers this area with MatchManager when the object starts there.
	/// </summary>
	public override void OnStartClient()
	{
		base.OnStartClient();
		if (MatchManager.instance)
		{
			MatchManager.instance.ClientRegisterNoMansLand(this);
		}
	}

	public Material BorderMaterial;
	/// <summary>
	/// Capture power added per member on each half-second tick, and the amount removed per tick by
	/// neutral decay.
	/// </summary>
	[SyncVar] public float m_capturerPowerStep = 0.05f;
	/// <summary>
	/// -1 means no team owns the area.
	/// </summary>
	[SyncVar(hook = "OnOwnerChanged")] protected int m_currentTeamOwner = -1;
	[SyncVar] protected int m_amountCaptured;
	[SyncVar] internal int CaptureAreaIndex;
	/// <summary>
	/// The team whose colour a neutral area's border blends toward.
	/// </summary>
	[SyncVar] public int m_dominatingTeam = -1;
	[SyncVar] private bool _isContested = false;
	[SyncVar(hook = "OnPreviousOwnerChanged")] protected int m_previousTeamOwner = -1;
	/// <summary>
	/// Seconds the area stays locked after level load before capture starts.
	/// </summary>
	[SyncVar] protected float m_startLockdownTime = 8.0f;
	[SyncVar] protected float m_timeElapsedSinceStart;
	[SyncVar] protected bool m_isOnLockdown = true;

	protected List<CapturerTeam> m_capturerTeams;
	protected Collider m_captureAreaCollider;
	public List<Material> m_borderMaterials;
	public List<GameObject> m_borderLines;

	protected float m_elapsedTime = 0f;
	/// <summary>
	/// Seconds between capture ticks in Update.
	/// </summary>
	protected float m_captureAmountUpdateInterval = 0.5f;

	/// <summary>
	/// One WaitForSeconds instance is reused for every one-second wait in the coroutine.
	/// </summary>
	protected WaitForSeconds m_Wait = new WaitForSeconds(1f);

	/// <summary>
	/// RPC hash identifiers, assigned in the static constructor and used both to send and to
	/// dispatch each RPC.
	/// </summary>
	private static int kRpcRpcUpdateBorderColor;
	private static int kRpcRpcRefreshClientTeamInfo;

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Each network setter stores its value through SetSyncVar with its own power-of-two dirty bit.
    /// The bits run from 1 to 1024 in the same order OnSerialize and OnDeserialize use.
    /// </summary>
    public float Networkm_capturerPowerStep
    {
        get
        {
            return this.m_capturerPowerStep;
        }
        [param: In]
        set
        {
            base.SetSyncVar<float>(value, ref this.m_capturerPowerStep, 1U);
        }
    }

    public int Networkm_amountCaptured
    {
        get
        {
            return this.m_amountCaptured;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref this.m_amountCaptured, 2U);
        }
    }

    public int NetworkCaptureAreaIndex
    {
        get
        {
            return this.CaptureAreaIndex;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref this.CaptureAreaIndex, 4U);
        }
    }

    public int Networkm_currentTeamOwner
    {
        get
        {
            return this.m_currentTeamOwner;
        }
        [param: In]
        set
        {
            int num = value;
            ref int local = ref this.m_currentTeamOwner;
            uint dirtyBit = 8U;
            // On a host, the hook runs before the value is stored. The guard stops the hook's own
            // call back into this setter from running the hook a second time.
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.OnOwnerChanged(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<int>(num, ref local, dirtyBit);
        }
    }

    public int Networkm_dominatingTeam
    {
        get
        {
            return this.m_dominatingTeam;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref this.m_dominatingTeam, 16U);
        }
    }

    public bool Network_isContested
    {
        get
        {
            return this._isContested;
        }
        [param: In]
        set
        {
            base.SetSyncVar<bool>(value, ref this._isContested, 32U);
        }
    }

    public int Networkm_previousTeamOwner
    {
        get
        {
            return this.m_previousTeamOwner;
        }
        [param: In]
        set
        {
            int num = value;
            ref int local = ref this.m_previousTeamOwner;
            uint dirtyBit = 64U;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.OnPreviousOwnerChanged(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<int>(num, ref local, dirtyBit);
        }
    }

    public float Networkm_startLockdownTime
    {
        get
        {
            return this.m_startLockdownTime;
        }
        [param: In]
        set
        {
            base.SetSyncVar<float>(value, ref this.m_startLockdownTime, 128U);
        }
    }

    public float Networkm_timeElapsedSinceStart
    {
        get
        {
            return this.m_timeElapsedSinceStart;
        }
        [param: In]
        set
        {
            base.SetSyncVar<float>(value, ref this.m_timeElapsedSinceStart, 256U);
        }
    }

    public bool Networkm_isOnLockdown
    {
        get
        {
            return this.m_isOnLockdown;
        }
        [param: In]
        set
        {
            base.SetSyncVar<bool>(value, ref this.m_isOnLockdown, 512U);
        }
    }

    public float Networkm_totalCaptureAmount
    {
        get
        {
            return this.m_totalCaptureAmount;
        }
        [param: In]
        set
        {
            base.SetSyncVar<float>(value, ref this.m_totalCaptureAmount, 1024U);
        }
    }

    /// <summary>
    /// Reads the arguments in the order CallRpcRpcUpdateBorderColor writes them: a float, then a
    /// bool.
    /// </summary>
    protected static void InvokeRpcRpcUpdateBorderColor(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUpdateBorderColor called on server.");
        }
        else
        {
            ((CaptureAreaComponent)obj).RpcUpdateBorderColor(reader.ReadSingle(), reader.ReadBoolean());
        }
    }

    protected static void InvokeRpcRpcRefreshClientTeamInfo(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcRefreshClientTeamInfo called on server.");
        }
        else
        {
            ((CaptureAreaComponent)obj).RpcRefreshClientTeamInfo((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
        }
    }

    public void CallRpcUpdateBorderColor(float value, bool isContested)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcUpdateBorderColor called on client.");
        }
        else
        {
            // Layout: two short header fields, the RPC hash, this object's netId, then the
            // arguments in the order the matching Invoke method reads them, sent on channel 0.
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)CaptureAreaComponent.kRpcRpcUpdateBorderColor);
            writer.Write(this.GetComponent<NetworkIdentity>().netId);
            writer.Write(value);
            writer.Write(isContested);
            this.SendRPCInternal(writer, 0, "RpcUpdateBorderColor");
        }
    }

    public void CallRpcRefreshClientTeamInfo(int currentTeamOwner, int previousTeamOwner)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcRefreshClientTeamInfo called on client.");
        }
        else
        {
            // Same layout as CallRpcUpdateBorderColor, with both team numbers written as packed
            // unsigned values.
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)CaptureAreaComponent.kRpcRpcRefreshClientTeamInfo);
            writer.Write(this.GetComponent<NetworkIdentity>().netId);
            writer.WritePackedUInt32((uint)currentTeamOwner);
            writer.WritePackedUInt32((uint)previousTeamOwner);
            this.SendRPCInternal(writer, 0, "RpcRefreshClientTeamInfo");
        }
    }

    /// <summary>
    /// Registers both client RPC handlers under their hashes, so incoming RPC messages reach the
    /// Invoke methods.
    /// </summary>
    static CaptureAreaComponent()
    {
        CaptureAreaComponent.kRpcRpcUpdateBorderColor = -549016210;
        NetworkBehaviour.RegisterRpcDelegate(typeof(CaptureAreaComponent), CaptureAreaComponent.kRpcRpcUpdateBorderColor, new NetworkBehaviour.CmdDelegate(CaptureAreaComponent.InvokeRpcRpcUpdateBorderColor));
        CaptureAreaComponent.kRpcRpcRefreshClientTeamInfo = -1472465743;
        NetworkBehaviour.RegisterRpcDelegate(typeof(CaptureAreaComponent), CaptureAreaComponent.kRpcRpcRefreshClientTeamInfo, new NetworkBehaviour.CmdDelegate(CaptureAreaComponent.InvokeRpcRpcRefreshClientTeamInfo));
        NetworkCRC.RegisterBehaviour("CaptureAreaComponent", 0);
    }

    /// <summary>
    /// A full write sends all eleven fields in fixed order and returns true. A delta write sends
    /// the dirty mask once, just before the first dirty field, then each dirty field in ascending
    /// bit order. Example: dirty bits 8 and 1024 give a mask of 1032, then the owner as a packed
    /// value and the total as a float.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool maskWritten;
        bool baseResult = base.OnSerialize(writer, forceAll);
        if (forceAll)
        {
            writer.Write(this.m_capturerPowerStep);
            writer.WritePackedUInt32((uint)this.m_amountCaptured);
            writer.WritePackedUInt32((uint)this.CaptureAreaIndex);
            writer.WritePackedUInt32((uint)this.m_currentTeamOwner);
            writer.WritePackedUInt32((uint)this.m_dominatingTeam);
            writer.Write(this._isContested);
            writer.WritePackedUInt32((uint)this.m_previousTeamOwner);
            writer.Write(this.m_startLockdownTime);
            writer.Write(this.m_timeElapsedSinceStart);
            writer.Write(this.m_isOnLockdown);
            writer.Write(this.m_totalCaptureAmount);
            return true;
        }
        maskWritten = false;
        if ((this.syncVarDirtyBits & 1U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(this.m_capturerPowerStep);
        }
        if ((this.syncVarDirtyBits & 2U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)this.m_amountCaptured);
        }
        if ((this.syncVarDirtyBits & 4U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)this.CaptureAreaIndex);
        }
        if ((this.syncVarDirtyBits & 8U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)this.m_currentTeamOwner);
        }
        if ((this.syncVarDirtyBits & 16U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)this.m_dominatingTeam);
        }
        if ((this.syncVarDirtyBits & 32U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(this._isContested);
        }
        if ((this.syncVarDirtyBits & 64U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)this.m_previousTeamOwner);
        }
        if ((this.syncVarDirtyBits & 128U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(this.m_startLockdownTime);
        }
        if ((this.syncVarDirtyBits & 256U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(this.m_timeElapsedSinceStart);
        }
        if ((this.syncVarDirtyBits & 512U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(this.m_isOnLockdown);
        }
        if ((this.syncVarDirtyBits & 1024U) != 0U)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(this.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(this.m_totalCaptureAmount);
        }
        // With nothing dirty the mask is still written, so the reader always finds a mask to read.
        if (!maskWritten)
        {
            writer.WritePackedUInt32(this.syncVarDirtyBits);
        }
        return maskWritten || baseResult;
    }

    /// <summary>
    /// Must read in exactly the order OnSerialize writes. The initial state assigns fields directly
    /// without hooks, while deltas route both owner fields through their hooks.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            this.m_capturerPowerStep = reader.ReadSingle();
            this.m_amountCaptured = (int)reader.ReadPackedUInt32();
            this.CaptureAreaIndex = (int)reader.ReadPackedUInt32();
            this.m_currentTeamOwner = (int)reader.ReadPackedUInt32();
            this.m_dominatingTeam = (int)reader.ReadPackedUInt32();
            this._isContested = reader.ReadBoolean();
            this.m_previousTeamOwner = (int)reader.ReadPackedUInt32();
            this.m_startLockdownTime = reader.ReadSingle();
            this.m_timeElapsedSinceStart = reader.ReadSingle();
            this.m_isOnLockdown = reader.ReadBoolean();
            this.m_totalCaptureAmount = reader.ReadSingle();
        }
        else
        {
            int dirtyMask = (int)reader.ReadPackedUInt32();
            if ((dirtyMask & 1) != 0)
            {
                this.m_capturerPowerStep = reader.ReadSingle();
            }
            if ((dirtyMask & 2) != 0)
            {
                this.m_amountCaptured = (int)reader.ReadPackedUInt32();
            }
            if ((dirtyMask & 4) != 0)
            {
                this.CaptureAreaIndex = (int)reader.ReadPackedUInt32();
            }
            if ((dirtyMask & 8) != 0)
            {
                this.OnOwnerChanged((int)reader.ReadPackedUInt32());
            }
            if ((dirtyMask & 16) != 0)
            {
                this.m_dominatingTeam = (int)reader.ReadPackedUInt32();
            }
            if ((dirtyMask & 32) != 0)
            {
                this._isContested = reader.ReadBoolean();
            }
            if ((dirtyMask & 64) != 0)
            {
                this.OnPreviousOwnerChanged((int)reader.ReadPackedUInt32());
            }
            if ((dirtyMask & 128) != 0)
            {
                this.m_startLockdownTime = reader.ReadSingle();
            }
            if ((dirtyMask & 256) != 0)
            {
                this.m_timeElapsedSinceStart = reader.ReadSingle();
            }
            if ((dirtyMask & 512) != 0)
            {
                this.m_isOnLockdown = reader.ReadBoolean();
            }
            if ((dirtyMask & 1024) != 0)
            {
                this.m_totalCaptureAmount = reader.ReadSingle();
            }
        }
    }
}
