/*
 * Drives one modal window instance: its text or child content, a row of buttons cloned from a
 * template, an optional input field, and the window's size and position. ModalManager creates it
 * and calls Init; closing goes back through ModalManager so that its open list stays current. In
 * input mode, the first button acts as the submit button and stays disabled until the text is long
 * enough.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

public class ModalWindow : MonoBehaviour
{
    public GameObject window;
    public GameObject container;
    public Button buttonTemplate;
    public TextMeshProUGUI content;
    public InputField inputField;
    public UnityAction<string> inputCallback;

    private AudioSource _source;
    private List<Button> _buttons;
    private SoundManager _soundManager;

    /// <summary>
    /// Adds an AudioSource at runtime with the button sound loaded and caches the SoundManager used
    /// by every button click.
    /// </summary>
    public void Awake()
    {
        _source =gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        _source.clip = Resources.Load<AudioClip>("sounds/button");
        _buttons = new List<Button>();
        _soundManager = SoundManager.Instance;
    }

    /// <summary>
    /// Enables submit only from two characters on, e.g. "a" keeps it disabled and "ab" enables it;
    /// this relies on SetupButtons having built at least one button.
    /// </summary>
    public void InputValueChanged()
    {
        _buttons[0].interactable = inputField.text.Length > 1;
    }

    void SubmitInput()
    {
        inputCallback.Invoke(inputField.text);
    }

    /// <summary>
    /// Goes through ModalManager so that the modal also leaves the open-modal list.
    /// </summary>
    public void Close()
    {
        ModalManager.CloseModal(gameObject);
    }

    public ModalWindow InitChild(GameObject child)
    {
        content.gameObject.SetActive(false);
        child.transform.SetParent(container.transform, false);
        child.transform.SetAsFirstSibling();
        return this;
    }

    public ModalWindow SetupText(string text)
    {
        content.text = text;
        return this;
    }

    /// <summary>
    /// Buttons from an earlier call are only hidden, not destroyed, and leave _buttons, so
    /// _buttons[0] is this call's first button.
    /// </summary>
    public ModalWindow SetupButtons(List<ModalButton> buttons)
    {
        foreach (Button existingButton in _buttons)
        {
            existingButton.gameObject.SetActive(false);
        }
        _buttons.Clear();

        buttonTemplate.gameObject.SetActive(false);

        foreach (ModalButton item in buttons)
        {
            // Each button is a clone placed next to the template, while the template itself stays
            // hidden.
            Button button = Instantiate(buttonTemplate, Vector3.zero, Quaternion.identity);
            button.gameObject.SetActive(true);

            button.transform.SetParent(buttonTemplate.transform.parent, false);
            _buttons.Add(button);
            button.GetComponentInChildren<TextMeshProUGUI>().text = item.text;

            button.onClick.RemoveAllListeners();

            if (item.action != null)
                button.onClick.AddListener(item.action);
            if (item.close)
                button.onClick.AddListener(Close);

            button.onClick.AddListener(_soundManager.PlayButtonClicked);
        }

        return this;
    }

    /// <summary>
    /// SetupButtons must run before the input check below, because that check wires _buttons[0].
    /// </summary>
    public ModalWindow Init(string text, List<ModalButton> buttons, float width, float height, bool positionTop = false)
    {
        SetupText(text);
        SetupButtons(buttons);

        RectTransform rectTransform = window.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(width, height);

        if (inputField.gameObject.activeSelf)
        {
            // SubmitInput is added to the button's listeners, so the callback runs when the button
            // is clicked, even though OK also has Close attached; Destroy only takes effect at the
            // end of the frame.
            _buttons[0].interactable = false;
            _buttons[0].onClick.AddListener(SubmitInput);
            TouchScreenKeyboard.hideInput = true;
            positionTop = true;
        }

        if (positionTop)
        {
            // Moves the window to 50 pixels below the top of the screen and keeps its x,
            // presumably to keep it above the on-screen keyboard.
            rectTransform.transform.position = new Vector3(rectTransform.transform.position.x, Screen.height - 50, 0);
        }

        return this;
    }
}
