/*
 * A lazily created sound player. The first Instance access builds a new GameObject that holds the
 * manager and one AudioSource loaded with the button clip.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager soundManager = null;
    private static AudioSource _buttonClickedSource;

    public static SoundManager Instance
    {
        get
        {
            if (soundManager == null)
            {
                GameObject managerObject = new GameObject();

                soundManager = managerObject.AddComponent<SoundManager>();

                _buttonClickedSource = managerObject.AddComponent(typeof(AudioSource)) as AudioSource;

                _buttonClickedSource.clip = Resources.Load<AudioClip>("sounds/button");
                _buttonClickedSource.playOnAwake = false;
            }

            return soundManager;
        }
    }

    public void PlayButtonClicked()
    {
        if (Globals.soundOn)
        {
            // Both methods share that one source and do nothing while sound is off; PlayOneShot
            // lets other clips overlap the button clip.
            _buttonClickedSource.Play();
        }
    }

    public void PlaySound(AudioClip sound)
    {
        if (Globals.soundOn)
        {
            _buttonClickedSource.PlayOneShot(sound);
        }
    }
}
