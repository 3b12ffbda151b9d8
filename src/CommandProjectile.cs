/*
 * Drives a projectile spawned by CommandVisual. Start reads the parent CommandVisual and pushes
 * the rigidbody down by ProjectileSpeed. Once the projectile reaches local height zero, it spawns
 * ExplosionParticle there, records it in the parent's spawnedObjects and destroys itself.
 */
using UnityEngine;

public class CommandProjectile : MonoBehaviour
{
	public CommandVisual commandController;

	private void Start()
	{
		commandController = transform.parent.GetComponent<CommandVisual>();
		GetComponent<Rigidbody>().AddForce(new Vector3(0.0f, -commandController.ProjectileSpeed, 0.0f));
	}

	private void Update()
	{
		// Local y of zero is the parent's ground level.
		if (transform.localPosition.y <= 0.0f)
		{
			PlayParticleEffect();
		}
	}

	private void PlayParticleEffect()
	{
		GameObject spawnedParticles = Instantiate(commandController.ExplosionParticle, commandController.transform, false);
		spawnedParticles.transform.localPosition = new Vector3(transform.localPosition.x, 0.0f, transform.localPosition.z);
		commandController.spawnedObjects.Add(spawnedParticles);
		
		Destroy(gameObject);
	}
}
