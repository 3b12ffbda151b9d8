/*
 * Plays the attached particle system, waits attractionDelay seconds, then pulls its particles
 * toward the top menu over many frames before hiding that menu and destroying this object.
 * OnEnable caches the system and the target and then starts Implode, so the coroutine depends on
 * both being set first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CompanyModule.Particle
{

    public class ParticleAttractor : MonoBehaviour
    {
        public Transform target;
        ParticleSystem PS;
        public int multiply = 1;
        int currentCount;

        public float attractionDelay = 0.1f;
        public float attractionPower = 0.02f;


        public void OnStartAttractorInTime()
        {
            gameObject.SetActive(true);
        }

        private void OnEnable()
        {
            PS = GetComponent<ParticleSystem>();
            target = GUIManager.instance.topMenu.transform;
            StartCoroutine(Implode());
        }

        IEnumerator Implode()
        {
            if (!PS.isPlaying)
                PS.Play();

            yield return new WaitForSeconds(attractionDelay);


            PS.emissionRate = 0;
            // The buffer is sized from the particle count at this moment, and emission has just
            // been stopped, so it covers the particles that remain.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[PS.particleCount];
            int count;
            float i = 0;
            while (i < 1)
            {
                count = PS.GetParticles(particles);
                // currentCount grows by multiply each frame while it is below the live count, so
                // particles are released in order: with multiply 1, the first frame moves one
                // particle and the second moves two.
                if (currentCount < count)
                    currentCount += multiply;
                for (int a = 0; a < currentCount && a < count; a++)
                    particles[a].position = Vector3.Lerp(particles[a].position, target.position, i);

                PS.SetParticles(particles, count);
                yield return null;

                // i is both the loop counter and the lerp fraction. With attractionPower 0.02 the
                // loop runs about 50 frames, and each frame moves every released particle a
                // fraction i of its remaining distance.
                i += attractionPower;
            }

            GUIManager.instance.ShowTopMenu(false);
            Destroy(gameObject);
        }



    }
}
