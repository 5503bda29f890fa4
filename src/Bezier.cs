/*
 * Evaluates a quadratic Bézier curve as (1−t)²·p0 + 2(1−t)t·p1 + t²·p2, with t clamped to [0, 1]
 * so it never extrapolates past p0 or p2.
 */
using UnityEngine;

public static class Bezier {
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t) {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return oneMinusT * oneMinusT * p0 +
        2f * oneMinusT * t * p1 +
        t * t * p2;
    }
}
