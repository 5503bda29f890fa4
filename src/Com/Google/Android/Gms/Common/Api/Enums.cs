/// <summary>
/// Shared game enums for play mode, bonuses, level assignment, characters, level state, enemy
/// facing and runner state, plus two result-callback interfaces in their own namespace.
/// </summary>
public enum GameState
{
    IN_EDITOR,
    IN_TUTORIAL,
    IN_CAMPAIGN,
    IN_TEST,
    IN_REPLAY,
    IN_COMMUNITY,
    GS_CHARACTER
}

public enum BonusType
{
    BONUS_NONE,
    BONUS_INVINCIBLE,
    BONUS_MAGNET,
    BONUS_CAPE,
    BONUS_CHILI
}

public enum AssignementState
{
    ALL,
    TUTORIAL,
    CAMPAIGN,
    UNASSIGNED
}

public enum CharacterType
{
    CHARACTER_DUNDY,
    CHARACTER_DODO,
    CHARACTER_JUSTIN,
    CHARACTER_MARVIN
}

public enum LevelState
{
    PUBLISHED,
    DRAFT,
    DELETED,
    NEEDS_REWORK
}

public enum StegoDirection
{
    /// <summary>
    /// These values act as signs: Stego multiplies speed by them and turns around by negating them.
    /// </summary>
    RIGHT = 1,
    LEFT = -1
}

public enum RunnerState
{
    READY,
    STOPPED,
    RUNNING,
    STOPPING
}

namespace Com.Google.Android.Gms.Common.Api
{
    public interface Result
    {
        Status getStatus();    
    }

    public interface ResultCallback<R> where R : Result
    {
        void onResult(R arg_Result_1);
    }
}
