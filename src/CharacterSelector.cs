/*
 * Drives the character picker panel, with one toggle for each of four characters. Show clears
 * every toggle and reads the saved selection from PlayerPrefs as a CharacterType. It then maps
 * that type to a name and turns on the matching toggle, but only for a character the player
 * profile marks as unlocked. ChangeCharacter writes a new choice back to PlayerPrefs and refreshes
 * the map runner and the profile display.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelector : Singleton<CharacterSelector>
{
	public GameObject runner;
	public GameObject content;
	public Toggle dundy;
	public Toggle dodo;
	public Toggle justin;
	public Toggle marvin;

    public Map map;

    /// <summary>
    /// Name of the character currently saved as selected, from Character.CharactersNames;
    /// ChangeCharacter compares against it to skip repeat selections.
    /// </summary>
    private string prevCharacter;

	public void Hide()
	{
        content.SetActive(false);
    }

    public void Show()
    {
        content.SetActive(true);
        // Clears all toggles before one is set on, so a previous session's toggle does not stay on
        // beside the saved one.
        resetTabs();
        prevCharacter = Character.CharactersNames[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)];

        if (prevCharacter == "dundy")
            dundy.isOn = true;
        // This character has no unlock check and is always selectable.
        dundy.interactable = true;
        if (Globals.profile.characters[CharacterType.CHARACTER_DODO].isUnlocked)
        {
            if (prevCharacter == "dodo")
                dodo.isOn = true;
            dodo.interactable = true;
            // Passing true also finds the Button when its object is inactive, which it is after a
            // previous Show for an unlocked character. The Button is shown only while the
            // character is locked.
            dodo.GetComponentInChildren<Button>(true).gameObject.SetActive(false);
        }
        else
        {
            dodo.interactable = false;
            dodo.GetComponentInChildren<Button>(true).gameObject.SetActive(true);
        }
        if (Globals.profile.characters[CharacterType.CHARACTER_JUSTIN].isUnlocked)
        {
            if (prevCharacter == "justin")
                justin.isOn = true;
            justin.interactable = true;
            justin.GetComponentInChildren<Button>(true).gameObject.SetActive(false);
        }
        else
        {
            justin.interactable = false;
            justin.GetComponentInChildren<Button>(true).gameObject.SetActive(true);
        }
        if (Globals.profile.characters[CharacterType.CHARACTER_MARVIN].isUnlocked)
        {
            if (prevCharacter == "marvin")
                marvin.isOn = true;
            marvin.interactable = true;
            marvin.GetComponentInChildren<Button>(true).gameObject.SetActive(false);
        }
        else
        {
            marvin.interactable = false;
            marvin.GetComponentInChildren<Button>(true).gameObject.SetActive(true);
        }
    }

	public void ChangeCharacter(string characterName)
	{	
        if (characterName != prevCharacter)
        {
            prevCharacter = characterName;
            // Converts the name back to its CharacterType through Character.CharactersTypes before
            // storing it, so the name must be a key there.
            PlayerPrefs.SetInt(PrefsKey.SelectedCharacter, (int)Character.CharactersTypes[prevCharacter]);
            map.ChangeRunnerAnimator();
            PlayerProfileDisplay.Instance.RefreshDisplay();
        }
    }

    private void resetTabs()
    {
        dodo.isOn = false;
        dundy.isOn = false;
        justin.isOn = false;
        marvin.isOn = false;
    }

    public void ShopCharacterShop()
    {
        PersistentCanvas.Instance.ShowShop(2);
    }
}
