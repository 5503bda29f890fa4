/*
 * Collects a run as timed position and animation events and packs them into a FlatBuffers ghost
 * byte array that GhostPlayer loads. RecordPosition and RecordAnimation append in call order, and
 * SerializeGhost writes both lists unsorted. Playback reads entries in sequence against rising
 * time, so events must be recorded in time order. Reset empties both lists for a new run.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using GhostSchema;

public class GhostEvent
{
    public float time;

    public GhostEvent(float time) {
        this.time = time;
    }
}

public class PositionEvent: GhostEvent
{
    public float x;
    public float y;

    public PositionEvent(float time, float x, float y) : base(time) {
        this.x = x;
        this.y = y;
    }
}

public class AnimationEvent: GhostEvent
{
    public int anim;

    public AnimationEvent(float time, int a) : base(time) {
        this.anim = a;
    }
}

public class GhostRecorder
{
    protected List<PositionEvent> _positions;
    protected List<AnimationEvent> _animations;
    /// <summary>
    /// Static slot for a shared recorder; nothing here assigns it.
    /// </summary>
    public static GhostRecorder instance = null;

    public GhostRecorder()
    {
        this._positions = new List<PositionEvent>();
        this._animations = new List<AnimationEvent>();
    }

    public void Reset()
    {
        this._positions.Clear();
        this._animations.Clear();
    }

    float Round(float f) {
        return f;
    }

    public void RecordPosition(float time, float x, float y)
    {
        this._positions.Add(new PositionEvent(Round(time), Round(x), Round(y)));
    }

    public void RecordAnimation(float time, int a)
    {
        this._animations.Add(new AnimationEvent(Round(time), a));
    }

    public byte[] SerializeGhost()
    {
        var builder = new global::Google.FlatBuffers.FlatBufferBuilder(1);
        Ghost.StartPositionsVector(builder, this._positions.Count);
        // FlatBufferBuilder writes back to front, so looping from last to first leaves the vector
        // in recording order.
        for (int i = this._positions.Count - 1; i >= 0; i--)
        {
            GhostSchema.Position.CreatePosition(builder, this._positions[i].time, this._positions[i].x, this._positions[i].y);
        }

        var positions = builder.EndVector();

        Ghost.StartAnimationsVector(builder, this._animations.Count);
        for (int i = this._animations.Count - 1; i >= 0; i--)
        {
            GhostSchema.Animation.CreateAnimation(builder, this._animations[i].time, this._animations[i].anim);
        }

        var animations = builder.EndVector();

        // Both vectors are finished before StartGhost because FlatBuffers cannot build a nested
        // vector while a table is open.
        Ghost.StartGhost(builder);
        Ghost.AddPositions(builder, positions);
        Ghost.AddAnimations(builder, animations);
        var ghost = Ghost.EndGhost(builder);

        builder.Finish(ghost.Value);
        Debug.Log(string.Empty + this._positions.Count + " positions");
        Debug.Log(string.Empty + this._animations.Count + " animations");
        var bytes = builder.DataBuffer.ToFullArray();

        byte[] binToWrite;
        // The finished data sits at the end of the full buffer, starting at DataBuffer.Position
        // and builder.Offset bytes long; ToArray copies just that slice.
        using (MemoryStream ms = new MemoryStream( bytes, builder.DataBuffer.Position, builder.Offset) )
        {
            binToWrite = ms.ToArray();

            return binToWrite;
        }
    }
};
