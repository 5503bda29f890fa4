/*
 * Coroutines that ramp an AudioSource's volume linearly over a given time. A fade-out stops the
 * source at the end, and a fade-in starts it playing first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AudioFade
{   
    public static IEnumerator FadeOut(AudioSource audioSource, float FadeTime)
    {
        float startVolume = audioSource.volume;

        while (audioSource.volume > 0)
        {
            // The step is proportional to frame time, so a start volume of 1 with a fade time of 2
            // drops by 0.5 per second.
            audioSource.volume -= startVolume * Time.deltaTime / FadeTime;
            yield return null;
        }

        audioSource.Stop();
        audioSource.volume = startVolume;
    }

    public static IEnumerator FadeIn(AudioSource audioSource, float FadeTime)
    {
        float startVolume = audioSource.volume;
        audioSource.volume = 0;
        audioSource.Play();

        while (audioSource.volume < startVolume)
        {
            audioSource.volume += startVolume * Time.deltaTime / FadeTime;
            yield return null;
        }

        audioSource.volume = startVolume;
    }
}
