/*
 * Profile state for one playable character, with two-way name/type lookups that are inverses of
 * each other. Creating a Character also loads its head sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class Character {
    public CharacterType type;
    public bool isUnlocked;
    public int level;
    public int stamina;

    public static readonly Dictionary<CharacterType, string> CharactersNames = new Dictionary<CharacterType, string>() {
        { CharacterType.CHARACTER_DUNDY, "dundy" },
        { CharacterType.CHARACTER_DODO, "dodo" },
        { CharacterType.CHARACTER_JUSTIN, "justin" },
        { CharacterType.CHARACTER_MARVIN, "marvin" }
    };

    public static readonly Dictionary<string, CharacterType> CharactersTypes = new Dictionary<string, CharacterType>()
    {
        { "dundy", CharacterType.CHARACTER_DUNDY },
        { "dodo", CharacterType.CHARACTER_DODO },
        { "justin", CharacterType.CHARACTER_JUSTIN },
        { "marvin", CharacterType.CHARACTER_MARVIN }
    };

    /// <summary>
    /// Five fill values from 0 to 1, the same as the table in Bonuses.
    /// </summary>
    public static float[] CHARGES_FILL_VALUES = new float[] { 0.0f, 0.28f, 0.50f, 0.72f, 1.0f };
    public Sprite characterHead;
    
    public Character(CharacterType type) {
        this.type = type;
        // The path is built from the lowercase name, for example dodo loads
        // "characters/dodo_head". A type with no entry in CharactersNames throws here. If no
        // sprite exists at that path, characterHead ends up null.
        this.characterHead = Resources.Load<Sprite>("characters/" + CharactersNames[type] + "_head");
    }

    /// <summary>
    /// Replaces all three fields at once; callers pass every value.
    /// </summary>
    public void Update(bool isUnlocked, int level, int stamina) {
        this.isUnlocked = isUnlocked;
        this.level = level;
        this.stamina = stamina;
    }
}
