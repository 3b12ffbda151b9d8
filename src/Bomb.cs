/*
 * A timed bomb that adds frame time in Update and calls OnDetonate once DetonationTime is reached.
 * If a match has started, it spawns the explosion effect, plays a random sound, shakes cameras and
 * raises exploded with its position. It then hides its visuals and destroys itself. Explode guards
 * itself with hasExploded, so the timer and outside callers can trigger the effects only once.
 * Network serialization adds nothing beyond the base class.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class Bomb : NGNetworkBehaviour
{
	public AudioClip[] explosionSounds;

	public float DetonationTime = 5f;

	private float detonationTimer;

	private bool detonated;

	public float VFXLifeTime = 5f;

	[Header("Misc")]
	public bool shakeCamera = true;

	private bool hasExploded;
	public GameObject VisualObjects, explosionPrefab;
	private Vector3 originalScale;
	/// <summary>
	/// Receives the bomb's world position once, when the explosion effects run.
	/// </summary>
	public System.Action<Vector3> exploded;

	public Bomb()
	{
		// Stays at one until Start reads the real local scale.
		originalScale = Vector3.one;
	}

	private void Awake()
	{
	}

	private void OnDetonate()
	{
		if ((bool)MatchManager.instance && MatchManager.instance.matchStarted )
		{
			Explode();
		}
		HideVisualObjects();
		// The server keeps the object for one more second, while other peers remove it at once.
		if (isServer)
		{
			UnityEngine.Object.Destroy(base.gameObject, 1f);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void HideVisualObjects()
	{
		if (VisualObjects != null)
		{
			VisualObjects.SetActive(value: false);
		}
	}

	public void Explode() {
		if (hasExploded) {
			return;
		}
		// Before the match starts, hasExploded is left false, so a later call can still explode.
		if (!(bool)MatchManager.instance || !MatchManager.instance.matchStarted) {
			return;
		}
		hasExploded = true;
		if ((bool)explosionPrefab) {
			GameObject explosion = null;
			explosion = UnityEngine.Object.Instantiate(explosionPrefab);
			explosion.transform.position = cachedTransform.position;
			if (explosion != null)
			{
				UnityEngine.Animator animator = explosion.GetComponentInChildren<UnityEngine.Animator>();
				if ((bool)animator)
				{
					animator.enabled = true;
				}
			}
			UnityEngine.ParticleSystem particles = explosion.GetComponent<UnityEngine.ParticleSystem>();
			if ((bool)particles)
			{
				// Particles that auto-play are already running after Instantiate; calling Play on
				// them would restart them.
				if (!particles.main.playOnAwake)
				{
					particles.Play();
				}
			}
			UnityEngine.Object.Destroy(explosion, VFXLifeTime);
		}
		if ((bool)AudioManager.instance && explosionSounds != null && explosionSounds.Length != 0)
		{
			// Random.Range with int arguments excludes the upper bound: with 3 clips, the index is
			// 0, 1 or 2.
			UnityEngine.AudioClip clip = explosionSounds[UnityEngine.Random.Range(0, explosionSounds.Length)];
			if ((bool)clip)
			{
				AudioManager.instance.PlayOneShot(clip, cachedTransform.position);
			}
		}
		if (shakeCamera)
		{
			CameraShake.ShakeAll(GameConfig.GetConfigValue("CAMERA_EXPLOSION_SHAKE_DURATION", 0.5f));
		}
		if (this.exploded != null)
		{
			this.exploded(this.cachedTransform.position);
		}
	}

	private void Start()
	{
		originalScale = cachedTransform.localScale;
	}

	private void Update()
	{
		detonationTimer += Time.deltaTime;
		if (!detonated && detonationTimer >= DetonationTime)
		{
			detonated = true;
			OnDetonate();
		}
	}

	private void UNetVersion()
	{
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool result = default(bool);
	    bool baseResult = base.OnSerialize(writer, forceAll);
	    // result is false, so this returns the base class's result.
	    return result | baseResult;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
	}
}
