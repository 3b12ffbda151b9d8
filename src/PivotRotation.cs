/*
 * Spins the object about rotationAxis at rotationSpeed degrees per second.
 */
using UnityEngine;

public partial class PivotRotation : MonoBehaviour
{

    public float rotationSpeed = 1f;
    public Vector3 rotationAxis;

    void Update()
    {
        transform.Rotate(rotationAxis * rotationSpeed * Time.deltaTime);
    }
}
