/*
 * Plain data for a friend: name, public id, progression, character.
 */
using UnityEngine;

public class Friend {
    public string Username;
    public string PublicId;
    public int Progression;
    public CharacterType SelectedCharacter;
}
