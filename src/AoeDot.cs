/*
 * Damages every Character inside this object's trigger collider a little each frame, then destroys
 * the object once AliveTime seconds have passed. Trigger enter and exit keep the list of
 * characters inside up to date.
 */
using UnityEngine;
using System.Collections.Generic;

public class AoeDot : MonoBehaviour
{
	public Character Owner;
	public DamageType.Type DamageType;
	public float AliveTime = 5;
	public float DamagePerSecond;

	float _timer;

	/// <summary>
	/// Characters currently inside the trigger. Each appears at most once, because OnTriggerEnter
	/// skips any that are already listed.
	/// </summary>
	List<Character> _characterList = new List<Character>();
	void Update()
	{
		_timer += Time.deltaTime;
		if(_timer >= AliveTime)
			Destroy(gameObject);

		for(int i = 0; i < _characterList.Count; i++)
		{
			// Dead characters stay in the list but take no damage. Each frame deals
			// DamagePerSecond × deltaTime, e.g. 10 × 0.02 = 0.2.
			if(_characterList[i].isAlive)
				_characterList[i].TakeDamage(DamagePerSecond * Time.deltaTime);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		Character c = other.gameObject.GetComponent<Character>();
		if(c != null)
		{
			int count = _characterList.Count;
			for(int i = 0; i < count; i++)
			{
				if(_characterList[i] == c)
					return;
			}
			
			_characterList.Add(c);
		}
	}

	void OnTriggerExit(Collider other)
	{
		Character c = other.gameObject.GetComponent<Character>();
		if(c != null)
		{
			int count = _characterList.Count;
			for(int i = 0; i < count; i++)
			{
				if(_characterList[i] == c)
				{
					_characterList.Remove(_characterList[i]);
					return;
				}
			}
		}
	}


}
