/*
 * Plays a sound when a UI selectable is clicked. It uses the assigned clip if there is one, and
 * otherwise the SoundManager's default button sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class ClicSound : MonoBehaviour, IPointerClickHandler {

    private SoundManager _soundManager;

    public AudioClip sound;

    private void Awake() {
        // SoundManager.Instance is cached in Awake, so a click uses whichever instance existed at
        // that moment.
        _soundManager = SoundManager.Instance;
    }

    public void OnPointerClick(PointerEventData pointerEventData) {
        if (sound == null) {
            _soundManager.PlayButtonClicked();
        } else {
            _soundManager.PlaySound(sound);
        }
    }
}
