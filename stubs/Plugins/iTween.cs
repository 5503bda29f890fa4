// Stand-in for the iTween asset: MoveTo/ValueTo tweens run over the engine's frames (linear easing) and call their callbacks by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>One running tween, a component on the tweened GameObject that removes itself when done.</summary>
public class iTween : MonoBehaviour {
    Hashtable args;
    string tweenName;
    float time, delay, elapsed, from, to;
    bool intValue, done;
    Vector3[] targets, points;

    public static void MoveTo(GameObject target, Vector3 position, float time) =>
        MoveTo(target, new Hashtable { { "position", position }, { "time", time } });

    /// <summary>Moves to "position", or along the points of "path" in order, starting where the object is.</summary>
    public static void MoveTo(GameObject target, Hashtable args) {
        iTween tween = Launch(target, args);
        if (args["path"] is Transform[] transforms) tween.targets = transforms.Select(t => t.position).ToArray();
        else if (args["path"] is Vector3[] path) tween.targets = path;
        else tween.targets = new[] { (Vector3)args["position"] };
    }

    /// <summary>Sends onupdate the value going from "from" to "to" each frame (an int when "from" is an int).</summary>
    public static void ValueTo(GameObject target, Hashtable args) {
        iTween tween = Launch(target, args);
        tween.from = Convert.ToSingle(args["from"]);
        tween.to = Convert.ToSingle(args["to"]);
        tween.intValue = args["from"] is int;
    }

    public static void StopByName(string name) {
        foreach (iTween tween in FindObjectsOfType<iTween>()) {
            if (tween.tweenName != name) continue;
            tween.done = true;
            Destroy(tween);
        }
    }

    // Editor gizmos: nothing is drawn here.
    public static void DrawPathGizmos(Transform[] path, Color color) { }

    static iTween Launch(GameObject target, Hashtable args) {
        iTween tween = target.AddComponent<iTween>();
        tween.args = args;
        tween.tweenName = args["name"] as string;
        tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        return tween;
    }

    void Update() {
        if (done) return;
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        float t = time <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / time);
        if (targets != null) {
            points ??= targets.Prepend(transform.position).ToArray();
            transform.position = PointAt(t);
            Send("onupdate", args["onupdateparams"]);
        } else {
            float value = from + (to - from) * t;
            Send("onupdate", intValue ? (object)Mathf.RoundToInt(value) : value);
        }
        if (t < 1f) return;
        done = true;
        Send("oncomplete", args["oncompleteparams"]);
        Destroy(this);
    }

    // The point at fraction t of the path's length.
    Vector3 PointAt(float t) {
        var lengths = new List<float>();
        for (int i = 1; i < points.Length; i++) lengths.Add(Vector3.Distance(points[i - 1], points[i]));
        float distance = t * lengths.Sum();
        for (int i = 0; i < lengths.Count; i++) {
            if (distance <= lengths[i] && lengths[i] > 0f) return points[i] + (points[i + 1] - points[i]) * (distance / lengths[i]);
            distance -= lengths[i];
        }
        return points[points.Length - 1];
    }

    void Send(string callback, object value) {
        if (!(args[callback] is string method)) return;
        GameObject target = args[callback + "target"] as GameObject ?? gameObject;
        target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }
}
