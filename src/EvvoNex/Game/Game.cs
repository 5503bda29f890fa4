/*
 * Runs one race in the game scene. Start loads the level named in Globals and sets up the UI for
 * the current game state. It then fetches opponent ghosts, loads the player's own best ghost, or
 * sets up a replay. Update starts the clock on a tap outside the UI, plays the ghosts, recounts
 * the live rank, handles jumps and calls _gameOver once the runner passes the end flag.
 * FixedUpdate samples the runner into ghostRecorder; after runner.Stop it calls _runnerStoppped,
 * which posts the score and ghost and shows the result. _resetLevel restores the shared
 * per-attempt state so the same scene can be raced again without reloading.
 */
using GameAnalyticsSDK;
using EvvoNex.Api;
using EvvoNex.Utils;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Google.FlatBuffers;
using TMPro;
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Character;
using Random = UnityEngine.Random;

namespace EvvoNex.Game
{
    /// <summary>
    /// Holds the per-attempt race state. _resetLevel clears most private fields, but _campaignTime,
    /// _attemptNb and gameOpponents carry over across retries in the same scene.
    /// </summary>
    public class Game : Singleton<Game>
    {
        private bool _started;
        /// <summary>
        /// Set by _gameOver right after runner.Stop(). While it is true, FixedUpdate waits for the
        /// runner to report STOPPED and then calls _runnerStoppped, which clears it so the result
        /// is handled once.
        /// </summary>
        private bool _runnerStopping;
        /// <summary>
        /// True when a campaign level is raced against fetched opponents for stars. False for
        /// best-time runs, where the only ghost is the player's own best. It picks the reward path
        /// in _setRewards, the reference time in _gameOver and the modal in _gameOverCampaign.
        /// </summary>
        private bool _runWithOpponent;
        int _attemptNb;
        int _coinsEarned;
        int _xpEarned;
        /// <summary>
        /// Makes FixedUpdate record a ghost sample on the next physics step, even if 0.1 s have not
        /// passed. It is set when the runner crosses the end flag, so the finishing position is
        /// captured.
        /// </summary>
        private bool _forceRecord;
        /// <summary>
        /// Zero-based index of the next ranking panel to fill. DisplayRank increments it as each
        /// racer finishes, so in _gameOver it equals the number of opponents that already finished.
        /// </summary>
        private int _nextRank;
        /// <summary>
        /// Seconds by which the last run beat the stored best (_best - _score). It is positive only
        /// when a nonzero best was improved, and it drives the record coins and the "Record beaten"
        /// message.
        /// </summary>
        private float _newRecord;
        private float _time;
        private float _score;
        /// <summary>
        /// Physics time gathered since the last ghost sample. FixedUpdate resets it to 0 after each
        /// recorded position.
        /// </summary>
        private float _recordTime;
        /// <summary>
        /// One-based live rank of the player. Update recounts it every frame while the runner is
        /// before the end flag, and _gameOver fixes it from _nextRank.
        /// </summary>
        private int _playerRank = 1;
        private float _best;
        /// <summary>
        /// Finish time in seconds of the ghost to beat in contest mode; 0 means none is known yet.
        /// </summary>
        private float _toBeat;
        /// <summary>
        /// Finish time of the first entry posted by DisplayRank. Later entries show their gap to
        /// it, and 0 means no entry yet.
        /// </summary>
        private float _firstTime;
        /// <summary>
        /// Slowest opponent finish time in seconds, kept by GenerateGhosts. A campaign race against
        /// opponents counts as won only when _score is below it.
        /// </summary>
        private float _campaignTime;
        [HideInInspector]
        public bool areOpponentsSetup;
        /// <summary>
        /// Cleared after the first DisplayOpponents callback. The Cancel button sends the player
        /// home only while this is still true.
        /// </summary>
        private bool _isFirstOpponentRequest = true;
        /// <summary>
        /// Loading modal shown while opponents are fetched. When it is non-null, Home stops every
        /// ApiCaller coroutine so a pending fetch cannot call back after leaving.
        /// </summary>
        private ModalWindow _gettingOpponentsModal;
        private ModalButton _firstModalButton;
        private Level _level;
        private AudioSource _music;
        private float _musicVolume;
        /// <summary>
        /// Handle of the running fade-out. Starting a run stops it and restores the volume cached
        /// in Awake.
        /// </summary>
        private Coroutine _musicFading;
        private Opponent _selfGhost;
        CharacterType _selectedCharacter;
        public GameObject radar;
        public GameObject homeButton;
        public GameObject editButton;
        public GameObject retryButton;
        public GameObject buttonMenu;
        public GameObject bonusSelector;
        public GameObject ghost;
        public GameObject endFlag;
        public GameObject tutorialPanel;
        public GameObject bestPanel;
        public GameObject toBeatPanel;
        public GameObject versusDisplay;
        public GameObject rankingPodium;
        public GameObject powerBar;
        public GameObject likePanel;
        public GameObject outOfStaminaPanel;
        public TextMeshProUGUI PlayerRankText;
        public TextMeshProUGUI staminaDecrementationText;
        public Animator staminaDecrementation;
        public GameObject playerRankPanel;
        /// <summary>
        /// DisplayRank indexes this list by _nextRank, so it needs one entry per opponent plus one
        /// for the player.
        /// </summary>
        public List<RankController> rankingPanels;

        public List<GameObject> menuButtons = new List<GameObject>();
        /// <summary>
        /// Stays null until opponents or a self ghost are loaded. Update, _gameOver and _resetLevel
        /// treat null as racing alone.
        /// </summary>
        public List<Opponent> gameOpponents;
        public AudioClip loseSound;
        public AudioClip winSound;
        public Runner runner;
        public InGameBonusButton inGameBonusButton;
        public LevelLoader levelLoader;
        public GhostRecorder ghostRecorder;
        public GhostPlayer ghostPlayer;
        public Text timerText;
        public TextMeshProUGUI bestText;
        public TextMeshProUGUI toBeatText;
        public TextMeshProUGUI retryCount;
        public Sprite chili;
        public Sprite magnet;
        public Sprite cape;
        public Sprite invincible;
        public Sprite justinHead;
        public Sprite marvinHead;
        public Sprite dodoHead;
        public Sprite dundyHead;
        /// <summary>
        /// Time limit in seconds for a tutorial run. _gameOver uses it to pick the win or lose
        /// sound, and _gameOverTutorial uses it as the pass threshold.
        /// </summary>
        private static float _tutorialTime = 15f;
        /// <summary>
        /// Ordinal suffixes looked up by _playerRank - 1: rank 1 gives "st", rank 4 gives "th".
        /// </summary>
        private readonly string[] rankSuffixes = {"st", "nd", "rd", "th"};
        public BonusType bonusUsed;
        private static Game _game;
        public GameObject outOfStaminaPrefab;
        /// <summary>
        /// Elapsed seconds of the current attempt, counted by Update from the first tap.
        /// </summary>
        public float GetTime() {
            return _time;
        }

        /// <summary>
        /// Caches the scene's AudioSource and its starting volume so a faded-out track can be
        /// brought back to full volume when the next run starts.
        /// </summary>
        private void Awake()
        {
            _music = GetComponent<AudioSource>();
            _musicVolume = _music.volume;
        }

        /// <summary>
        /// Sets up the scene for Globals.gameState. levelLoader.Load has to run before anything
        /// that reads _level, such as the best time, the ground width and the tutorial images.
        /// </summary>
        void Start()
        {
            // Clears global flags that a previous scene may have left set, so the runner starts
            // unhit and the camera follows it.
            Globals.runnerHitState = false;
            Globals.cameraFollowRunner = true;
            Input.simulateMouseWithTouches = true;

                // The persistent header and in-game menu are set up only outside the tutorial.
                if (Globals.gameState != GameState.IN_TUTORIAL)
                {
                    Singleton<PersistentCanvas>.Instance.headerPanel.childAlignment = TextAnchor.MiddleLeft;
                    if (PlayerProfileDisplay.isLoaded)
                    {
                        Singleton<PlayerProfileDisplay>.Instance.RefreshDisplay();
                    }
                    Singleton<PersistentCanvas>.Instance.ShowCurrencies(false);
                    Singleton<PersistentCanvas>.Instance.ShowMenu(true);
                    Singleton<PersistentCanvas>.Instance.ShowContent(false);
                    Singleton<PersistentCanvas>.Instance.SetupMenu(menuButtons);
                }

                // The selected character is stored in PlayerPrefs as an int and cast back to
                // CharacterType. A missing key reads as 0.
                _selectedCharacter = (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter);
                _level = levelLoader.Load(Globals.loadLevel);
                // Stored best times are in milliseconds, so 12345 becomes 12.345 s. A result of 0
                // means the level has no best yet.
                _best = Singleton<LevelsManager>.Instance.GetBestTimeOnLevel(_level.uuid) / 1000f;

                GetComponent<GroundSpawner>().UpdateWidth(_level.length);
                // The bonus selector appears only after its intro has been completed, and only in
                // modes where a bonus can be used.
                if (PlayerPrefs.GetInt(PrefsKey.BonusSelectorTutorialCompleted) == 1 && Globals.gameState != GameState.IN_REPLAY && Globals.gameState != GameState.IN_TUTORIAL && Globals.gameState != GameState.IN_COMMUNITY)
                {
                    bonusSelector.SetActive(true);
                }
                timerText.text = Utils.Utils.FormatTime(_time);

                if(_best!=0) {
                    bestText.text = Utils.Utils.FormatTime(_best);
                    bestPanel.SetActive(true);
                } else {
                    bestPanel.SetActive(false);
                }

            // Tutorial runs hide the menu button and show the level's tutorial images first.
            if(Globals.gameState == GameState.IN_TUTORIAL)
            {
                buttonMenu.SetActive(false);
                SetupTutorialPanel();
            }

            if (Globals.gameState == GameState.IN_CAMPAIGN)
                {
                    // Null stats mean the level was never finished; they count as fewer than 3
                    // stars, so the player races opponents. At 3 stars the run is against the
                    // player's own best instead.
                    LevelStats levelStats = Singleton<LevelsManager>.Instance.GetLevelStats(_level.uuid);
                    _runWithOpponent = levelStats != null ? levelStats.stars < 3 : true;
                    editButton.SetActive(false);

                    if (!_runWithOpponent)
                    {
                        bestPanel.SetActive(true);
                        // In best-time mode _best comes from the level stats rather than from
                        // GetBestTimeOnLevel.
                        _best = levelStats != null ? levelStats.best_time / 1000f : 0;
                        bestText.text = Utils.Utils.FormatTime(_best);
                        DisplayBest();
                        if (levelStats != null)
                        {
                            // Fetches the score stored under best_id. ScoreFetched then loads it
                            // as the only ghost, so the player races their own best run.
                            Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.GetScore(levelStats.best_id, ScoreFetched));
                        }
                    }
                    else
                    {
                        rankingPodium.SetActive(true);
                        // When the level has tutorial images, the panel is shown and opponents are
                        // not fetched here; otherwise the fetch starts at once.
                        if (!SetupTutorialPanel())
                        {
                            ActivateOpponents();
                        }
                    }
                }

                // Contest mode shows both the best panel and the to-beat panel. The level's best
                // score is loaded as the ghost to beat and sets _toBeat.
                if (Globals.inContestMode)
                {
                    bestPanel.SetActive(true);
                    toBeatPanel.SetActive(true);
                    _best = Singleton<LevelsManager>.Instance.GetBestTimeOnLevel(_level.uuid) / 1000f;
                    bestText.text = Utils.Utils.FormatTime(_best);
                    Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.GetBestScore(_level.uuid, SelfGhostLoaded));
                }
                else if (Globals.gameState == GameState.IN_TEST && !Globals.inContestMode)
                {
                    editButton.SetActive(true);
                    // When testing the level that was last open in the editor, the runner starts
                    // where the editor left the character.
                    if (_level.uuid == Globals.lastEditorLevel)
                    {
                        runner.transform.position = Globals.editorCharacterPosition;
                    }
                }
                // A replay drives the ghost instead of the runner. FixedUpdate records only in
                // campaign, test, tutorial and community states, so no recorder is created here.
                if (Globals.gameState == GameState.IN_REPLAY)
                {
                    SetupReplay();
                    retryButton.active = false;
                }
                else
                {
                    ghostRecorder = new GhostRecorder();
                }

                // Publishes this instance through Globals.game for other scripts.
                Globals.game = this;
                UpdateRetryButton();
                // Retry stays disabled until the first tap starts the run; Update turns it back
                // on.
                if (Globals.gameState != GameState.IN_REPLAY) { retryButton.GetComponent<Button>().interactable = false; }

                // Becomes true if any non-null bonus entry in the profile is unlocked.
                bool bonusUnlockedInLevel = false;
                foreach (KeyValuePair<BonusType, Bonuses> kvp in Globals.profile.bonuses) {

                    if (kvp.Value != null)
                    {
                    bonusUnlockedInLevel = bonusUnlockedInLevel || kvp.Value.isUnlocked;
                    }
                }
                // One-time intro to the bonus selector in the campaign. It saves the completed
                // flag first so later starts skip it, preselects chili, and reveals the selector
                // when OK is pressed.
                if(bonusUnlockedInLevel && PlayerPrefs.GetInt(PrefsKey.BonusSelectorTutorialCompleted) == 0 && Globals.gameState == GameState.IN_CAMPAIGN) {
                    PlayerPrefs.SetInt(PrefsKey.BonusSelectorTutorialCompleted, 1);
                    PlayerPrefs.SetInt(PrefsKey.SelectedBonus, (int)BonusType.BONUS_CHILI);
                    PlayerPrefs.Save();
                    inGameBonusButton.SetupInGameBonusButton(BonusType.BONUS_CHILI);

                    GameObject extraBonus = Instantiate(Singleton<PersistentCanvas>.Instance.GetComponent<UIPrefabs>().ExtraBonus);

                    List<ModalButton> modalButton = new List<ModalButton>
                    {
                        new ModalButton("OK", () => {bonusSelector.SetActive(true);}, true)
                    };
                    ModalManager.Instance().NewModal(extraBonus, modalButton, Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT);
                }
        }

        /// <summary>
        /// Hides the runner, points the camera at the ghost, takes the ghost player from
        /// Globals.replayOpponent and loads that character's ghost animator. The clock starts one
        /// second later through Invoke.
        /// </summary>
        void SetupReplay()
        {
            editButton.SetActive(false);
            runner.gameObject.SetActive(false);
            Camera.main.GetComponent<CameraRunnerScript>().runner = ghost.transform;

            ghostPlayer = Globals.replayOpponent.ghostPlayer;
            ghostPlayer.setGhostObject(ghost);
            ghost.SetActive(true);
            // The controller path is built as "AnimatorController/ghost/" + character name +
            // "_ghost". A missing resource gives null because of the as cast.
            ghost.GetComponent<Animator>().runtimeAnimatorController = Resources.Load("AnimatorController/ghost/" + CharactersNames[Globals.replayOpponent.character] + "_ghost") as RuntimeAnimatorController;
            Invoke("StartReplay", 1);
        }

        /// <summary>
        /// Called by name through Invoke, so renaming this method breaks both SetupReplay and the
        /// replay reset in _resetLevel.
        /// </summary>
        void StartReplay()
        {
            _started = true;
        }

        /// <summary>
        /// Matches the callback shape that GetScore expects and forwards the opponent; the level id
        /// is not used.
        /// </summary>
        void ScoreFetched(Opponent opponent, string level_uuid) {
            // self ghost
            SelfGhostLoaded(opponent);
        }
        /// <summary>
        /// Destroys the objects of any existing ghosts and empties the list, then installs the
        /// given opponent as the only ghost. On null the list stays empty rather than becoming
        /// null.
        /// </summary>
        void SelfGhostLoaded(Opponent opponent) {
            if(gameOpponents!=null) {
                foreach (Opponent o in gameOpponents)
                {
                    Destroy(o.ghostPlayer.GetGhostObject());
                }
                gameOpponents.Clear();
            }
            
            if (opponent != null)
            {
                // The opponent's time is in milliseconds and is turned into seconds for the
                // to-beat panel.
                _toBeat = opponent.time / 1000f;
                toBeatText.text = Utils.Utils.FormatTime(_toBeat);
                gameOpponents = new List<Opponent>
                {
                    opponent
                };
                // GenerateGhosts also updates _campaignTime from this opponent's time.
                GenerateGhosts();
            }
            else
            {
                Debug.Log("Ghost not found");
            }
        }

        /// <summary>
        /// Runs in three phases: before the first tap it waits for input, while running it plays
        /// ghosts and handles jumps, and in replays it drives the replay ghost and clamps the
        /// timer.
        /// </summary>
        void Update()
        {
            if (_started)
            {
                _time += Time.deltaTime;
                if(gameOpponents!=null) {
                    // The previous rank is kept so the rank label is rewritten only when the rank
                    // changes.
                    int previousRank = _playerRank;

                    // Before the flag the rank is recounted from 1 each frame. After the flag it
                    // is no longer touched here, and _gameOver sets it.
                    if (runner.transform.position.x < endFlag.transform.position.x)
                    {
                        _playerRank = 1;
                    }

                    foreach (Opponent opponent in gameOpponents)
                    {
                        // Every ghost further right than the runner moves the player down one
                        // place; with 2 of 3 ghosts ahead, the rank is 3.
                        if (opponent.ghostPlayer.GetGhostObject().transform.position.x > runner.transform.position.x)
                        {
                            if (runner.transform.position.x < endFlag.transform.position.x)
                            {
                                _playerRank++;
                            }
                        }
                        // Ghosts whose replay is over skip the alpha, ranking and podium steps, so
                        // the podium move below fires in the frame where Update ends the replay.
                        if (!opponent.ghostPlayer.IsReplayOver())
                        {
                            opponent.ghostPlayer.Update(_time);
                            // check positions for transparency
                            if (!opponent.ghostPlayer.IsRanked)
                            {
                                // A ghost within RUNNER_SPRITE_BOUNDS of the runner on both axes
                                // is faded to low alpha so the runner stays readable. Any other
                                // unranked ghost uses high alpha.
                                if (opponent.ghostPlayer.GetGhostObject().transform.position.y < runner.transform.position.y + Constants.RUNNER_SPRITE_BOUNDS)
                                {
                                    if (opponent.ghostPlayer.GetGhostObject().transform.position.y > runner.transform.position.y - Constants.RUNNER_SPRITE_BOUNDS)
                                    {
                                        if (opponent.ghostPlayer.GetGhostObject().transform.position.x < runner.transform.position.x + Constants.RUNNER_SPRITE_BOUNDS)
                                        {
                                            if (opponent.ghostPlayer.GetGhostObject().transform.position.x > runner.transform.position.x - Constants.RUNNER_SPRITE_BOUNDS)
                                            {
                                                opponent.ghostPlayer.ChangeAlpha(Constants.GHOST_ALPHA_LOW);
                                            }
                                            else
                                            {
                                                opponent.ghostPlayer.ChangeAlpha(Constants.GHOST_ALPHA_HIGH);
                                            }
                                        }
                                        else
                                        {
                                            opponent.ghostPlayer.ChangeAlpha(Constants.GHOST_ALPHA_HIGH);
                                        }
                                    }
                                    else
                                    {
                                        opponent.ghostPlayer.ChangeAlpha(Constants.GHOST_ALPHA_HIGH);
                                    }
                                }
                                else
                                {
                                    opponent.ghostPlayer.ChangeAlpha(Constants.GHOST_ALPHA_HIGH);
                                }
                            }
                            else
                            {
                                // Once a ghost has passed its finish time it switches to the END
                                // alpha.
                                opponent.ghostPlayer.ChangeAlpha(Constants.GHOST_ALPHA_END);
                            }

                            // opponent.time is in milliseconds, so the clock is scaled up to
                            // compare. When it passes, the ghost is posted to the next panel once,
                            // and its rank is read after DisplayRank has incremented _nextRank;
                            // the first ghost to finish fills panel 0 with rank 1.
                            if (_time * 1000 > opponent.time && !opponent.ghostPlayer.IsRanked)
                            {
                                DisplayRank(opponent.player_name,opponent.time/1000f,opponent.ghostPlayer.CharacterHead);
                                opponent.ghostPlayer.IsRanked = true;
                                opponent.rank = _nextRank;
                            }

                            if (opponent.ghostPlayer.IsReplayOver() && _runWithOpponent)
                            {
                                // Only in opponent mode does a finished ghost fly to its podium
                                // spot.
                                MoveCharacterOnPodium(opponent.ghostPlayer.GetGhostObject(), opponent.rank);
                            }
                        }
                    }
                    if(previousRank != _playerRank) {
                        // Rank 2 shows "2<sub>nd</sub>". The suffix comes from
                        // rankSuffixes[_playerRank - 1].
                        PlayerRankText.text = String.Format("{0}<sub>{1}</sub>", _playerRank, rankSuffixes[_playerRank - 1]);
                    }
                }
            }
            // The replay ghost is active only after SetupReplay, so this branch runs only in
            // replays.
            if (_started && ghost.activeSelf)
            {
                ghostPlayer.Update(_time);
                // The timer stops at the replay's recorded time instead of counting past it.
                if(_time >= Globals.replayOpponent.time / 1000f)
                {
                    timerText.text = Utils.Utils.FormatTime(Globals.replayOpponent.time / 1000f);
                }
                else
                {
                    timerText.text = Utils.Utils.FormatTime(_time);
                }
            }
            else if (!_started)
            {
                // The first press that is not over a UI element starts the run. Taps on buttons
                // therefore do not start it.
                if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID))
                {
                    if(gameOpponents!=null)
                    {
                        radar.SetActive(true);
                    }
                    versusDisplay.GetComponent<Animator>().Play("CollapseVersus");
                    bonusSelector.SetActive(false);
                    Singleton<PersistentCanvas>.Instance.ShowCurrencies(false);
                    _started = true;
                    inGameBonusButton.useBonusButton.interactable = true;
                    retryButton.GetComponent<Button>().interactable = true;
                    runner.StartRunning();
                    if (Globals.musicOn)
                    {
                        // Stops any fade left from the last run and restores the volume cached in
                        // Awake before playing.
                        if (_musicFading != null)
                        {
                            StopCoroutine(_musicFading);
                            _music.volume = _musicVolume;
                        }
                        _music.Play();
                    }
                    GameAnalytics.NewDesignEvent("Game::StartRunning:"+_level.uuid);
                    if (Globals.gameState == GameState.IN_TUTORIAL)
                    {
                        // The tutorial index is 1-based and padded to four digits, so index 0
                        // becomes "Tutorial_0001".
                        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Tutorial", "Tutorial_" + (Tutorials.CurrentTutorialIndex()+1).ToString().PadLeft(4, '0'));
                    }

                    // A progression start is logged only on the first try of a level with no best
                    // time. Clearing Globals.firstTry keeps retries from logging it again, and
                    // _gameOverCampaign sets it back after a win.
                    if (_runWithOpponent && _best == 0 && Globals.firstTry)
                    {
                        Globals.firstTry = false;
                        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Jungle", "Level_" +Globals.LevelNumber.ToString().PadLeft(4, '0'));
                    }
                }
            } else if (runner.State() == RunnerState.RUNNING)
            {
                timerText.text = Utils.Utils.FormatTime(_time);
                bool overpassedEndFlag = false;
                // Crossing the end flag forces a final ghost sample and ends the game. Jump input
                // is ignored in that frame.
                if (runner.gameObject.transform.position.x > endFlag.transform.position.x)
                {
                    _forceRecord = true;
                    overpassedEndFlag = true;
                } else
                {
                    // A press outside the UI calls StartJump. The release below is not filtered by
                    // UI, so letting go anywhere calls EndJump.
                    if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID))
                    {
                        runner.StartJump();
                    }
                    if (Input.GetMouseButtonUp(0))
                    {
                        runner.EndJump();
                    }
                }

                if (overpassedEndFlag)
                {
                    _gameOver();
                }
            }
        }

        /// <summary>
        /// Works out _coinsEarned and _xpEarned for this run and credits both to the profile.
        /// _runnerStoppped posts these values and _gameOverCampaign shows them.
        /// </summary>
        void _setRewards()
        {
            _coinsEarned = 0;
            // The base XP scales with level length; length 500 with xp_earned_by_unit_ran 10 gives
            // 500*10/100 = 50.
            _xpEarned = Mathf.RoundToInt(_level.length * GameParameters.xp_earned_by_unit_ran / 100);
            int currentStars = Singleton<LevelsManager>.Instance.GetStarsOnLevel(_level.uuid);
            if (_runWithOpponent && currentStars < 3)
            {
                // Stars come from rank: rank 1 gives 3, rank 2 gives 2, rank 3 gives 1, rank 4
                // gives 0. Taking the maximum with the current stars below means stars never drop.
                int currentStarsByRanking = 4 - _playerRank;

                // Update star over play
                Singleton<LevelsManager>.Instance.CreateOrUpdateLevelStats(_level.uuid, null, null, Mathf.Max(currentStars, currentStarsByRanking));

                // Earning any star on a level that had none sets Globals.goToNextLevel.
                if(currentStars == 0 && currentStarsByRanking > 0) {
                    Globals.goToNextLevel = true;
                }

                // Only newly earned stars pay out. The loop walks from the new star count down to
                // just above the old one, and each case value is a star count; going from 1 to 3
                // stars runs cases 3 and 2.
                int earnedStars = currentStarsByRanking - currentStars;
                if(earnedStars > 0)
                {
                    Globals.earnedStars += earnedStars;
                    for (var ranking = currentStarsByRanking; ranking > currentStars; ranking--)
                    {
                        switch(ranking)
                        {
                            case 1:
                                _coinsEarned += GameParameters.coins_earned_first_opponent;
                                _xpEarned += GameParameters.xp_earned_first_opponent;
                                break;
                            case 2:
                                _coinsEarned += GameParameters.coins_earned_second_opponent;
                                _xpEarned += GameParameters.xp_earned_second_opponent;
                                break;
                            case 3:
                                _coinsEarned += GameParameters.coins_earned_third_opponent;
                                _xpEarned += GameParameters.xp_earned_third_opponent;
                                break;
                        }
                    }
                }
            }
            else if (_newRecord > 0 && !_runWithOpponent)
            {
                _coinsEarned += GameParameters.coins_earned_new_best_score;
            }

            // Both totals are credited even when they are zero.
            Globals.profile.IncrementCoins(_coinsEarned);
            Globals.profile.IncrementXP(_xpEarned);
        }

        /// <summary>
        /// Called after a campaign win against opponents. It unlocks each bonus whose tutorial
        /// image appears in the level: 5 unlocks chili, 6 magnet, 7 invincible and 8 cape.
        /// </summary>
        void _checkTutorial()
        {
            if(_level.tutorial_images != null && _level.tutorial_images.Count > 0 && _runWithOpponent)
            {
                if (Array.Exists(_level.tutorial_images.ToArray(), element => element == 5 || element == 6 || element == 7 || element == 8 ))
                {
                    if (Array.Exists(_level.tutorial_images.ToArray(), element => element == 5))
                    {
                        Globals.profile.bonuses[BonusType.BONUS_CHILI].isUnlocked = true;
                    }

                    if (Array.Exists(_level.tutorial_images.ToArray(), element => element == 6))
                    {
                        Globals.profile.bonuses[BonusType.BONUS_MAGNET].isUnlocked = true;
                    }

                    if (Array.Exists(_level.tutorial_images.ToArray(), element => element == 7))
                    {
                        Globals.profile.bonuses[BonusType.BONUS_INVINCIBLE].isUnlocked = true;
                    }

                    if (Array.Exists(_level.tutorial_images.ToArray(), element => element == 8))
                    {
                        Globals.profile.bonuses[BonusType.BONUS_CAPE].isUnlocked = true;
                    }
                }
            }
        }

        /// <summary>
        /// FixedUpdate calls this once the runner has stopped after _gameOver. The score and the
        /// serialized ghost are posted only in tutorial, campaign, community or contest runs. After
        /// that the tutorial modal opens, or in the campaign the runner flies to the podium or the
        /// campaign modal opens.
        /// </summary>
        private void _runnerStoppped()
        {
            _runnerStopping = false;
            if (Globals.gameState == GameState.IN_TUTORIAL || Globals.gameState == GameState.IN_CAMPAIGN || Globals.gameState == GameState.IN_COMMUNITY || Globals.inContestMode)
            {
                byte[] bytes = ghostRecorder.SerializeGhost();
                // The score goes to the API in milliseconds and is cut off by the int cast;
                // 12.3456 s is sent as 12345.
                Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.PostScore(_level.uuid, (int)(_score * 1000), bytes, bonusUsed, _selectedCharacter, _coinsEarned, _xpEarned));
                if (_coinsEarned > 0)
                {
                    var rewardSource = _runWithOpponent ? "stars" : "record";
                    // The coin source is tagged "stars" for opponent races and "record" for
                    // best-time runs.
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Coins", _coinsEarned, "Reward", rewardSource);

                }

                if(Globals.gameState == GameState.IN_TUTORIAL)
                {
                    _gameOverTutorial();
                }
                else if (Globals.gameState == GameState.IN_CAMPAIGN) {
                    if (_runWithOpponent)
                    {
                        // Gravity is turned off so the runner does not fall while iTween moves it
                        // along the podium path. _resetLevel sets it back to 2 and restores the
                        // runner animator.
                        runner.gameObject.GetComponent<Rigidbody2D>().gravityScale = 0;
                        runner.SetGhostAnimator();
                        runner.gameObject.GetComponent<Animator>().Play("fly");
                        // The campaign modal opens from CharacterLandedOnPodium once the runner
                        // lands, not here.
                        MoveCharacterOnPodium(runner.gameObject, _playerRank);
                    }
                    else
                    {
                        _gameOverCampaign();
                    }
                }
            }
        }

        /// <summary>
        /// Moves the camera to the first podium spot over time seconds, keeping its z. Height
        /// follows the aspect ratio: a 4:3 screen gives t=0 and y=6.95, while 19.5:9 gives t=1 and
        /// y=6.0. InverseLerp clamps t to 0..1, so y stays in that range.
        /// </summary>
        public void CenterCameraOnPodium(float time)
        {
            float currentRatio = (float)Screen.width / Screen.height;
            float t = Mathf.InverseLerp(Constants.ASPECT_RATIO_4_3, Constants.ASPECT_RATIO_195_9, currentRatio);
            float minValue = 6.0f;
            float maxValue = 6.95f;

            float y = Mathf.LerpUnclamped(maxValue, minValue, t);

            Vector3 pos = new Vector3(rankingPodium.GetComponent<RankingPodiumController>().spots[0].transform.position.x, y, Camera.main.transform.position.z);
            iTween.MoveTo(Camera.main.gameObject, pos, time);
        }

        /// <summary>
        /// Moves a character to spots[rank - 1] with iTween. Ranks 1 to 3 fly along an arc, and
        /// rank 4 runs straight. When the player is moved, Retry is disabled until
        /// _gameOverCampaign turns it back on.
        /// </summary>
        public void MoveCharacterOnPodium(GameObject character, int rank)
        {
            if (character.tag == "Player")
            {
                retryButton.GetComponent<Button>().interactable = false;
            }

            List<Vector3> nodesList = new List<Vector3>();
            GameObject podiumSpot = rankingPodium.GetComponent<RankingPodiumController>().spots[rank - 1];
            character.GetComponent<Animator>().Play((rank == 4) ? "run" : "fly");

            nodesList.Add(character.transform.position);

            if (rank != 4)
            {
                // The arc passes through the x midpoint, 2 units above the spot, at z 0.
                Vector3 IntermediatePos = new Vector3((podiumSpot.transform.position.x + character.transform.position.x) / 2, podiumSpot.transform.position.y + 2, 0);
                nodesList.Add(IntermediatePos);
            }

            nodesList.Add(podiumSpot.transform.position);

            Hashtable ht = new Hashtable();
            ht.Add("path", nodesList.ToArray());
            ht.Add("time", Constants.PODIUM_JUMPING_TIME);
            ht.Add("easetype", "linear");
            // iTween calls CharacterLandedOnPodium by name on this object with the tuple below, so
            // the method name must match the string.
            ht.Add("oncompletetarget", gameObject);
            ht.Add("oncomplete", "CharacterLandedOnPodium");
            ht.Add("oncompleteparams", new Tuple<GameObject, int>(character, rank));
            iTween.MoveTo(character, ht);
        }

        /// <summary>
        /// Plays the stand animation and flips the third-place sprite. Only a character with a
        /// Runner component opens the campaign modal; ghosts landing do not.
        /// </summary>
        private void CharacterLandedOnPodium(Tuple<GameObject, int> parameters)
        {
            GameObject character = parameters.Item1;
            int rank = parameters.Item2;
            character.GetComponent<Animator>().Play("stand");
            if (rank == 3)
            {
                character.GetComponent<SpriteRenderer>().flipX = true;
            }
            if (_runWithOpponent && character.GetComponent<Runner>() != null)
            {
                _gameOverCampaign();
            }
        }

        /// <summary>
        /// Ends the run. _score and _playerRank are set before DisplayRank increments _nextRank and
        /// before _setRewards reads the rank. With two opponents already finished, _nextRank is 2,
        /// so the player ranks 3 and earns 1 star.
        /// </summary>
        void _gameOver()
        {
            AudioSource endFlagAudioSource = endFlag.GetComponent<AudioSource>();

            _score = _time;

            _playerRank = _nextRank + 1;
            inGameBonusButton.useBonusButton.interactable = false;
            inGameBonusButton.gameObject.SetActive(false);
            powerBar.SetActive(false);
            GameAnalytics.NewDesignEvent("Game:GameOver:"+_level.uuid);
            // The reference for the win sound is the slowest opponent in opponent mode, the time
            // limit in tutorials, and the stored best otherwise.
            float refTime = 0;
            if(gameOpponents!=null)
            {
                DisplayRank(Globals.username,_score,EvvoNex.Utils.Utils.GetCharacterHead(_selectedCharacter));
            }
            if (_runWithOpponent)
            {
                refTime = _campaignTime;
            }
            else if (Globals.gameState == GameState.IN_TUTORIAL) {
                refTime = _tutorialTime;
            }
            else if (!_runWithOpponent)
            {
                refTime = _best;
            }
            if (Globals.gameState.Equals(GameState.IN_COMMUNITY))
            {
                likePanel.SetActive(true);
            }
            // Test runs always get the win effects, whatever the time.
            if (_score < refTime || Globals.gameState == GameState.IN_TEST)
            {

                endFlag.GetComponentInChildren<ParticleSystem>(true).gameObject.SetActive(true);
                endFlagAudioSource.clip = winSound;
            } else
            {
                endFlagAudioSource.clip = loseSound;
            }
            // A missing or beaten best is saved in milliseconds. _best itself is left as it was,
            // so _newRecord uses the old value; _resetLevel reads the new best back.
            if (_best == 0 || _score < _best)
            {
                _newRecord = _best - _score;
                bestText.text = Utils.Utils.FormatTime(_score);
                bestPanel.SetActive(true);
                bestText.gameObject.SetActive(true);

                Singleton<LevelsManager>.Instance.CreateOrUpdateLevelStats(_level.uuid, null, (int)(_score * 1000), null);
                PlayerPrefs.Save();
            }
            // In contest mode, beating the ghost time makes the player's own score the new time to
            // beat and sets Globals.setBestContest.
            if(Globals.inContestMode) {
                if (_toBeat == 0 || _score < _toBeat)
                {
                    _toBeat = _score;
                    toBeatText.text = Utils.Utils.FormatTime(_toBeat);
                    Globals.setBestContest = true;
                }
            }

            if (Globals.soundOn)
            {
                endFlagAudioSource.Play();
            }

            // The music fades out over 4 s. The handle is kept so the next start can stop the
            // fade.
            _musicFading = StartCoroutine(AudioFade.FadeOut(_music, 4f));

            // Tutorials give no coins or XP.
            if (Globals.gameState != GameState.IN_TUTORIAL)
            {
                _setRewards();
            }

            // Stopping comes before setting the flag, so FixedUpdate handles the result only after
            // the runner reports STOPPED.
            runner.Stop();
            _runnerStopping = true;
            // In campaign opponent races the camera stops following the runner and pans to the
            // podium over 1.5 s.
            if (Globals.gameState == GameState.IN_CAMPAIGN && _runWithOpponent)
            {
                Globals.cameraFollowRunner = false;
                CenterCameraOnPodium(1.5f);
            }
        }

        /// <summary>
        /// A tutorial passes when finished under _tutorialTime. After the last tutorial the player
        /// moves to campaign level 1, otherwise the next tutorial loads. A failed run offers a free
        /// retry through _resetLevel, which costs no stamina.
        /// </summary>
        void _gameOverTutorial()
        {
            string message = string.Empty;
            List<ModalButton> modalButtons = new List<ModalButton>();
            if (_score < _tutorialTime)
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Tutorial", "Tutorial_" + (Tutorials.CurrentTutorialIndex() + 1).ToString().PadLeft(4, '0'),(int)(_score * 1000));
                Globals.profile.IncrementOnboardingTutorialsCompleted();
                if (Tutorials.areTutorialsDone())
                {
                    message = "All tutorials completed!\n\nLet's compete against other players!";
                    modalButtons.Add(new ModalButton("Continue", () => {
                        string designEvent = "TutorialPanel:" + "Tutorial_" + (Tutorials.CurrentTutorialIndex() + 1).ToString().PadLeft(4, '0') + ":" + "EndGamePanel";
                        Debug.Log(designEvent);
                        GameAnalytics.NewDesignEvent(designEvent);

                        // With no username saved, the player picks a nickname first. It is stored
                        // locally and sent to the API before the campaign loads.
                        if (Globals.username == string.Empty || Globals.username == null)
                        {
                            ModalManager.Instance().NewInputModal("Choose your nickname to start racing", delegate (string text) {
                                Globals.username = text;
                                PlayerPrefs.SetString(PrefsKey.Username, text);
                                PlayerPrefs.Save();
                                Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.UpdateUsername(text));

                                Globals.gameState = GameState.IN_CAMPAIGN;
                                Globals.LevelNumber = 1;
                                Globals.loadLevel = Map.jungle_levels[0];
                                Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
                            }, "Nickname", string.Empty, false, false, 0, 0, Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT);
                        }
                        else
                        {
                            Globals.gameState = GameState.IN_CAMPAIGN;
                            Globals.LevelNumber = 1;
                            Globals.loadLevel = Map.jungle_levels[0];
                            Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
                        }
                    }, true));
                }
                else
                {
                    message = "Race won!\nYou can continue to the next level!";
                    modalButtons.Add(new ModalButton("Continue", () => {
                        string designEvent = "TutorialPanel:" + "Tutorial_" + (Tutorials.CurrentTutorialIndex() + 1).ToString().PadLeft(4, '0') + ":" + "EndGamePanel";
                        Debug.Log(designEvent);
                        GameAnalytics.NewDesignEvent(designEvent);
                        Tutorials.LoadNextTutorial();
                    }, true));
                }
                
            } else
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Tutorial", "Tutorial_" + (Tutorials.CurrentTutorialIndex() + 1).ToString().PadLeft(4, '0'), (int)(_score * 1000));
                message = "You must finish in less than 15 secs\n\nTry again!";
                modalButtons.Add(new ModalButton("Retry", () => {
                    _resetLevel();
                }, true));
            }

            ModalManager.Instance().NewModal(message, modalButtons,Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, 50f, true, true);
        }

        /// <summary>
        /// Builds the end modal for campaign runs. Best-time mode offers Home and a free Retry, a
        /// race won against opponents shows stars with Retry and NEXT, and a lost race offers a
        /// Retry that costs stamina.
        /// </summary>
        void _gameOverCampaign()
        {
            string message = String.Empty;
            List<ModalButton> modalButtons = new List<ModalButton>();

            if (!_runWithOpponent)
            {
                if (_newRecord > 0)
                {
                    // _newRecord is shown as a duration, for example the seconds saved on the old
                    // best.
                    message = String.Format("Record beaten\nby {0}\n", Utils.Utils.FormatDuration(_newRecord));
                }
                else
                {
                    message = "Almost beaten!\nTry again!\n";
                }
                    modalButtons.Add(new ModalButton("HOME", () => {
                    Home();
                }, true));
                modalButtons.Add(new ModalButton("Retry", () => {
                    _resetLevel();
                }, true));
            } else if (_score < _campaignTime)
            {
                message = "Race won!\n<size=30%>\n</size>";
                // One star sprite is shown per star for this rank, so rank 2 shows 2.
                int nbStars = 4 - _playerRank;
                for (int i = 0; i < nbStars; i++)
                {
                    message = message + "<sprite name=stars> ";
                }
                _checkTutorial();
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Jungle", "Level_" + Globals.LevelNumber.ToString().PadLeft(4, '0'), (int)(_score * 1000));
                // firstTry is reset so the next level logs its progression start on its first run.
                Globals.firstTry = true;
                modalButtons.Add(new ModalButton("Retry", () => {
                    Retry();
                }, true));
                modalButtons.Add(new ModalButton("NEXT", () => {
                    Home();
                }, true));
            } else
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Jungle", "Level_"+ Globals.LevelNumber.ToString().PadLeft(4, '0'), (int)(_score * 1000));
                message = "Too slow, try again!\n";
                // The Retry label shows the stamina cost that Retry will deduct.
                string retryButtonContent = $"Retry (<color=#FFC300>-{GameParameters.stamina_attempt_cost}</color><sprite name=stamina>)";

                modalButtons.Add(new ModalButton("HOME", () => {
                    Home();
                }, true));
                modalButtons.Add(new ModalButton(retryButtonContent, () => {
                    // In opponent mode the tutorial panel is shown again before Retry resets the
                    // level and charges stamina.
                    if (_runWithOpponent)
                    {
                        SetupTutorialPanel();
                    }

                    Retry();
                }, true));
            }

            // Rewards from _setRewards are added to the message as coin and XP lines when they are
            // above zero.
            if (_coinsEarned > 0)
            {
                message = message + "\n" + _coinsEarned + "<sprite name=coin>";
            }

            if (_xpEarned > 0)
            {
                message = message + "\n" + _xpEarned + "<sprite name=xp>";
            }

            ModalManager.Instance().NewModal(message,modalButtons,840f,500f,50f,false,true);
            // Turns Retry back on after MoveCharacterOnPodium disabled it for the podium flight.
            retryButton.GetComponent<Button>().interactable = true;
        }

        /// <summary>
        /// While the runner is not stopped, a sample of _time and the runner's x and y is recorded
        /// each time more than 0.1 s of physics time has passed, or when _forceRecord asks for one.
        /// </summary>
        public void FixedUpdate()
        {
            if (runner.State() != RunnerState.STOPPED)
            {
                if (Globals.gameState == GameState.IN_CAMPAIGN || Globals.gameState == GameState.IN_TEST || Globals.gameState == GameState.IN_TUTORIAL || Globals.gameState == GameState.IN_COMMUNITY)
                {
                    _recordTime += Time.deltaTime;
                    if (_recordTime > 0.1f || _forceRecord)
                    {
                        ghostRecorder.RecordPosition(_time, runner.transform.position.x, runner.transform.position.y);
                        _recordTime = 0;
                        _forceRecord = false;
                    }
                }
            }
            else if (_runnerStopping && runner.State() == RunnerState.STOPPED)
            {
                _runnerStoppped();
            }
        }

        /// <summary>
        /// Shows the level's tutorial images and returns true. Returns false and shows nothing when
        /// the level has no images.
        /// </summary>
        private bool SetupTutorialPanel()
        {
            if (_level.tutorial_images != null && _level.tutorial_images.Count > 0)
            {
                tutorialPanel.SetActive(true);
                tutorialPanel.GetComponent<TutorialPanel>().Init(_level.tutorial_images.ToArray());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills the next ranking panel with "n# name", the finish time and the gap to the first
        /// finisher. The gap is computed before _firstTime is set, so the first entry shows no gap;
        /// if the first finished at 20.0 s and the next at 21.5 s, the second shows 1.5 s.
        /// </summary>
        public void DisplayRank(string name, float rankTime, Sprite characterSprite)
        {
            string timeToUpper = EvvoNex.Utils.Utils.FormatTime(rankTime - _firstTime, true);

            if (_firstTime == 0)
            {
                _firstTime = rankTime;
                timeToUpper = string.Empty;
            }
            
            rankingPanels[_nextRank].gameObject.SetActive(true);
            rankingPanels[_nextRank].Init((_nextRank + 1)+ "# " + name, EvvoNex.Utils.Utils.FormatTime(rankTime), timeToUpper, characterSprite);
            _nextRank++;
        }

        /// <summary>
        /// Stops ApiCaller coroutines if an opponent fetch was started. It then loads the playtest
        /// or dev scene when the dev scene is active, and otherwise the home scene.
        /// </summary>
        public void Home()
        {
            if(_gettingOpponentsModal != null)
            {
                Singleton<ApiCaller>.Instance.StopAllCoroutines();
            }
            if (Globals.isDevSceneActive)
            {
                if (Globals.inContestMode)
                {
                    Singleton<PersistentCanvas>.Instance.LoadScene("playtest", 0.25f, 0.25f);
                }
                else
                {
                    Singleton<PersistentCanvas>.Instance.LoadScene("dev", 0.25f, 0.25f);
                }
            }
            else if (Globals.gameState == GameState.IN_COMMUNITY || Globals.gameState == GameState.IN_TEST)
            {
                Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
            } else
            {
                Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
            }
        }

        public void EditLevel()
        {
            Utils.Utils.EditLevel(_level.uuid,_level.state);
        }

        /// <summary>
        /// Puts the scene back to its state before the start so another attempt can run. Opponent
        /// races that now have 3 stars reload the scene instead, so Start switches to best-time
        /// mode.
        /// </summary>
        void _resetLevel()
        {
            _musicFading = StartCoroutine(AudioFade.FadeOut(_music, 1f));
            // The selected bonus is cleared to 0 when none is chosen or its stock is used up;
            // otherwise the bonus button is reset for the next run.
            BonusType bonusType = (BonusType)PlayerPrefs.GetInt(PrefsKey.SelectedBonus);
            if (bonusType == BonusType.BONUS_NONE || Globals.profile.BonusStock(Bonuses.BonusesNames[bonusType].ToLower()) <= 0 )
            {
                PlayerPrefs.SetInt(PrefsKey.SelectedBonus, 0);
            } else
            {
                inGameBonusButton.Reset();
            }

            // In best-time mode a new record replaces the ghost with this run's recording and its
            // time in milliseconds, so the next attempt races it.
            if (!_runWithOpponent && gameOpponents != null && _newRecord > 0)
            {
                gameOpponents[0].ghostPlayer.LoadGhost(new ByteBuffer(ghostRecorder.SerializeGhost()));
                gameOpponents[0].time = (int)(_score *1000);
            }

            if (ModalManager.isModalOpen)
            {
                ModalManager.CloseAllModal();
            }
            _firstTime = 0;
            // The early return skips the rest of the reset, since the reloaded scene starts fresh.
            if (Singleton<LevelsManager>.Instance.GetStarsOnLevel(_level.uuid) == 3 && _runWithOpponent)
            {
                Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
                return;
            }
            if (Globals.gameState.Equals(GameState.IN_COMMUNITY))
            {
                likePanel.SetActive(false);
            }
            
            endFlag.GetComponentInChildren<ParticleSystem>(true).gameObject.SetActive(false);
            _nextRank = 0;
            _newRecord = 0;
            _started = false;
            _runnerStopping = false;
            Globals.cameraFollowRunner = true;
            // Restores the gravity and animator that _runnerStoppped changed for the podium
            // flight.
            runner.gameObject.GetComponent<Rigidbody2D>().gravityScale = 2;
            runner.SetRunnerAnimator();
            Globals.runnerHitState = false;
            // Reads back the best that _gameOver may have just saved.
            _best = Singleton<LevelsManager>.Instance.GetBestTimeOnLevel(_level.uuid) / 1000f;
            bestText.text = Utils.Utils.FormatTime(_best);
            // The bonus selector returns with the use button disabled; the first tap in Update
            // enables it again.
            if (PlayerPrefs.GetInt(PrefsKey.BonusSelectorTutorialCompleted) == 1 && Globals.gameState != GameState.IN_REPLAY && Globals.gameState != GameState.IN_TUTORIAL)
            {
                inGameBonusButton.useBonusButton.interactable = false;
                bonusSelector.SetActive(true);
            }
            if(Globals.gameState != GameState.IN_REPLAY) {
                retryButton.GetComponent<Button>().interactable = false;
                powerBar.SetActive(true);
            } else {
                // Replays are set up again and restart one second later through Invoke.
                SetupReplay();
            }
            _time = 0;
            timerText.text = Utils.Utils.FormatTime(_time);
            if (gameOpponents != null)
            {
                foreach (Opponent opponent in gameOpponents)
                {
                    opponent.ghostPlayer.Reset();
                    // Ghosts go back to x 0 at ground height. Their z, set by GenerateGhosts, is
                    // kept.
                    opponent.ghostPlayer.GetGhostObject().transform.position = new Vector3(0, Constants.GROUND_POSITION, opponent.ghostPlayer.GetGhostObject().transform.position.z);
                }
            }
            if (ghostRecorder != null)
            {
                ghostRecorder.Reset();
            }
            if(runner.gameObject.activeSelf) { 
                runner.Reset();
            }
            // Every level item is turned back on and sent "Reset". Items with no Reset method
            // ignore the message.
            foreach (GameObject item in _level.items)
            {
                item.SetActive(true);
                item.SendMessage("Reset", SendMessageOptions.DontRequireReceiver);
            }
            // Campaign opponent races count the attempt and show the versus display again.
            if (Globals.gameState == GameState.IN_CAMPAIGN && _runWithOpponent)
            {
                _attemptNb++;
                versusDisplay.SetActive(true);
            }

            // All ranking panels are hidden to match _nextRank and _firstTime being reset to 0.
            foreach (RankController rankController in rankingPanels)
            {
                rankController.gameObject.SetActive(false);
            }

            if (Globals.gameState == GameState.IN_TEST)
            {
                runner.transform.position = Globals.editorCharacterPosition;
            }
        }

        /// <summary>
        /// Test and replay retries are free. Elsewhere a retry costs stamina_attempt_cost from the
        /// selected character, grants XP for the distance covered, and reports to the API. Without
        /// enough stamina the level still resets and the out-of-stamina screen is shown.
        /// </summary>
        public void Retry()
        {
            if (Globals.gameState == GameState.IN_TEST || Globals.gameState == GameState.IN_REPLAY)
            {
                _resetLevel();
            }
            else
            {
                if (Globals.profile.characters[_selectedCharacter].stamina >= GameParameters.stamina_attempt_cost)
                {
                    string designEvent = "Game:Retry:" + _level.uuid;
                    GameAnalytics.NewDesignEvent(designEvent);

                    Globals.profile.IncrementStamina(-GameParameters.stamina_attempt_cost, _selectedCharacter);

                    if (Globals.soundOn)
                    {
                        retryButton.GetComponent<AudioSource>().Play();
                    }

                    // Distance is measured in grid units. x = 25 with SNAP_GRID_SIZE 0.5 gives 50
                    // units, and xp_earned_by_unit_ran 10 then gives 5 XP. Math.Round with 0
                    // digits rounds halves to even.
                    int currentUnit = (int)Math.Round(runner.transform.position.x / Constants.SNAP_GRID_SIZE, 0);
                    _xpEarned = Mathf.RoundToInt(currentUnit * GameParameters.xp_earned_by_unit_ran / 100);
                    Globals.profile.IncrementXP(_xpEarned);

                    // The API receives the stamina spent, the elapsed time in milliseconds, the
                    // character and the XP gained.
                    Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.RetryLevel(_level.uuid, GameParameters.stamina_attempt_cost, (int)(_time * 1000), _selectedCharacter, _xpEarned));

                    staminaDecrementationText.text = $"{-GameParameters.stamina_attempt_cost} <sprite name=stamina>\n+{_xpEarned} <sprite name=xp>";
                    staminaDecrementation.Play("StaminaDecrementation");
                    _resetLevel();
                }
                else
                {
                    _resetLevel();
                    Singleton<OutOfStamina>.Instance.Show();
                }
            }

            UpdateRetryButton();
        }

        /// <summary>
        /// Test runs show an infinite sprite; every other mode shows the stamina cost of a retry.
        /// </summary>
        public void UpdateRetryButton() {
            retryCount.fontSize = 20;
            if(Globals.gameState == GameState.IN_TEST)
            {
                retryCount.text = "<sprite name=infinite>";
            } else
            {
                retryCount.text = "-" + GameParameters.stamina_attempt_cost + "<sprite name=stamina>";
            }
        }

        /// <summary>
        /// Opens a modal with _best formatted as a time and a single "Run !" button.
        /// </summary>
        public void DisplayBest()
        {
            string message = "Try to beat your best time:\n\n" + EvvoNex.Utils.Utils.FormatTime(_best);
            List<ModalButton> modalButtons = new List<ModalButton>() { new ModalButton("Run !", null, true) };
            ModalManager.Instance().NewModal(message, modalButtons, Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, 50f, true);
        }

        /// <summary>
        /// Callback for the opponent fetch. StopAllCoroutines stops this component's coroutines,
        /// including the pending ShowCancelButton. A non-empty list replaces the old ghosts and
        /// switches to opponent mode. An empty list keeps any earlier ghosts and leaves opponent
        /// mode only if there were none.
        /// </summary>
        public void DisplayOpponents(List<Opponent> opponents)
        {
            StopAllCoroutines();

            if(_gettingOpponentsModal != null)
            {
                _gettingOpponentsModal.Close();
            }
            if (opponents.Count > 0)
            {
                playerRankPanel.SetActive(true);
                if (gameOpponents != null)
                {
                    foreach (Opponent o in gameOpponents)
                    {
                        Destroy(o.ghostPlayer.GetGhostObject());
                    }
                    gameOpponents.Clear();
                }
                Debug.Log("DisplayOpponents: " + opponents);

                gameOpponents = opponents;
                areOpponentsSetup = true;
                GenerateGhosts();
                for (int i = 0; i < gameOpponents.Count(); i++)
                {
                    // Ranks follow the order received, and names are shown in upper case.
                    gameOpponents[i].ghostPlayer.Rank = i + 1;
                    gameOpponents[i].player_name = gameOpponents[i].player_name.ToUpper();
                }
                versusDisplay.SetActive(true);
                versusDisplay.GetComponent<VsDisplay>().Init(Globals.username, EvvoNex.Utils.Utils.GetCharacterHead(_selectedCharacter), gameOpponents);

                _runWithOpponent = true;
                // Sorting comes last, so ghostPlayer.Rank keeps the received order while the list
                // becomes fastest first.
                gameOpponents.Sort((x, y) => x.time.CompareTo(y.time));
            }
            else
            {
                string message = "There is no other opponent for now...\nKeeping trying!";
                List<ModalButton> modalButtons = new List<ModalButton>() { new ModalButton("Run !", null, true) };
                ModalManager.Instance().NewModal(message, modalButtons, Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, 50f, true);

                rankingPodium.SetActive(false);
                if (gameOpponents == null)
                {
                    _runWithOpponent = false;
                }
                UpdateRetryButton();
            }

            _isFirstOpponentRequest = false;
        }

        /// <summary>
        /// Creates a ghost object for each opponent and gives it a character picked from the four
        /// types minus the player's. Each pick is removed from the pool so opponents look
        /// different. _campaignTime grows to the slowest opponent time.
        /// </summary>
        void GenerateGhosts()
        {
            List<int> characterIndexList = new List<int> { 0, 1, 2, 3 };
            int randomIndex = characterIndexList[UnityEngine.Random.Range(0, characterIndexList.Count - 1)];
            characterIndexList.Remove((int)_selectedCharacter);

            foreach (Opponent opponent in gameOpponents)
            {
                Debug.Log("Opponent : " + opponent.player_name + " Time : " + opponent.time);
                var ghostObject = Instantiate(Resources.Load("prefabs/Ghost") as GameObject, Vector3.zero, Quaternion.identity);
                opponent.ghostPlayer.setGhostObject(ghostObject);
                randomIndex = characterIndexList[UnityEngine.Random.Range(0, characterIndexList.Count - 1)];
                characterIndexList.Remove(randomIndex);
                opponent.ghostPlayer.GetGhostObject().GetComponent<Animator>().runtimeAnimatorController = Resources.Load("AnimatorController/ghost/" + CharactersNames[(CharacterType)randomIndex] + "_ghost") as RuntimeAnimatorController;
                opponent.ghostPlayer.Character = (CharacterType)randomIndex;
                opponent.ghostPlayer.CharacterHead = EvvoNex.Utils.Utils.GetCharacterHead((CharacterType)randomIndex);
                // Each ghost's z is its character index + 1, so character 2 sits at z 3 and ghosts
                // are layered apart.
                randomIndex += 1;
                opponent.ghostPlayer.GetGhostObject().transform.position = new Vector3(0, Constants.GROUND_POSITION, randomIndex);
                opponent.ghostPlayer.Reset();
                // Keeps the maximum, so times of 18.2, 19.5 and 21.0 s give 21.0. It is never
                // lowered within the scene.
                if (_campaignTime == 0 || opponent.time / 1000f > _campaignTime)
                {
                    _campaignTime = opponent.time / 1000f;
                }

            }
        }
        /// <summary>
        /// Starts the cancel timer on this component and the opponent request on ApiCaller, which
        /// calls DisplayOpponents with the result.
        /// </summary>
        private void FetchOpponent(bool lower_difficulty = false)
        {
            StartCoroutine(ShowCancelButton());

            Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.GetOpponents(_level.uuid,lower_difficulty, DisplayOpponents));
        }

        /// <summary>
        /// Shows a "Getting opponents..." modal with no buttons; ShowCancelButton adds one if the
        /// fetch takes too long.
        /// </summary>
        public void ActivateOpponents()
        {
            _gettingOpponentsModal = ModalManager.Instance().NewModal("Getting opponents...", new List<ModalButton>(), Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, 50f, true);
            FetchOpponent();
        }

        /// <summary>
        /// After 5 s a Cancel button is added to the loading modal. Cancel stops every ApiCaller
        /// coroutine and returns home only on the first request. DisplayOpponents stops this
        /// coroutine if results arrive sooner.
        /// </summary>
        IEnumerator ShowCancelButton()  
        {
                yield return new WaitForSeconds(5.0f);

                if (_gettingOpponentsModal != null)
                {
                    _gettingOpponentsModal.SetupButtons(new List<ModalButton>() {
                        new ModalButton("Cancel", () => {
                            Singleton < ApiCaller >.Instance.StopAllCoroutines();
                            if (_isFirstOpponentRequest) {
                                Home();
                            }
                    }, true) });
                }
            }
        /// <summary>
        /// Opens the shop screen on the persistent canvas with currencies and content shown.
        /// </summary>
        public void ShowBonusShop()
        {
            Singleton<PersistentCanvas>.Instance.ShowCurrencies(true);
            Singleton<PersistentCanvas>.Instance.ShowContent(true);
            Singleton<PersistentCanvas>.Instance.ToggleScreen("shop");
        }

        /// <summary>
        /// Moves the runner straight to the end flag's position.
        /// </summary>
        public void GoToEndFlag()
        {
            runner.transform.position = endFlag.transform.position;
        }

        /// <summary>
        /// Sends the rating for this level and repaints the panel through UpdateLikePanel when the
        /// API calls back.
        /// </summary>
        public void LikeLevel(bool rating)
        {
            Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.LikeLevel(_level.uuid, rating, UpdateLikePanel));
        }

        /// <summary>
        /// Depends on child order: the first TextMeshProUGUI is the like label and the second is
        /// the dislike label. The chosen one gets the first color and the other gets the second.
        /// </summary>
        public void UpdateLikePanel(bool rating) {
            var childs = likePanel.GetComponentsInChildren<TextMeshProUGUI>().ToList();
            // like
            if(rating)
            {
                childs[0].color = new Color32(255, 195, 0, 255);
                childs[1].color = new Color32(223, 208, 159, 255);
            }
            else
            {
                // dislike
                childs[1].color = new Color32(255, 195, 0, 255);
                childs[0].color = new Color32(223, 208, 159, 255);
            }
        }
    }
}
