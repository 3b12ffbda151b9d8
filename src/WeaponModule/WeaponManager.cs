/*
 * Holds the muzzle flash and tracer particle prefabs, addressed by index from the weapons, and
 * spawns short-lived copies of them.
 */
using UnityEngine;

namespace WeaponModule
{
	public class WeaponManager : MonoBehaviour
	{
		public static WeaponManager instance;

		public ParticleSystem[] muzzleFlashes;
		public ParticleSystem[] tracerParticles;
		public float effectLifetime = 1f;

		void Awake()
		{
			instance = this;
		}

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}

		/// <summary>
		/// Null for an index outside the list.
		/// </summary>
		public ParticleSystem GetMuzzleFlash(int index)
		{
			if (muzzleFlashes == null || index < 0 || index >= muzzleFlashes.Length) return null;
			return muzzleFlashes[index];
		}

		public void ShowMuzzleFlash(Vector3 position, Quaternion rotation, Vector3 forward, int index)
		{
			Spawn(GetMuzzleFlash(index), position, rotation);
		}

		/// <summary>
		/// Intensity scales how many tracer particles are emitted.
		/// </summary>
		public void SpawnTracerParticle(Vector3 position, Quaternion rotation, int index, float intensity)
		{
			if (tracerParticles == null || index < 0 || index >= tracerParticles.Length) return;
			ParticleSystem tracer = Spawn(tracerParticles[index], position, rotation);
			if (tracer != null) tracer.Emit(Mathf.Max(1, Mathf.RoundToInt(intensity)));
		}

		ParticleSystem Spawn(ParticleSystem prefab, Vector3 position, Quaternion rotation)
		{
			if (prefab == null) return null;
			ParticleSystem copy = Instantiate(prefab, position, rotation);
			copy.Play();
			Destroy(copy.gameObject, effectLifetime);
			return copy;
		}
	}
}
