/*
 * Plays a command's visual effect under this object. It either drops projectiles from SpawnHeight,
 * which turn into explosions through CommandProjectile, or spawns explosion particles directly on
 * the ground. Update spawns at most one object per frame until ProjectileCounter reaches
 * ProjectileAmount. With MultipleExplosions off, only one object is spawned. In multiple mode,
 * each spawn waits a random delay from MinMaxDelayExplosions and lands at a random point within
 * ProjectileSpawnRadius. Every spawned object is added to spawnedObjects.
 */
using UnityEngine;

public partial class CommandVisual : MonoBehaviour
{
	public float SpawnHeight = 20;
	[Tooltip("1 is standard, you need to have a ProjectileObject assigned if you want projectiles, 1 also means it spawns in the middle.")]
	public int ProjectileAmount = 1;
	
	[Header("Command information")]
	public float ProjectileSpeed;

    [Tooltip("If you want multiple projectiles.")]
    [Header("Multiple explosions")]
    public bool MultipleExplosions;
    public Vector2 MinMaxDelayExplosions;
    [Tooltip("Circular spawn radius.")]
    public float ProjectileSpawnRadius;

    private int ProjectileCounter;
    private float DelayCounter;
    private float ParticleDelay;
    public GameObject ExplosionParticle, SpawnPosition, ProjectileObject;
    public System.Collections.Generic.List<GameObject> spawnedObjects = new System.Collections.Generic.List<GameObject>();
	

	private void Start()
	{
        if (SpawnPosition == null)
            SpawnPosition = gameObject;
	}

	private void Update()
	{
		// With ProjectileAmount 5 and MultipleExplosions off, this stops after the first spawn;
		// with ProjectileAmount 0, nothing is ever spawned.
		if (ProjectileCounter >= ProjectileAmount || (!MultipleExplosions && ProjectileCounter == 1))
			return;

        // ParticleDelay starts at 0, so the first spawn in multiple mode happens on the first
        // frame.
        DelayCounter += Time.deltaTime;
        if (ProjectileObject)
        {
            if (ProjectileAmount == 1 || !MultipleExplosions)
            {
                GameObject spawnedObject = Instantiate(ProjectileObject, gameObject.transform, false);
                spawnedObjects.Add(spawnedObject);
                // The component's Start runs later, once the object is already parented here, so
                // it finds this CommandVisual as its parent.
                spawnedObject.AddComponent<CommandProjectile>();
                spawnedObject.transform.localPosition = new Vector3(0, SpawnHeight, 0);
                ProjectileCounter++;
            }
            else if (MultipleExplosions && DelayCounter >= ParticleDelay)
            {
                // Subtracting keeps the leftover time: with a delay of 0.5 and a counter of 0.6,
                // the next delay starts from 0.1.
                DelayCounter -= ParticleDelay;
                ParticleDelay = Random.Range(MinMaxDelayExplosions.x, MinMaxDelayExplosions.y);
                // The circle's y becomes the world z below, so spawn points spread over the
                // horizontal plane.
                Vector3 targetPosition = Random.insideUnitCircle * ProjectileSpawnRadius;
                GameObject spawnedObject = Instantiate(ProjectileObject, gameObject.transform, false);
                spawnedObjects.Add(spawnedObject);
                spawnedObject.AddComponent<CommandProjectile>();
                spawnedObject.transform.localPosition = new Vector3(targetPosition.x, SpawnHeight, targetPosition.y);
                ProjectileCounter++;
            }
        }
		else // Action happens on the ground
		{
			if (ProjectileAmount == 1 || !MultipleExplosions)
			{
				GameObject spawnedParticles = Instantiate(ExplosionParticle, gameObject.transform, false);
				spawnedObjects.Add(spawnedParticles);
				ProjectileCounter++;
			}
			else if (MultipleExplosions && DelayCounter >= ParticleDelay)
            {
                DelayCounter -= ParticleDelay;
                ParticleDelay = Random.Range(MinMaxDelayExplosions.x, MinMaxDelayExplosions.y);
                Vector3 targetPosition = Random.insideUnitCircle * ProjectileSpawnRadius;
                GameObject spawnedParticles = Instantiate(ExplosionParticle, gameObject.transform, false);
                spawnedObjects.Add(spawnedParticles);
                // The explosion keeps the prefab's own height and only moves sideways.
                spawnedParticles.transform.localPosition = new Vector3(targetPosition.x, spawnedParticles.transform.localPosition.y, targetPosition.y);
                ProjectileCounter++; 
            }
		}
	}
}
