/*
 * Advances the object along the trail's spline at a steady speed. Each frame it shortens the trail
 * to the part still ahead, turns the object to face along the tangent, and plays Idle or Walk
 * depending on whether the position changed.
 */
using UnityEngine;


public partial class Player : MonoBehaviour
{
    public float speed;
    public SplineTrailRenderer trailReference;
    public Animation anim;
    float distance;
    private Vector3 lastPosition;

    void Start()
    {
        lastPosition = transform.position;
    }

    void Update()
    {
        var len = trailReference.spline.Length();

        distance += speed * Time.deltaTime;
        // Stops 0.1 short of the end; for example, a length of 10 caps the distance at 9.9.
        distance = Mathf.Clamp(distance, 0, len - 0.1f);

        // This is the spline length still ahead of the walker; for example, 10 - 4 = 6.
        trailReference.maxLength = Mathf.Max(len - distance, 0f);

        var tgt = trailReference.spline.FindTangentFromDistance(distance);
        var v = trailReference.spline.FindPositionFromDistance(distance);

        // With a zero tangent the whole update is skipped, and the object keeps its last pose.
        if (tgt != Vector3.zero)
        {
            if (anim != null)
            {
                if (lastPosition == v)
                {
                    anim.CrossFade("Idle");
                }
                else
                {
                    anim.CrossFade("Walk");
                }
            }


            transform.forward = tgt;
            transform.position = lastPosition = v;

        }


    }
}
