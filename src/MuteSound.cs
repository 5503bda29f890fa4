/*
 * Stops this object's audio whenever the object is enabled while global sound is off.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class MuteSound : MonoBehaviour
{
    void OnEnable()
    {
        AudioSource audio = GetComponent<AudioSource>();
        if (!Globals.soundOn)
        {
            audio.Stop();
        }
    }

}
