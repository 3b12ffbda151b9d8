/*
 * Small callbacks that play the particle system of one entry in particles, deactivate this object,
 * or activate the first entry of gameObjectToEnable.
 */
using UnityEngine;

public partial class ParticlesAnimationTrigger : MonoBehaviour 
{
    public GameObject[] particles = new GameObject[0];
    public System.Collections.Generic.List<GameObject> gameObjectToEnable = new System.Collections.Generic.List<GameObject>();
    public void PlayParticles(int index)
    {
        // An index outside the array, or an empty slot, is ignored without error.
        if (particles == null || index < 0 || index >= particles.Length || particles[index] == null)
        {
            return;
        }

        ParticleSystem particlstemp = particles[index].GetComponent<ParticleSystem>();
        if (particlstemp)
        {
            particlstemp.Play();
        }
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }

    void EnableNewGameObject()
    {
		if (gameObjectToEnable == null)
			return;

		// Only the first entry of the list is ever activated.
		if (gameObjectToEnable.Count>0 && gameObjectToEnable[0] != null) 
		{
			gameObjectToEnable[0].SetActive (true);
		}
    }
}
