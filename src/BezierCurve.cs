/*
 * Fills the given list, cleared first, with points on the cubic Bézier curve from A to D shaped by
 * B and C. It steps t by 0.1 and computes each point by repeated linear interpolation.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BezierCurve
{
    public static void GetBezierCurve(Vector3 A, Vector3 B, Vector3 C, Vector3 D, List<Vector3> allRopeSections)
    {
        float stepSize = 0.1f; 

        allRopeSections.Clear();

        for (float t = 0f; t <= 1f; t += stepSize)
        {
            Vector3 point = DeCasteljausAlgorithm(A, B, C, D, t);
            allRopeSections.Add(point);
        }

        // D is added explicitly so the list always ends exactly on the end point.
        allRopeSections.Add(D);
    }

    private static Vector3 DeCasteljausAlgorithm(Vector3 A, Vector3 B, Vector3 C, Vector3 D, float t)
    {
        float invT = 1f - t;

        Vector3 AB = invT * A + t * B;
        Vector3 BC = invT * B + t * C;
        Vector3 CD = invT * C + t * D;

        Vector3 ABBC = invT * AB + t * BC;
        Vector3 BCCD = invT * BC + t * CD;

        return invT * ABBC + t * BCCD;
    }

}
