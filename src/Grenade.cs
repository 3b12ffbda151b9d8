using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A networked grenade. Update points its mesh along its velocity and scales it with its height. A
/// collision explodes it during a started match, then stops it and hides its visuals. The server
/// destroys it after 1 s, and clients destroy it at once. Explode takes effect once: it spawns the
/// effect, plays a random sound, shakes the cameras, and reports its position through exploded.
/// </summary>
public class Grenade: NGNetworkBehaviour {
	public TrailRenderer TrailRenderer;
	public AudioClip[] explosionSounds;
	
	[Header("Physics")]
	public Rigidbody rigidBody;
	public Transform grenadeTransform;
	
	[Header("Altitude Scale Variables")]
	public float maxScale = 4f;
	public float minScale = 1f;
	public float maxAltitude = 30f;
	public float VFXLifeTime = 5f;
	
	[Header("Misc")]
	public bool shakeCamera = true;
	public GameObject VisualObjects;
	public GameObject explosionPrefab;
	public System.Action<Vector3> exploded;

	/// <summary>
	/// Makes Explode take effect at most once.
	/// </summary>
	bool hasExploded = false;
	Vector3 originalScale = Vector3.one;

	void Awake() {

		if (TrailRenderer == null) {
			TrailRenderer = GetComponent<TrailRenderer>();
		}
	}

	private void OnCollisionEnter(Collision collision) {

		if (MatchManager.instance && MatchManager.instance.matchStarted) {
			Explode();
		}

		StopMomentum();

		HideVisualObjects();
		
		if (isServer) {
			Destroy(gameObject, 1f);
		}
		else {
			Destroy(gameObject);
		}
	}

	void StopMomentum() {

		if (rigidBody == null) return;


		// Turning off gravity and zeroing velocity leaves the grenade where it hit until it is
		// destroyed.
		rigidBody.useGravity = false;
		rigidBody.velocity = Vector3.zero;
	}

	void HideVisualObjects() {

		if (VisualObjects != null) {
			VisualObjects.SetActive(false);
		}
		
		if (TrailRenderer != null) {
			TrailRenderer.enabled = false;
		}
	}

	public void Explode() {

		if (hasExploded) return;
		// Outside a started match nothing happens, and hasExploded stays false, so a later call
		// can still explode.
		if (!MatchManager.instance || !MatchManager.instance.matchStarted) return;

		hasExploded = true;

		if (explosionPrefab) {
			GameObject e = GameObject.Instantiate(explosionPrefab);
			Transform eTransform = e.transform;
			
			eTransform.position = cachedTransform.position;

			if (e != null) {
				Animator explosionAnimator = e.GetComponentInChildren<Animator>();

				if (explosionAnimator != null) {
					explosionAnimator.enabled = true;
				}
			}
			
			var p = e.GetComponent<ParticleSystem>();
			if (p) {
				var main = p.main;
				// The particles are started by hand only when they do not already start on awake.
				if (!main.playOnAwake) {
					p.Play();
				}
			}
			
			// The effect object is removed after VFXLifeTime seconds, independently of the
			// grenade.
			Destroy(e, VFXLifeTime);
		}
		
		//Random explosions sounds get assigned to this object on the editor, instead of referencing the sounds globally.
		if (AudioManager.instance && explosionSounds != null && explosionSounds.Length > 0) {
			AudioClip explosionSound = explosionSounds[Random.Range(0, explosionSounds.Length)];
			
			if (explosionSound) {
				AudioManager.instance.PlayOneShot(explosionSound, cachedTransform.position);
			}
		}

		if (shakeCamera) {
			// The shake length comes from config and defaults to 0.5 s.
			CameraShake.ShakeAll(GameConfig.GetConfigValue("CAMERA_EXPLOSION_SHAKE_DURATION", 0.5f));
		}

        if (exploded != null) {
            exploded(cachedTransform.position);
        }
    }

    void Start() {
		originalScale = cachedTransform.localScale;
	}

	void Update() {

		var pos = cachedTransform.position;
		// Below y = 0 the grenade is destroyed after 0.1 s, and Update is turned off so this does
		// not repeat every frame.
		if(pos.y < 0) {
			Destroy(gameObject, 0.1f);
			enabled = false;
		}

		if(grenadeTransform && rigidBody) {
			Vector3 velocity = rigidBody.velocity;
			if (velocity.sqrMagnitude > 0 && velocity != Vector3.zero) {
				grenadeTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
			}

			// With scale 1 to 4 and max altitude 30, y = 15 gives a scale of 2.5, and y of 30 or
			// more gives 4. Negative y is clamped by Lerp to 1.
			float scale = Mathf.Lerp(minScale, maxScale, Mathf.Min(maxAltitude, cachedTransform.position.y) / maxAltitude);
			cachedTransform.localScale = originalScale * scale;
		}
	}

	void UNetVersion() {}

	#region UNet protocol
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		bool wrote = false;
		
		// Only the base state is written, so the result reflects the base call alone.
		wrote |= base.OnSerialize(writer, forceAll);
		
		return wrote;
	}
	
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
	}
	#endregion
}
