/*
 * Holds a spline control point's position, its sub-knot buffer and a cached distance from the
 * start, where -1 marks the distance as not yet computed.
 */
using System;
using UnityEngine;

[Serializable]
public partial class Knot
{
    public float distanceFromStart;
    public CatmullRomSpline.SubKnot[] subKnots;
    public Vector3 position;

    public Knot(Vector3 position)
    {
        distanceFromStart = -1f;

        subKnots = new CatmullRomSpline.SubKnot[CatmullRomSpline.SubKnotCount];

        this.position = position;
    }

    public void Invalidate()
    {
        distanceFromStart = -1f;
    }
}
