/*
 * Blows up the unit on the server after a short warning. An authorized caller goes through
 * SelfDestruct, which starts the countdown on the server directly or by a command from a client.
 * The Destruct coroutine makes clients blink the character and waits a configured delay or until
 * it dies. The explosion then plays a random sound, shakes cameras and damages living health
 * instances within the stat radius, scaling each hit by the damage table and spread rules. Last,
 * the character takes its own maximum health as damage and clients hide the hull.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Tier;
using System.Collections.Generic;
using System;
using CharacterModule;

/// <summary>
/// PURE self-destruction, no tons of entanglement with other scripts like Weapon
/// </summary>
public partial class GoliathSelfDestruction : NGNetworkBehaviour 
{
	#region Fields
	private Character _ownerCharacter;
	private IWeapon _weaponModule;
	bool isDestructing;

	public AudioClip[] explosionSounds;
	public GameObject HullToHide;
	#endregion

	#region MonoBehaviour
	void Awake ()
	{
		_ownerCharacter = GetComponent<Character> ();
		if (_ownerCharacter == null)
			return;
		_weaponModule = _ownerCharacter;
	}
	#endregion

	#region Public
	
	public void SelfDestruct()
	{
		// Only the authority side may trigger it; a server starts at once, while a client asks the
		// server by command, so the explosion runs on the server.
		if (!hasAuthority)
			return;

		if (isServer) 
		{
			BeginSelfDestruct ();
		}
		else 
		{
			CmdSelfDestruct ();
		}
	}
	#endregion

	#region UNet
	[ClientRpc]
	private void RpcHideGoliathHull ()
	{
		if (HullToHide != null)
			HullToHide.SetActive (false);
	}

	[ClientRpc]
	private void RpcBlink ()
	{
		if (_ownerCharacter)
			_ownerCharacter.Blink (true);
	}
	#endregion

	#region Command
	[Command (channel = 3)]
	private void CmdSelfDestruct ()
	{
		BeginSelfDestruct ();
	}
    #endregion

	#region Private implementations
	private void BeginSelfDestruct ()
	{
		// Destruct sets this flag before its first yield, and StartCoroutine runs that part
		// immediately, so repeated calls start only one countdown.
		if (isDestructing)
			return;

		StartCoroutine (Destruct ());
	}
	private IEnumerator Destruct ()
	{
		isDestructing = true;
		
		// A character that is already dead skips the blink and the delay and explodes at once.
		if (_ownerCharacter && _ownerCharacter.isAlive) 
		{
			RpcBlink ();
			float wait = Time.time + GameConfig.GetConfigValue ("SELF_DESCTRUCT_DELAY", 1f);
			//after 'delay' or when destroyed of other sources, explode
			yield return new WaitUntil (() => Time.time > wait || !_ownerCharacter.isAlive); 

		}
		
		SpawnExplosion ();
	}

	[ServerCallback]
	private void SpawnExplosion()
	{
		if (!NetworkServer.active)
			return;

		OnExplosion(cachedTransform.position);
	}

	[ServerCallback]
	private void OnExplosion(Vector3 pos)
	{
		if (!NetworkServer.active)
			return;

		if (this == null || _ownerCharacter == null) //destoyed already (other sources)
			return;

		CharacterModule.CharacterStat characterStat = _ownerCharacter.CharacterLevelStat;
		if (characterStat == null)
			return;

		AudioClip sound;

		if (AudioManager.instance && explosionSounds != null && explosionSounds.Length > 0)
		{
			sound = explosionSounds[UnityEngine.Random.Range(0, explosionSounds.Length)];
			if(sound)AudioManager.instance.PlayOneShot(sound, cachedTransform.position);
		}

		CameraShake.ShakeAll(GameConfig.GetConfigValue("CAMERA_EXPLOSION_SHAKE_DURATION", 0.5f));

		ITeam ownerTeam = _ownerCharacter as ITeam;
		if (ownerTeam == null)
			return;

		int team = ownerTeam.team;
		float radius = characterStat.Radius;

		//destory others
		float damage = characterStat.Damage;

		List<IHealth> targetsInRange = new List<IHealth>(2);
		// Gathers living health instances that are network behaviours within the stat radius,
		// measured in 2D; allies are not filtered out.
		for (int i = 0; i < InterfaceInstances.healthInstances.Count; i++)
		{
			IHealth iHealth = InterfaceInstances.healthInstances[i];
			NGNetworkBehaviour behaviour = iHealth as NGNetworkBehaviour;
			if (iHealth == null || behaviour == null)
				continue;
			
			//already dead?
			if (!iHealth.isAlive)
				continue;

			//discard units out of range
			float distance = ToolKit.Distance2D(behaviour.cachedTransform.position, pos);
			if(distance < radius) //only filter, friendly fire not excluded this time
				targetsInRange.Add (iHealth);
		}

		ShootAI.DamageSpread damageSpread = characterStat.SpreadType;
		for(int i = 0, count = targetsInRange.Count; i < count; ++i)
		{
			var enemy = targetsInRange[i];
			float distance = ToolKit.Distance2D(enemy.cachedTransform.position, pos);
			float defaultDamageSpread = damage;//min max damage calculation uses max damage as default

			//Apply damage table, earlier
			Character enemyCharacter = enemy as Character;
			Building enemyBuilding = enemy as Building;
			// Damage starts at the stat value and, when the target is a building or character, is
			// adjusted by the table for the attacker's type against the target's type.
			string type = null;
			if(enemyBuilding)
			type = enemyBuilding.BuildingStats.Type;
			else if(enemyCharacter)
			type = enemyCharacter.characterType.ToString();

			if(type != null)
			defaultDamageSpread = GameConfig.GetDamage(defaultDamageSpread, _ownerCharacter.characterType.ToString(), type);

			// The spread type, distance, radius and number of targets hit all feed into the final
			// amount.
			float actualDamage = ShootAI.CalculateDamage(damageSpread, defaultDamageSpread, distance, radius, count);
			enemy.TakeDamage(actualDamage, null);


		}

		//always kill myself with max damage
		_ownerCharacter.TakeDamage (_ownerCharacter.maxHealth, null);

		//optional local effect	
		RpcHideGoliathHull ();


	}
    #endregion
}
