/*
 * Stand-in for the spline-trail asset's trail renderer: it holds the spline the trail follows and the
 * trail's maximum length; the trail mesh itself is not drawn.
 */
using UnityEngine;

public class SplineTrailRenderer : MonoBehaviour
{
    public CatmullRomSpline spline = new CatmullRomSpline();
    public float maxLength = 50f;
}
