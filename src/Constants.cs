/*
 * Gathers the game's tuning numbers and shared settings in one static class. Most are compile-time
 * constants, but a few are static fields that can change at runtime, and every reader sees the
 * current value.
 */
using UnityEngine;

public static class Constants {
    public const float CURRENCEY_INCREMENT_TIME = 1f;

    public const float GAME_UNIT_SIZE = 1.024f;
    /// <summary>
    /// Exactly half of GAME_UNIT_SIZE, so two snap steps span one game unit.
    /// </summary>
    public const float SNAP_GRID_SIZE = 0.512f;

    public const int LEVEL_DEFAULT_LENGTH = 50;
    public const float MIN_LEVEL_LENGTH = 5f;
    public const int INITIAL_SYNC_TIMESTAMP = 1534506246;

    /// <summary>
    /// EditorScreenshotController.TakeScreenshot passes these as the capture width and height,
    /// which together make a 3:1 frame.
    /// </summary>
    public const int SCREENSHOT_WIDTH = 600;
    public const int SCREENSHOT_HEIGHT = 200;

    public const int MODAL_DEFAULT_WIDTH = 940;

    public const int MODAL_DEFAULT_HEIGHT = 570;

    public const float ASPECT_RATIO_195_9 = 2.1653333f;

    /// <summary>
    /// Four divided by three, rounded to float precision.
    /// </summary>
    public const float ASPECT_RATIO_4_3 = 1.3333334f;

    /// <summary>
    /// Static and mutable rather than const, so one value is shared across the whole process and
    /// can change during play.
    /// </summary>
    public static int FINGER_ID;
    public static int VOLCANO_REQUIRED_STARS = 100;

    #region EDITOR
    public const float FRUIT_FACTOR  = 0.2f;
    public const float FRUIT_INCREMENT = 0.01f;
    #endregion

    #region RUNNER

    public const float RUNNER_MAX_SPEED = 20f;
    /// <summary>
    /// With RUNNER_MAX_SPEED this gives a speed range from 7 to 20.
    /// </summary>
    public const float RUNNER_MIN_SPEED = 7f;

    public const float PODIUM_JUMPING_TIME = 1f;
    public const float RUNNER_SPOPPING_TIME = 0.5f;

    public const float RUNNER_RUNNING_ENERGY_LOSS_FACTOR = 0.00875f;
    /// <summary>
    /// Exactly twice the running factor (0.0175 = 2 × 0.00875).
    /// </summary>
    public const float RUNNER_JUMPING_ENERGY_LOSS_FACTOR = 0.0175f;

    public const float RUNNER_CHILI_SPEED_FACTOR = 1.2f;

    public const float RUNNER_CAPE_ENERGY_DIVIDER = 15f;
    public const float RUNNER_SAND_ENERGY_DIVIDER = 2f;

    public const float RUNNER_JUMPING_TIME_DELTA_FACTOR = 2f;

    public const float RUNNER_FLYING_TIME_DELTA_FACTOR = 1.5f;
    public const float RUNNER_FLYING_FORCE_DELTA_FACTOR = 3f;

    public const float RUNNER_FLYING_FORCE_ADDED = 40f;

    public const float RUNNER_FLYING_MIN_ANGLES = -10f;
    public const float RUNNER_FLYING_MAX_ANGLES = 25f;

    public const float RUNNER_ENEMY_HIT_ENERGY_DIVIDER = 1.3f;
    public const float RUNNER_ENEMY_HIT_X_VEL_DIVIDER = 2f;
    public const float RUNNER_ENEMY_HIT_FORCE = 16f;

    public const float RUNNER_CAPE_VERTICAL_SPEED = 12f;

    public const float RUNNER_JUMP_VERTICAL_SPEED = 15f;

    public const float BUMPER_JUMP_VERTICAL_SPEED = 33;
    public const float BUMPER_SPEED = 25f;
    public const float BUMPER_FORCE = 120f;
    public const float BUMPER_DURATION = 0.3f;

    /// <summary>
    /// Like MAX_BONUS_DURATION and EDITOR_Y_MAX_POSITION, these are static fields rather than
    /// const, so their values can be adjusted at runtime.
    /// </summary>
    public static float CAPE_SENSITIVITY = 4.0f;
    public static float MAGNET_FORCE = 4.0f;
    public static float MAGNET_DISTANCE = 9.0f;

    public const int REFERRAL_CODE_MIN_LENGTH = 5;

    public const float RUNNER_SPRITE_BOUNDS = 1.5f;

    public const float GHOST_ALPHA_END = 0.6f;
    /// <summary>
    /// Fruit.EatMe uses this as the alpha of the juice particle colour.
    /// </summary>
    public const float GHOST_ALPHA_HIGH = 0.4f;
    public const float GHOST_ALPHA_LOW = 0.2f;
    public const float LOW_ENERGY = 0.3f;

    public const float GROUND_POSITION = 0.15f;

    public const float ENEMY_START_DISTANCE = 24.0f;

    public const float STEGO_SPEED = 2.0f;
    public const float BIRD_SPEED = 2.2f;

    public static float MAX_BONUS_DURATION = 5;
    #endregion

    #region EDITOR

    public static float EDITOR_Y_MAX_POSITION = 300;
    
    #endregion
}
