/*
 * Moves the player runner. Update probes the ground, finishes stopping, flashes the sprite on a
 * hit or when a bonus is ending, expires bonuses, pulls fruit with the magnet and sets the hungry
 * state. FixedUpdate derives horizontal speed from energy, the bonus and pet boosts, applies
 * gravity or cape flight, drains energy by distance covered, and writes the velocity unless a
 * bumper impulse is active. Trigger callbacks feed fruit, bonuses, sand, bumpers and enemies into
 * the same energy and bonus fields. The state goes from READY to RUNNING via StartRunning, to
 * STOPPING via Stop, then to STOPPED, and Reset returns it to READY.
 */
using UnityEngine;

public class Runner : Singleton<Runner>
{
    // Private Instances

    public PowerBar powerBar;

    private Animator _animator;
    private Rigidbody2D _rigidbody2D;
    private SpriteRenderer _spriteRenderer;
    private Fx _fx;

    public ParticleSystem chiliSmokeEmitter;
    public ParticleSystem speedSmokeEmitter;
    public ParticleSystem sandSmokeEmitter;
    public ParticleSystem magnetEmitter;
    public GhostSprites ghostSprites;
    public Camera mainCamera;
    public Collider2D normalCollider;
    public Collider2D capeCollider;

    public GameObject arrow;

    /// <summary>
    /// Jump budget: 1 for a jump from the ground and 0.7 for one in the air, drained in FixedUpdate
    /// outside cape mode; any positive value keeps pushing the runner upward, and in cape mode it
    /// makes the runner climb instead.
    /// </summary>
    private float _jumping;
    /// <summary>
    /// Distance in world units that the active bonus lasts, measured from _bonusRunnerPosX; 0 means
    /// no distance limit is running.
    /// </summary>
    private float _bonusLength;
    /// <summary>
    /// Time cap on the active bonus, counted down only while a bonus is active; once it drops below
    /// 0, the bonus ends.
    /// </summary>
    private float _bonusTimer;
    private float _bonusRunnerPosX;
    /// <summary>
    /// The x position at the previous physics step, used to charge energy by the ground covered in
    /// each step.
    /// </summary>
    private float _lastFixedUpdateRunnerPosX;
    private RunnerState _state;
    private float _stoppedTime;
    /// <summary>
    /// Scales running speed between the minimum and the maximum; SetEnergy and IncrementEnergy
    /// clamp it to at most 1.
    /// </summary>
    private float _energy = 1;
    private bool _grounded = true;
    private float _touchPosition;
    private float _velY;
    private float _velX;
    private float _capeJoystickOrigin;
    private bool _isBumping;
    /// <summary>
    /// Time.time at bumper contact; while bumping, FixedUpdate leaves the velocity to the impulse
    /// until BUMPER_DURATION has passed since then.
    /// </summary>
    private float _bumpingTimer;
    private bool _hitState;
    private bool _invincible;
    private bool _chili;
    private bool _cape;
    private bool _magnet;
    private BonusType activeBonus = BonusType.BONUS_NONE;

    public float speed = Constants.RUNNER_MAX_SPEED;

    // Animation Animator states
    private AnimatorStateInfo _currentBaseState;
    
    // Sounds
    public AudioSource audioOneShot;
    public AudioSource audioBonuses;
    public AudioSource audioSand;
    public AudioSource audioHungry;

    private System.Collections.Generic.Dictionary<string, AudioClip> resourceAudioClips;

    /// <summary>
    /// Hash of the hit animation state, compared with the current base-layer state to drive the red
    /// flashing.
    /// </summary>
    private static int hitState = Animator.StringToHash("hit");
    private static Runner runner;

    public BonusType ActiveBonus
    {
        get { return activeBonus; }
        set { activeBonus = value; }
    }

    // Collision checkers
    public Transform rightGroundCheck;
    public Transform leftGroundCheck;

    void Start()
    {
        _energy = 1;
        _lastFixedUpdateRunnerPosX = transform.position.x;
    }

    /// <summary>
    /// Looks up a clip loaded in Awake by its asset name; a missing name logs a message and returns
    /// null, and every caller here checks for null before playing.
    /// </summary>
    AudioClip GetAudioClip(string clipName)
    {
        try
        {
            return resourceAudioClips[clipName];
        }
        catch (System.Collections.Generic.KeyNotFoundException)
        {
            Debug.Log("Audio clip [" + clipName + "] not found");
        }
        return null;
    }
    
    public void PlaySound(string clipName)
    {
        if (Globals.soundOn)
        {
            AudioClip clip = GetAudioClip(clipName);
            if (clip != null)
            {
                // The one-shot source is shared, so crunch gets a random pitch from 0.8 to 1.2 to
                // vary repeated fruit sounds, and every other clip resets the pitch to 1.
                audioOneShot.pitch = clipName == "crunch" ? UnityEngine.Random.Range(.8f, 1.2f) : 1;
                audioOneShot.clip = clip;
                audioOneShot.Play();
            }
         }
    }

    void StopSound()
    {
        audioOneShot.Stop();
    }

    public void SetRunnerAnimator()
    {
        CharacterType selectedCharacter = (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter);
        // The controller path uses the selected character's entry in Character.CharactersNames; if
        // no resource exists at that path, the as-cast yields null.
        _animator.runtimeAnimatorController = Resources.Load("AnimatorController/runner/"+ Character.CharactersNames[selectedCharacter] +"_runner") as RuntimeAnimatorController;
        
    }

    public void SetGhostAnimator()
    {
        CharacterType selectedCharacter = (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter);
        _animator.runtimeAnimatorController = Resources.Load("AnimatorController/ghost/" + Character.CharactersNames[selectedCharacter] + "_ghost") as RuntimeAnimatorController;
    }

    void Awake()
    {
        // Every clip under the sounds resource folder is keyed by its name, and a later clip with
        // the same name overwrites an earlier one.
        AudioClip[] clips = Resources.LoadAll<AudioClip>("sounds");
        resourceAudioClips = new System.Collections.Generic.Dictionary<string, AudioClip>();
        foreach (AudioClip clip in clips)
        {
            resourceAudioClips[clip.name] = clip;
        }

        // Get all private instances componenets
        _animator = GetComponent<Animator>();
        // Needs _animator assigned on the line above, so this order in Awake matters.
        SetRunnerAnimator();

        _rigidbody2D = GetComponent<Rigidbody2D>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _fx = GetComponentInChildren<Fx>();       
    }

    void Update()
    {
        // Grounded means the line between the two check points touches the Ground layer; the
        // ground and platform triggers set the animator's Grounded flag only while this is true.
        _grounded = Physics2D.Linecast(leftGroundCheck.position, rightGroundCheck.position, 1 << LayerMask.NameToLayer("Ground"));

        // Before StartRunning, only the ground check runs.
        if (_state == RunnerState.READY)
        {
            return;
        }

        if (_state == RunnerState.STOPPING)
        {
            // _stoppedTime is accumulated in FixedUpdate; once the state becomes STOPPED, this
            // branch no longer matches and the rest of Update runs again.
            if (_stoppedTime > Constants.RUNNER_SPOPPING_TIME)
            {
                _animator.SetBool("Running", false);
                _animator.SetBool("Hungry", false);
                _animator.SetBool("Grounded", true);
                _animator.speed = 1;
                _state = RunnerState.STOPPED;
            }
            return;
        }

        _currentBaseState = _animator.GetCurrentAnimatorStateInfo(0);

        // Hit state color
        if (_currentBaseState.shortNameHash == hitState)
        {
            // The whole part of Time.time times 10 changes parity every 0.1 s, so the red sprite
            // blinks five times a second while the hit state plays.
            _spriteRenderer.enabled = ((int)(Time.time * 10) % 2 == 0);
            _spriteRenderer.color = new Color(.98f, .38f, .38f, 1.0f);
        }
        else
        {
            _spriteRenderer.enabled = true;
            _spriteRenderer.color = Color.white;
        }

        if (activeBonus != BonusType.BONUS_NONE)
        {
            _bonusTimer -= Time.deltaTime;
        }
        // A bonus ends once the runner is farther than its length past the pickup x, or once the
        // timer goes below 0; with no bonus both fields are 0, so neither test fires.
        if ((_bonusLength > 0 && (transform.position.x - _bonusRunnerPosX) > _bonusLength) || _bonusTimer < 0)
            _resetBonuses();

        if (_bonusLength > 0)
        {
            // Warns during the last 30 percent of the distance; for example, with a length of 100,
            // the orange flash starts once the runner is 70 past the pickup x.
            if ((_bonusLength - (transform.position.x - _bonusRunnerPosX)) <= _bonusLength * 30 / 100)
            {
                if ((int)(Time.time * 10) % 2 != 0)
                {
                    _spriteRenderer.color = new Color(1.0f, 0.52f, 0.11f);
                }
                else
                    _spriteRenderer.color = Color.white;
            }
        }

        if (ActiveBonus == BonusType.BONUS_MAGNET)
        {
            // Every collider within radius 8 is checked; each fruit moves toward the runner by
            // MAGNET_FORCE times (MAGNET_DISTANCE minus its distance) per second, so closer fruit
            // moves faster.
            Collider2D[] results = Physics2D.OverlapCircleAll(transform.position, 8f);
            for (int i = 0; i < results.Length; ++i)
            {
                GameObject other = results[i].gameObject;
                if (other.CompareTag("Fruit"))
                {
                    float distance = Vector2.Distance(transform.position, other.transform.position);
                    float force = Constants.MAGNET_FORCE * (Constants.MAGNET_DISTANCE - distance);
                    other.transform.position = Vector2.MoveTowards(other.transform.position, transform.position, force * Time.deltaTime);
                }
            }
        }

        // While chili is active, the hungry animation and sound stay off even at low energy.
        if (_energy < Constants.LOW_ENERGY && ActiveBonus != BonusType.BONUS_CHILI)
        {
            _animator.SetBool("Hungry", true);
            if (!audioHungry.isPlaying && Globals.soundOn)
                audioHungry.Play();
        }
        else
        {
            _animator.SetBool("Hungry", false);
            if (audioHungry.isPlaying)
                audioHungry.Stop();
        }
    }

    void FixedUpdate()
    {
        if (_state != RunnerState.READY)
        {
            // Inside FixedUpdate, Time.deltaTime returns the fixed physics step.
            float dt = Time.deltaTime;
            _velX = _rigidbody2D.velocity.x;
            _velY = _rigidbody2D.velocity.y;
            // Energy costs below scale with this distance, so the drain follows ground covered,
            // not time spent.
            float runnerDeltaX = transform.position.x - _lastFixedUpdateRunnerPosX;
            _lastFixedUpdateRunnerPosX = transform.position.x;

            if (_state == RunnerState.RUNNING)
            {
                // Chili multiplies the current speed field. In the air with PetsOnGroundOnly, the
                // plain minimum-to-maximum range is scaled by energy; otherwise pet boosts raise
                // both ends. For example, with a minimum of 4, a maximum of 10, no boosts and
                // energy 0.5, the speed is 4 + 6 × 0.5 = 7.
                if (ActiveBonus == BonusType.BONUS_CHILI)
                    _velX = (speed * Constants.RUNNER_CHILI_SPEED_FACTOR);                
                else if(!_animator.GetBool("Grounded") && Globals.PetsOnGroundOnly)
                    _velX = Constants.RUNNER_MIN_SPEED + ((Constants.RUNNER_MAX_SPEED - Constants.RUNNER_MIN_SPEED) * _energy);
                else
                    _velX = Constants.RUNNER_MIN_SPEED + Globals.PetMinSpeedBoost + ((Constants.RUNNER_MAX_SPEED + Globals.PetMaxSpeedBoost - (Constants.RUNNER_MIN_SPEED + Globals.PetMinSpeedBoost)) * _energy);

                // SUPER TRUCHE
                if (_animator.GetBool("Grounded") && ActiveBonus == BonusType.BONUS_CHILI)
                {
                    speedSmokeEmitter.Play();
                } else
                {
                    speedSmokeEmitter.Stop();
                }
            }
            else  // STOPPING
            {
                _stoppedTime += Time.deltaTime;
                // Speed falls linearly from the maximum to 0 over the stopping time, and Lerp
                // holds it at 0 afterward; halfway through, both speed and animation rate are at
                // half.
                speed = Mathf.Lerp(Constants.RUNNER_MAX_SPEED, 0, _stoppedTime / Constants.RUNNER_SPOPPING_TIME);
                _velX = speed * _energy;
                _animator.speed = speed / Constants.RUNNER_MAX_SPEED;
            }


            // Bird cape movement !!
            if (ActiveBonus != BonusType.BONUS_CAPE)
            {
                // Outside cape mode, gravity scale 2 acts and 30 per second is also taken off the
                // vertical speed; cape mode turns gravity off and holds the cape's climb speed
                // while _jumping is positive, which isn't drained here, so it lasts until EndJump.
                _rigidbody2D.gravityScale = 2;
                _velY -= 30 * dt;
            }
            else
            {
                _rigidbody2D.gravityScale = 0;
                if (_jumping > 0)
                {
                    _velY = Constants.RUNNER_CAPE_VERTICAL_SPEED;
                }
                else
                {
                    _velY = 0;
                }
            }

            if (ActiveBonus != BonusType.BONUS_CAPE)
            {
                capeCollider.enabled = false;
                normalCollider.enabled = true;

                if (ActiveBonus == BonusType.BONUS_CHILI)
                {
                    // Adding 0 with LOW_ENERGY as the floor lifts energy to at least that level
                    // while chili is active.
                    IncrementEnergy(0, Constants.LOW_ENERGY);
                }

                if (_jumping > 0)
                {
                    float maxVelY = Constants.RUNNER_JUMP_VERTICAL_SPEED;
                    if (_energy < Constants.LOW_ENERGY)
                    {
                        // Low energy divides the jump's upward speed by 1.4.
                        maxVelY /= 1.4f;
                    }

                    // The budget drains at RUNNER_JUMPING_TIME_DELTA_FACTOR per second, so a jump
                    // from the ground lasts 1 divided by that factor in seconds, and an air jump
                    // lasts 0.7 of that; until it runs out, the vertical speed is raised to at
                    // least maxVelY.
                    _jumping -= Constants.RUNNER_JUMPING_TIME_DELTA_FACTOR * dt;
                    if (_jumping < 0)
                    {
                        EndJump();
                    }
                    else if (_velY < maxVelY)
                    {
                        _velY = maxVelY;
                    }
                    
                    // Jumping drains energy by distance at its own rate; without a jump, only the
                    // RUNNING state drains energy.
                    IncrementEnergy(-runnerDeltaX * Constants.RUNNER_JUMPING_ENERGY_LOSS_FACTOR);
                }
                else
                {
                    if (_state == RunnerState.RUNNING)
                    {
                        IncrementEnergy(-runnerDeltaX * Constants.RUNNER_RUNNING_ENERGY_LOSS_FACTOR);
                    }
                }
            } // End of not bird cape movement
            else
            {
                capeCollider.enabled = true;
                normalCollider.enabled = false;
            }

            // During a bump the impulse's velocity is kept; the bump ends BUMPER_DURATION seconds
            // after contact, or earlier through StartJump or an enemy hit.
            if (!_isBumping)
            {
                _rigidbody2D.velocity = new Vector2(_velX, _velY);
            }
            else
            {
                if (_bumpingTimer < Time.time - Constants.BUMPER_DURATION)
                {
                    _StopBumping();
                }
            }
        }
    }

    public RunnerState State()
    {
        return _state;
    }
    
    //----------------------- RUNNING/STOPPING/BUMPING/BONUS ACTION METHODS ---------------    

    public void StartRunning()
    {
        _animator.SetBool("Running", true);
        _state = RunnerState.RUNNING;
    }


    public void Stop()
    {
        EndJump();
        audioHungry.Stop();
        audioSand.Stop();
        StopSound();
        _resetBonuses();
        _state = RunnerState.STOPPING;
    }


    public void Reset()
    {
        transform.position = new Vector3(0, Constants.GROUND_POSITION, -3);
        // Reset restores every field a run changes and leaves the state READY.
        _spriteRenderer.flipX = false;
        _rigidbody2D.velocity = Vector2.zero;
        _rigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
        SetEnergy(1);
        speed = Constants.RUNNER_MAX_SPEED;
        _state = RunnerState.READY;
        _stoppedTime = 0;
        _jumping = 0;
        _animator.SetBool("Running", false);
        _animator.SetBool("Hungry", false);
        _animator.SetBool("Grounded", true);
        _animator.speed = 1;
        _resetBonuses();
        audioOneShot.Stop();
        audioBonuses.Stop();
        audioSand.Stop();
        audioHungry.Stop();
    }

    /// <summary>
    /// Clearing _jumping when a cape ends keeps the jump value left from flight from being spent as
    /// a normal jump once gravity returns.
    /// </summary>
    void _resetBonuses()
    {
        if (ActiveBonus == BonusType.BONUS_CAPE)
        {
            _jumping = 0;
        }

        _bonusLength = 0;
        _bonusTimer = 0;
        transform.localEulerAngles = new Vector3(0, 0, 0);
        _spriteRenderer.color = Color.white;
        ActiveBonus = BonusType.BONUS_NONE;
        _spriteRenderer.enabled = true;
        _animator.SetBool("Invincible", false);
        _animator.SetBool("Chili", false);
        _animator.SetBool("Cape", false);
        _fx.StopMagnetFx();
        magnetEmitter.Stop();
        audioBonuses.Stop();
    }

    ///The player select a new bonus
    ///<param name="other">target collider which is not mandatory</param>
    public void StartBonus(BonusType bonus, Collider2D other = null)
    {
        // A new bonus replaces the current one: clearing it first restarts the timers, colors,
        // animator flags and magnet effects.
        _resetBonuses();
        ActiveBonus = bonus;
        _animator.SetTrigger("Eat");

        if (Globals.soundOn)
        {
            AudioClip clip = GetAudioClip(Bonuses.BonusesNames[bonus].ToLower());

            if (clip != null)
            {
                audioBonuses.clip = clip;
                audioBonuses.Play();
            }
        }

        if (other != null)
        {
            other.GetComponent<Bonus>().EatMe();
        }

        // Magnet has no animator bool and shows its emitter and Fx instead; each other bonus sets
        // the animator bool that has the bonus's name.
        if (bonus != BonusType.BONUS_MAGNET)
        {
            _animator.SetBool(Bonuses.BonusesNames[bonus], true);
        }
        else
        {
            magnetEmitter.Play();
            _fx.StartMagnetFx();
        }

        // Both limits start here: the time cap, and a distance in game units converted to world
        // units and measured from the current x; whichever runs out first ends the bonus in
        // Update.
        _bonusTimer = Constants.MAX_BONUS_DURATION;
        _bonusLength = Bonuses.BonusesDurationLength[bonus] * Constants.GAME_UNIT_SIZE;
        _bonusRunnerPosX = transform.position.x;
    }

    public void StartJump()
    {
        PlaySound("fly");
        // The full budget of 1 applies only while the animator's Grounded flag is true; the flag
        // is then cleared until a ground or platform trigger sets it again.
        _jumping = _animator.GetBool("Grounded") ? 1 : 0.7f;
        _animator.SetBool("Grounded", false);
        _StopBumping();
    }

    public void EndJump()
    {
        StopSound();
        _jumping = 0;
    }


    public float GetEnergy()
    {
        return _energy;
    }

    public void SetEnergy(float amount)
    {
        // The gain animation plays only when the new value is higher and a power bar is assigned;
        // the value is clamped to 0..1 before the bar is updated.
        if (amount > _energy && powerBar)
        {
            powerBar.GetComponent<Animator>().Play("GainEnergy");
        }
        _energy = amount;
        _energy = Mathf.Clamp(_energy, 0f, 1f);
        if (powerBar)
        {
            powerBar.SetValue(_energy);
        }
    }

    /// <summary>
    /// The floor can be set by the caller; for example, energy 0.9 plus 0.3 gives 1.2, which is
    /// clamped to 1.
    /// </summary>
    public void IncrementEnergy(float amount, float minimum = 0)
    {
        if (amount > 0 && powerBar)
        {
            powerBar.GetComponent<Animator>().Play("GainEnergy");
        }
        _energy += amount;
        _energy = Mathf.Clamp(_energy, minimum, 1f);
        if (powerBar)
        {
            powerBar.SetValue(_energy);
        }
    }

    /// <summary>
    /// Plays the loss animation whenever a bar exists, whatever the divider.
    /// </summary>
    public void DivideEnergy(float divider)
    {
        _energy /= divider;
        if (powerBar)
        {
            powerBar.SetValue(_energy);
            powerBar.GetComponent<Animator>().Play("LoseEnergy");
        }
    }

    void _StopBumping()
    {
        _isBumping = false;
        _bumpingTimer = 0;
        // Plays HideTrail directly, undoing the ShowTrail that starts on bumper contact.
        _animator.Play("HideTrail");
    }

    public void DisableTrail()
    {
        ghostSprites.ClearTrail();
        ghostSprites.enabled = false;
    }

    //----------------------- TRIGGER ON COLLISION EVENTS ---------------
    void OnTriggerEnter2D(Collider2D other)
    {
        // Triggers count only while RUNNING and outside the shared hit state; this class sets
        // Globals.runnerHitState on an enemy hit and never clears it.
        if (_state != RunnerState.RUNNING)
            return;

        if (Globals.runnerHitState)
            return;

        switch (other.tag)
        {
            case "Ground":
            case "Platform":
                if (_grounded)
                {
                    _animator.SetBool("Grounded", true);
                }
                break;

            case "Fruit":
                // Refills a share of the missing energy plus a flat amount, both raised by pet
                // values; for example, with energy 0.4, a factor of 0.5 and an increment of 0.1,
                // the gain is 0.6 × 0.5 + 0.1 = 0.4, ending at 0.8.
                IncrementEnergy((1f - _energy) * (Constants.FRUIT_FACTOR + Globals.PetFruitFactor) + (Constants.FRUIT_INCREMENT + Globals.PetFruitIncrement));
                _animator.SetTrigger("Eat");
                PlaySound("crunch");
                other.GetComponent<Fruit>().EatMe();
                break;

            case "Sand":
                if (Globals.soundOn)
                    audioSand.Play();
                break;

            case "Bumper":
                _bumpingTimer = Time.time;
                _isBumping = true;
                // Snaps the runner onto the bumper, zeroes its velocity and pushes it along the
                // bumper's up direction; the bumper's own collider is then disabled.
                transform.position = other.transform.position;
                _rigidbody2D.velocity = Vector2.zero;
                _rigidbody2D.AddForce(other.transform.up * Constants.BUMPER_FORCE, ForceMode2D.Impulse);
                PlaySound("bumper");
                other.GetComponent<Bumper>().Bump();
                other.GetComponent<Bumper>().normalCollider.enabled = false;
                _animator.Play("ShowTrail");
                ghostSprites.enabled = true;
                break;

            case "Invincible":
                StartBonus(BonusType.BONUS_INVINCIBLE, other);
                break;

            case "Chili":
                StartBonus(BonusType.BONUS_CHILI, other);
                break;

            case "Cape":
                StartBonus(BonusType.BONUS_CAPE, other);
                break;

            case "Magnet":
                StartBonus(BonusType.BONUS_MAGNET, other);
                break;

            case "Cactus":
            case "Bird":
            case "Stego":
                // Invincibility kills the enemy. Any other state, including chili, cape or magnet,
                // ends the bonus, divides energy, and knocks the runner upward with reduced
                // horizontal speed.
                if (ActiveBonus == BonusType.BONUS_INVINCIBLE)
                {
                    other.GetComponent<EnemyDeath>().KillMe();
                    PlaySound("destroy");
                }
                else
                {
                    _StopBumping();
                    Globals.runnerHitState = true;
                    _resetBonuses();
                    PlaySound("hit");
                    DivideEnergy(Constants.RUNNER_ENEMY_HIT_ENERGY_DIVIDER);
                    _animator.SetTrigger("Hit");
                    _rigidbody2D.velocity = new Vector2(_rigidbody2D.velocity.x / Constants.RUNNER_ENEMY_HIT_X_VEL_DIVIDER, Constants.RUNNER_ENEMY_HIT_FORCE);
                }
                break;
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (_state != RunnerState.RUNNING)
            return;

        switch (other.tag)
        {
            case "Sand":
                // Standing in sand drains 1 divided by RUNNER_SAND_ENERGY_DIVIDER of energy per
                // second.
                IncrementEnergy(-Time.deltaTime / Constants.RUNNER_SAND_ENERGY_DIVIDER);
                sandSmokeEmitter.Play();
                break;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        switch (other.tag)
        {
            case "Sand":
                audioSand.Stop();
                sandSmokeEmitter.Stop();
                sandSmokeEmitter.gameObject.SetActive(false);
                sandSmokeEmitter.gameObject.SetActive(true);
                break;
        }
    }
}
