/*
 * Runs the home screen. Start sets the camera distance from the screen aspect, then shows and
 * fills the shared persistent canvas menu. It also refreshes the profile display, checks the map
 * for the end of the world and initialises ads where supported. The sound and music buttons go
 * through swapButtonClicked, which flips the matching global flag, saves it and redraws both
 * button sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Home : MonoBehaviour
{
    public Button soundButton;
    public Button musicButton;
    public Sprite soundOnSprite;
    public Sprite soundOffSprite;
    public Sprite musicOnSprite;
    public Sprite musicOffSprite;

    public List<GameObject> menuButtons = new List<GameObject>();

    void UpdateButtonsSprite()
    {
        this.soundButton.image.sprite = Globals.soundOn ? this.soundOnSprite : soundOffSprite;
        this.musicButton.image.sprite = Globals.musicOn ? this.musicOnSprite : musicOffSprite;
    }

    public void swapButtonClicked(Button button)
    {
        if(button == this.soundButton)
        {
            Globals.soundOn = !Globals.soundOn;
            // Stored inverted, as 1 when turned off.
            PlayerPrefs.SetInt(PrefsKey.SoundDisabled, Globals.soundOn ? 0 : 1);
        }
        else if(button == this.musicButton)
        {
            Globals.musicOn = !Globals.musicOn;
            PlayerPrefs.SetInt(PrefsKey.MusicDisabled, Globals.musicOn ? 0 : 1);

            // Music reacts at once, while the sound flag only takes effect where other scripts
            // read it.
            if(Globals.musicOn){
                Singleton<PersistentCanvas>.Instance.PlayMusic();
            }else{
                Singleton<PersistentCanvas>.Instance.StopMusic();
            }
        }

        PlayerPrefs.Save();
        this.UpdateButtonsSprite();
    }

    public void OpenLink(string link)
    {
        Application.OpenURL(link);
    }

    public void Start()
    {
              // Defining min and max parameters
        float screen_ratio = (float)Screen.width / Screen.height;
        float min_width = 10 / 7.5f;
        float max_width = 16.24f / 7.5f;
        // InverseLerp clamps t to 0..1, so z stays between -55 and -35. A 4:3 screen (ratio 1.333)
        // gets t 0 and z -55, a 16.24:7.5 screen (about 2.165) gets t 1 and z -35, and ratios in
        // between are interpolated.
        float t = Mathf.InverseLerp(min_width, max_width, screen_ratio);
        float min_value = -35f;
        float max_value = -55f;
        float position_z = Mathf.LerpUnclamped(max_value, min_value, t);

        // Change the Z position of the camera in order to always cover the whole screen
        Vector3 currentPosition = Camera.main.transform.position;
        Camera.main.transform.position = new Vector3(currentPosition.x, currentPosition.y, position_z);

        Singleton<PersistentCanvas>.Instance.headerPanel.childAlignment = TextAnchor.MiddleCenter;
        Singleton<PersistentCanvas>.Instance.ShowMenu(true);
        Singleton<PersistentCanvas>.Instance.SetupMenu(this.menuButtons);
        Singleton<PersistentCanvas>.Instance.SetupCurrencies();
        Singleton<PersistentCanvas>.Instance.ShowCurrencies(true);
        Singleton<PersistentCanvas>.Instance.ShowContent(true);

        this.UpdateButtonsSprite();

        Singleton<PlayerProfileDisplay>.Instance.loadGame = false;
        Singleton<PlayerProfileDisplay>.Instance.RefreshDisplay();

        Singleton<Map>.Instance.CheckEndOfWorld();


        if (UnityEngine.Advertisements.Advertisement.isSupported)
        {
            UnityEngine.Advertisements.Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }
    }
}
