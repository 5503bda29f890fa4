/*
 * A scene component that samples a quadratic Bézier curve. Reset fills points with three positions
 * on the x axis, while GetPoint evaluates the curve from the world positions of the first three
 * handles.
 */
using System.Collections.Generic;
using EvvoNex.Game;
using UnityEngine;

public class BezierCurve : MonoBehaviour {
    public Vector3[] points;
    public List<GameObject> handles;

    public void Reset() {
        this.points = new Vector3[] {
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f),
        };
    }

    /// <summary>
    /// Needs at least three entries in handles, or the indexing throws.
    /// </summary>
    public Vector3 GetPoint(float t) {
        return Bezier.GetPoint(handles[0].transform.position, handles[1].transform.position, handles[2].transform.position, t);
    }
}
