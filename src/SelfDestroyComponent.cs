/*
 * Destroys its object once m_maxTimeAlive seconds of real time have passed since Start. If the
 * object has a ParticleSystem, that system's duration replaces the configured lifetime, and one
 * particle is emitted at start.
 */
using UnityEngine;

public class SelfDestroyComponent : MonoBehaviour
{
    private float m_startTime;
    public float m_maxTimeAlive = 1.0f;

    private void Start()
    {
        if (GetComponent<ParticleSystem>()!=null)
        {
            var partclicElement = GetComponent<ParticleSystem>();
            m_maxTimeAlive = partclicElement.duration;
            partclicElement.Emit(1);
        }

        // realtimeSinceStartup ignores Time.timeScale, so the lifetime keeps running while the
        // game is paused.
        m_startTime = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        // A lifetime of zero keeps the object forever.
        if (m_maxTimeAlive == 0)
            return;


        if (Time.realtimeSinceStartup - m_startTime > m_maxTimeAlive)
            Destroy(gameObject);
    }
}
