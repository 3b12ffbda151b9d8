/*
 * While A is held, appends a knot at each listed transform's position to the SplineTrailRenderer's
 * spline and then re-parametrizes it.
 */
using UnityEngine;
using System.Collections.Generic;


public class GeneratePath : MonoBehaviour
{

    public List<Transform> pointList;

    void Update()
    {
        // GetKey is true on every frame the key is down, so the knots are appended again on each
        // of those frames.
        if (Input.GetKey(KeyCode.A))
        {
            PathPoints();
        }

    }

    void PathPoints()
    {
        var trail = GetComponent<SplineTrailRenderer>();

        if (pointList.Count > 0)
        {
            foreach (var point in pointList)
            {
                trail.spline.knots.Add(new Knot(point.position));
            }
        }

        trail.spline.Parametrize();
    }
}
