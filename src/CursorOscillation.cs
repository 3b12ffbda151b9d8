/*
 * Moves the object back and forth along axis around its starting local position, following a sine
 * of time.
 */
using UnityEngine;

public partial class CursorOscillation : MonoBehaviour
{
    public float speed = 1f;
    public float amplitude = 1f;
    public float offset = 1f;
    private Vector3 initialLocalPos;
    public Vector3 axis;

    void Awake()
    {
        initialLocalPos = transform.localPosition;
        Oscillate();
    }

    void Start()
    {
        Oscillate();
    }

    void Update()
    {
        Oscillate();
    }

    void Oscillate()
    {
        // For example, with offset 1 and amplitude 1 the object swings between 0 and 2 axis
        // lengths from its start.
        transform.localPosition = initialLocalPos + axis * offset + axis * Mathf.Sin(Time.time * speed) * amplitude;
    }
}
