/*
 * Per-bonus profile state (unlock flag, level, stock), together with shared lookup tables keyed by
 * bonus type. BonusesNames gives capitalised names, which the selector matches against button
 * tags. BonusesTypes maps lowercase strings to types and has no entry for BONUS_NONE.
 */
using System.Collections.Generic;

public class Bonuses {
    public BonusType type;
    public bool isUnlocked;
    public int stock;
    public int level = 1;

    public static readonly Dictionary<BonusType, string> BonusesNames = new Dictionary<BonusType, string>() {
        { BonusType.BONUS_CHILI, "Chili" },
        { BonusType.BONUS_INVINCIBLE, "Invincible" },
        { BonusType.BONUS_MAGNET, "Magnet" },
        { BonusType.BONUS_CAPE, "Cape" },
        { BonusType.BONUS_NONE, "None" }
    };

    public static readonly Dictionary<string, BonusType> BonusesTypes = new Dictionary<string, BonusType>() {
        { "chili", BonusType.BONUS_CHILI },
        { "invincible", BonusType.BONUS_INVINCIBLE },
        { "magnet", BonusType.BONUS_MAGNET },
        { "cape", BonusType.BONUS_CAPE }
    };

    /// <summary>
    /// Durations per bonus type. BONUS_NONE has no entry, so looking it up throws.
    /// </summary>
    public static readonly Dictionary<BonusType, float> BonusesDurationLength = new Dictionary<BonusType, float>() {
        { BonusType.BONUS_CHILI, 20f },
        { BonusType.BONUS_INVINCIBLE, 22f },
        { BonusType.BONUS_MAGNET, 30f },
        { BonusType.BONUS_CAPE, 25f }
    };

    public static readonly Dictionary<BonusType, int> BonusesCharges = new Dictionary<BonusType, int>() {
        { BonusType.BONUS_CHILI, 4 },
        { BonusType.BONUS_INVINCIBLE, 4 },
        { BonusType.BONUS_MAGNET, 4 },
        { BonusType.BONUS_CAPE, 4 }
    };

    /// <summary>
    /// Five values rising from 0 to 1. With four charges per bonus in BonusesCharges, each charge
    /// count from 0 to 4 has one entry.
    /// </summary>
    public static float[] CHARGES_FILL_VALUES = new float[] { 0.0f, 0.28f, 0.50f, 0.72f, 1.0f };

    public Bonuses(BonusType type) {
        this.type = type;
    }

    /// <summary>
    /// Overwrites all three fields together, so callers must pass the current values even for
    /// fields that have not changed.
    /// </summary>
    public void Update(bool isUnlocked, int level, int stock) {
        this.isUnlocked = isUnlocked;
        this.level = level;
        this.stock = stock;
    }
}
