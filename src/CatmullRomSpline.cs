/*
 * Stand-in for the spline-trail asset's Catmull-Rom spline (Knot.cs is that asset's knot): the knots are
 * joined by Catmull-Rom segments from the second to the next-to-last knot (the end knots only shape the
 * curve). Parametrize samples each segment into sub-knots with their distance along the curve, which the
 * distance lookups interpolate.
 */
using System.Collections.Generic;
using UnityEngine;

public class CatmullRomSpline
{
    public const int SubKnotCount = 20;

    public struct SubKnot
    {
        public float distanceFromStart;
        public Vector3 position;
        public Vector3 tangent;
    }

    public List<Knot> knots = new List<Knot>();

    public void Parametrize()
    {
        if (knots.Count < 4) return;
        float distance = 0f;
        knots[1].distanceFromStart = 0f;
        for (int i = 1; i < knots.Count - 2; i++)
        {
            Vector3 previous = knots[i].position;
            for (int s = 0; s < SubKnotCount; s++)
            {
                float t = s / (float)(SubKnotCount - 1);
                Vector3 p = Point(i, t);
                distance += (p - previous).magnitude;
                previous = p;
                knots[i].subKnots[s] = new SubKnot { distanceFromStart = distance, position = p, tangent = Tangent(i, t) };
            }
            knots[i + 1].distanceFromStart = distance;
        }
    }

    public float Length()
    {
        return knots.Count < 4 ? 0f : Mathf.Max(0f, knots[knots.Count - 2].distanceFromStart);
    }

    public Vector3 FindPositionFromDistance(float distance)
    {
        SubKnot a, b;
        float t;
        if (!Find(distance, out a, out b, out t)) return knots.Count > 0 ? knots[0].position : Vector3.zero;
        return Vector3.Lerp(a.position, b.position, t);
    }

    public Vector3 FindTangentFromDistance(float distance)
    {
        SubKnot a, b;
        float t;
        if (!Find(distance, out a, out b, out t)) return Vector3.zero;
        return Vector3.Lerp(a.tangent, b.tangent, t).normalized;
    }

    // The two sub-knots around a distance along the curve, and the fraction of the way between them.
    bool Find(float distance, out SubKnot a, out SubKnot b, out float t)
    {
        a = b = default(SubKnot);
        t = 0f;
        if (knots.Count < 4 || knots[1].distanceFromStart < 0f) return false;
        distance = Mathf.Clamp(distance, 0f, Length());
        for (int i = 1; i < knots.Count - 2; i++)
        {
            SubKnot[] sub = knots[i].subKnots;
            for (int s = 1; s < SubKnotCount; s++)
            {
                if (sub[s].distanceFromStart < distance && !(i == knots.Count - 3 && s == SubKnotCount - 1)) continue;
                a = sub[s - 1];
                b = sub[s];
                float span = b.distanceFromStart - a.distanceFromStart;
                t = span > 0f ? Mathf.Clamp01((distance - a.distanceFromStart) / span) : 0f;
                return true;
            }
        }
        return false;
    }

    Vector3 Point(int i, float t)
    {
        Vector3 p0 = knots[i - 1].position, p1 = knots[i].position, p2 = knots[i + 1].position, p3 = knots[i + 2].position;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t) + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
    }

    Vector3 Tangent(int i, float t)
    {
        Vector3 p0 = knots[i - 1].position, p1 = knots[i].position, p2 = knots[i + 1].position, p3 = knots[i + 2].position;
        return 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * t) + (3f * p1 - p0 - 3f * p2 + p3) * (3f * t * t));
    }
}
