/*
 * Maps each character enum value to its lowercase name through one static dictionary, and each
 * name back to its value through another. The indexer throws KeyNotFoundException for a missing
 * key.
 */
using System.Collections.Generic;
using UnityEngine;

public class Characters {

    public static readonly Dictionary<CharacterType, string> CharactersNames = new Dictionary<CharacterType, string> {
        {CharacterType.CHARACTER_DUNDY, "dundy"},
        {CharacterType.CHARACTER_DODO, "dodo"},
        {CharacterType.CHARACTER_JUSTIN, "justin"},
        {CharacterType.CHARACTER_MARVIN, "marvin"}
    };

    /// <summary>
    /// Must stay the exact inverse of CharactersNames, so a new character goes into both.
    /// </summary>
    public static readonly Dictionary<string, CharacterType> CharactersValues = new Dictionary<string, CharacterType> {
        {"dundy", CharacterType.CHARACTER_DUNDY},
        {"dodo", CharacterType.CHARACTER_DODO},
        {"justin", CharacterType.CHARACTER_JUSTIN},
        {"marvin", CharacterType.CHARACTER_MARVIN}
    };
}
