/*
 * Replays a recorded run stored as a FlatBuffers ghost, loaded from bytes or from "<uuid>.ghost"
 * in the persistent data path. Once setGhostObject supplies the scene object, the caller passes
 * the replay time to Update each frame. Update moves the object by interpolating between two
 * position keyframes, and it plays each recorded animation once that animation's time has passed.
 * Reset rewinds both cursors and primes the first animation. IsReplayOver reports when the
 * position list is used up, and the other properties carry display data for other screens.
 */
using System.IO;
using UnityEngine;

public class GhostPlayer
{
    private GhostSchema.Ghost ghost;

    private GameObject _ghostObject = null;
    private int _positionIndex = 0;
    private int _animationIndex = 0;
    private int _rank;

    private float _previous_t = 0f;
    private float _previous_x = 0f;
    private float _previous_y = 0f;

    private float _next_t = 0f;
    private float _next_x = 0f;
    private float _next_y = 0f;
    private float _next_anim_t = 0f;
    private int _next_anim = 0;

    private bool _replayOver = false;
    private bool _isRanked = false;
    private CharacterType _character = CharacterType.CHARACTER_DUNDY;
    private Sprite _characterHead = null;

    private SpriteRenderer _ghostSpriteRenderer = null;

    private Animator _animator;

    public GhostPlayer(byte[] ghost)
    {
        var bb = new global::Google.FlatBuffers.ByteBuffer(ghost);
        this.LoadGhost(bb);
    }

    public GhostPlayer(string uuid)
    {
        // File.ReadAllBytes throws if no ghost file exists for this uuid.
        string inputFile = Application.persistentDataPath + "/" + uuid + ".ghost";
        var data = File.ReadAllBytes(inputFile);
        var bb = new global::Google.FlatBuffers.ByteBuffer(data);
        this.LoadGhost(bb);
    }

    public bool IsReplayOver()
    {
        return this._replayOver;
    }

    public bool IsRanked {
        get { return this._isRanked; }
        set { this._isRanked = value; }
    }

    public CharacterType Character {
        get { return this._character; }
        set { this._character = value; }
    }

    public Sprite CharacterHead {
        get { return this._characterHead; }
        set { this._characterHead = value; }
    }

    public int Rank {
        get { return this._rank; }
        set { this._rank = value; }
    }

    public SpriteRenderer GhostSpriteRenderer {
        get { return this._ghostSpriteRenderer; }
        set { this._ghostSpriteRenderer = value; }
    }

    public void LoadGhost(global::Google.FlatBuffers.ByteBuffer bb)
    {
        this.ghost = GhostSchema.Ghost.GetRootAsGhost(bb);
        Debug.Log("Animations count:" + ghost.AnimationsLength);
        Debug.Log("Positions count:" + ghost.PositionsLength);
        this.Reset();

    }

    /// <summary>
    /// Needs a sprite renderer, set through setGhostObject or GhostSpriteRenderer.
    /// </summary>
    public void ChangeAlpha(float alpha)
    {
        var color = this.GhostSpriteRenderer.color;
        color.a = alpha;
        this.GhostSpriteRenderer.color = color;
    }

    public void setGhostObject(GameObject ghostObject)
    {
        this._ghostObject = ghostObject;
        this.GhostSpriteRenderer = ghostObject.GetComponent<SpriteRenderer>();
        this._animator = ghostObject.GetComponent<Animator>();
    }

    public GameObject GetGhostObject()
    {
        return this._ghostObject;
    }

    public int GetNextAnim()
    {
        return _next_anim;
    }

    public void Reset()
    {
        // Ranked status is cleared along with the playback state.
        IsRanked = false;
        this._replayOver = false;
        this._positionIndex = 0;
        this._animationIndex = 0;

        this._previous_t = 0f;
        this._previous_x = 0f;
        this._previous_y = 0f;
        this._next_t = 0f;
        this._next_x = 0f;
        this._next_y = 0f;
        this._next_anim_t = 0f;
        this._next_anim = 0;

        // The object and animator exist only after setGhostObject, so a Reset run from a
        // constructor skips this.
        if (this._ghostObject != null)
        {
            _animator.Play("stand");
        }
        if (this._ghostSpriteRenderer != null)
        {
            this._ghostSpriteRenderer.flipX = false;
        }

        // Primes the first pending animation so GetAnimation has a time to compare against.
        if (ghost.AnimationsLength >= 1)
        {
            var anim = ghost.Animations(0).Value;
            this._next_anim_t = anim.Time;
            this._next_anim = anim.Anim;
        }
    }

    public void Update(float time)
    {
        // Ends once the position cursor reaches the last index; the object stays where the
        // previous interpolation left it and switches to stand.
        if (_positionIndex == ghost.PositionsLength - 1)
        {
            this._animator.Play("stand");
            this._replayOver = true;
            return;
        }

        Vector2 pos = GetPosition(time);

        this._ghostObject.transform.position = new Vector3(pos.x, pos.y, this._ghostObject.transform.position.z);

        // Animator.Play(int) takes a state name hash, so recorded animation values are hashes of
        // state names.
        int? anim = GetAnimation(time);
        if (anim != null)
        {
            _animator.Play((int)anim);
        }
    }

    public int? GetAnimation(float time)
    {
        // After the last animation is returned, _animationIndex equals the count and _next_anim_t
        // keeps its time, so every later call goes through the else branch and returns null.
        if(time > this._next_anim_t) {
            int anim = this._next_anim;
            if (this._animationIndex < this.ghost.AnimationsLength)
            {
                this._animationIndex += 1;
                if (this._animationIndex == this.ghost.AnimationsLength) return anim;
                var nextAnimation = this.ghost.Animations(this._animationIndex).Value;
                this._next_anim_t = nextAnimation.Time;
                this._next_anim = nextAnimation.Anim;
            }
            else
            {
                return null;
            }
            return anim;
        }
        return null;
    }

    public Vector2 GetPosition(float time)
    {
        Vector2 result = new Vector2();
        // Advances at most one keyframe per call, so a time jump past several keyframes is caught
        // up one per call. The first advance pairs the zeroed origin at time 0 with keyframe 0.
        if (time > this._next_t)
        {
            this._previous_t = this._next_t;
            this._previous_x = this._next_x;
            this._previous_y = this._next_y;
            var pos = this.ghost.Positions(this._positionIndex).Value;
            this._next_t = pos.Time;
            this._next_x = pos.X;
            this._next_y = pos.Y;
            this._positionIndex += 1;
        }

        // Example: previous_t 1.0, next_t 1.5 and time 1.2 give fraction 0.4, so x lies 40% of the
        // way from previous_x to next_x. Mathf.Lerp clamps the fraction to 0..1, so a lagging
        // cursor holds at the next point.
        float fraction = (time - this._previous_t) / (this._next_t - this._previous_t);
        result.x = Mathf.Lerp(this._previous_x, this._next_x, fraction);
        result.y = Mathf.Lerp(this._previous_y, this._next_y, fraction);
        return result;
    }
}
