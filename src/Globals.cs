/*
 * Process-wide static state shared across scenes and scripts. It covers session identity, player
 * progress, per-run rewards, audio switches, editor and camera settings, pet modifiers, and flags
 * one scene sets for the next to read. These are plain fields with no change notification, so any
 * reader sees whatever the last writer stored.
 */
using System;
using System.Collections.Generic;
using EvvoNex.Game;
using UnityEngine;

public class Globals
{
    public static int LevelNumber = 0;
    public static int nextGiftDelay = -1;
    public static int nextGiftCoins = 0;
    public static DateTime nextGiftReceived;
    public static List<BonusType> nextGiftBonuses = new List<BonusType>();
    public static List<Player> referredPlayers = new List<Player>();

    public static int stars = 0;
    public static int lastCompletedLevelNumber = 0;
    public static bool levelUp = false;
    public static bool levelPass = false;
    public static bool inContestMode = false;
    public static bool setBestContest = false;
    public static bool firstTry = true;
    public static bool goToNextLevel = false;
    public static Opponent replayOpponent = null;
    public static int GetScoreId = 0;
    /// <summary>
    /// Home toggles these and saves their inverse to PlayerPrefs; EndWorld reads soundOn only in
    /// its Start.
    /// </summary>
    public static bool soundOn = true;
    public static bool musicOn = true;

    public static Vector3 editorCameraPosition = Vector3.zero;
    public static string lastEditorLevel = String.Empty;
    public static float editorCameraZoom = 0f;
    public static Game game = null;
    /// <summary>
    /// EndWorld sets this on start and clears it past x 95 to hand the camera to its own tween.
    /// </summary>
    public static bool cameraFollowRunner = true;
    public static string token = String.Empty;
    public static string username = String.Empty;
    public static string public_id = String.Empty;
    public static string advertisingId;
    public static bool trackingEnabled;
    public static string force_download_message = null;
    public static string force_download_link = null;
    public static FakePlayer fakePlayer = null;
    public static bool isDevSceneActive = false;
    public static bool playTestMode = false;
    public static bool clearProgress = false;
    /// <summary>
    /// HitExitTrigger clears this when the animator leaves the state that behaviour is attached to.
    /// </summary>
    public static bool runnerHitState = false;
    public static string loadLevel = null;
    public static bool moreGroups = false;
    public static bool openCharacterSelector = false;
    public static GameState gameState;

    public static int earnedCoins = 0;
    public static int earnedStars = 0;
    public static int earnedXp = 0;
    public static int earnedStamina = 0;
    public static Profile profile = new Profile();
    public static float PetMaxSpeedBoost = 0;
    public static float PetMinSpeedBoost = 0;
    public static bool PetsOnGroundOnly = true;
    public static float PetFruitIncrement = 0;
    public static float PetFruitFactor = 0;
    public static Vector3 editorCharacterPosition;
    /// <summary>
    /// Nullable, so it can hold no value, which is distinct from 0.
    /// </summary>
    public static float? mapCameraY;
    /// <summary>
    /// Unlike the other lists, left null until something assigns it.
    /// </summary>
    public static List<Friend> friends;
}
