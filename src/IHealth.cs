/*
 * Anything that can be damaged and destroyed in a battle: characters, buildings and squads.
 */
using UnityEngine;

public interface IHealth
{
	bool isAlive { get; }

	/// <summary>
	/// Health left as a fraction of the maximum, 0 to 1.
	/// </summary>
	float healthPercentage { get; }

	Transform cachedTransform { get; }

	void TakeDamage(float amount, IHealth damager);
}
