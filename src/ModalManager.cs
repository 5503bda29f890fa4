/*
 * Creates modal windows from a prefab under the main canvas and tracks the open ones in a static
 * list. Every NewModal variant calls CreateModal to instantiate and register the window, then
 * calls ModalWindow.Init to set its text, buttons and size. CloseModal and CloseAllModal remove
 * windows from the list and destroy them. isModalOpen also prunes windows that were destroyed some
 * other way.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Describes one button: its label, an optional click action, and whether clicking also closes the
/// modal, which is true by default.
/// </summary>
public struct ModalButton
{
    public string text;
    public UnityEngine.Events.UnityAction action;
    public bool close;

    public ModalButton(string text, UnityEngine.Events.UnityAction action = null, bool close = true)
    {
        this.text = text;
        this.action = action;
        this.close = close;
    }
}

public class ModalManager : ScriptableObject
{
    static ModalManager modalManager;
    /// <summary>
    /// Destroyed GameObjects compare equal to null in Unity, so modals destroyed without CloseModal
    /// are dropped here before the check.
    /// </summary>
    public static bool isModalOpen
    {
        get {
            _openModals.RemoveAll(item => {
                return item == null;
            });
            return _openModals.Any();
        }
    }

    public static void CloseAllModal() {
        foreach (GameObject modal in _openModals)
        {
            Destroy(modal);
        }
        _openModals.Clear();
            
    }

    public static void CloseModal(GameObject modal) {
        _openModals.Remove(modal);
        Destroy(modal);
    }

    /// <summary>
    /// Creates the single instance on first use; the open-modal list is static, so it is shared
    /// regardless of instance.
    /// </summary>
    public static ModalManager Instance()
    {
        if (!modalManager)
        {
            modalManager = ScriptableObject.CreateInstance<ModalManager>();
        }
        return modalManager;
    }

    /// <summary>
    /// Returns null and logs an error when MainCanvasController has no Canvas; every caller passes
    /// that null on. The first Button in the prefab is treated as the exit button and is hidden
    /// unless exitButton is set.
    /// </summary>
    private GameObject CreateModal(bool displayOverlay = true, bool exitButton = false)
    {
        Canvas canvas = MainCanvasController.Instance.GetComponent<Canvas>();
        if (!canvas)
        {
            Debug.LogError("No canvas found in the current scene");
            return null;
        }

        GameObject instance = Instantiate(Resources.Load("prefabs/ModalWindow") as GameObject, Vector3.zero, Quaternion.identity);
        // worldPositionStays false keeps the prefab's local layout relative to the canvas.
        instance.transform.SetParent(canvas.transform, false);
        instance.GetComponent<Image>().enabled = displayOverlay;
        instance.GetComponentInChildren<Button>().gameObject.SetActive(exitButton);
        _openModals.Add(instance);
        return instance;
    }

    public ModalWindow NewModal(string text, List<ModalButton> buttons, float width = Constants.MODAL_DEFAULT_WIDTH, float height = Constants.MODAL_DEFAULT_HEIGHT, float yPercent = 50, bool overlay = true, bool positionTop = false)
    {
        GameObject modal = CreateModal(overlay);
        if (modal != null) return modal.GetComponent<ModalWindow>().Init(text, buttons, width, height, positionTop);
        return null;
    }

    public ModalWindow NewModal(string text, ModalButton button, float width = Constants.MODAL_DEFAULT_WIDTH, float height = Constants.MODAL_DEFAULT_HEIGHT, bool overlay = true)
    {
        GameObject modal = CreateModal(overlay);
        if (modal != null) return modal.GetComponent<ModalWindow>().Init(text, new List<ModalButton> { button }, width, height);
        return null;
    }
 
    /// <summary>
    /// Text-only notice with a single closing OK button; unlike the other overloads, it has no
    /// overlay by default.
    /// </summary>
    public ModalWindow NewModal(string text, float width = Constants.MODAL_DEFAULT_WIDTH, float height = Constants.MODAL_DEFAULT_HEIGHT, bool overlay = false)
    {
        GameObject modal = CreateModal(overlay);
        if (modal != null) return modal.GetComponent<ModalWindow>().Init(text, new List<ModalButton>{new ModalButton("OK")}, width, height);
        return null;
    }

    /// <summary>
    /// Turns on the input field before Init, because Init checks whether that field is active to
    /// make the first button the submit button.
    /// </summary>
    public ModalWindow NewInputModal(string text, UnityEngine.Events.UnityAction<string> inputCallback, string placeholder = "", string initialValue = "", bool overlay = false, bool exitButton = false, int minCharacters = 0, int maxCharacters = 0, float width = Constants.MODAL_DEFAULT_WIDTH, float height = Constants.MODAL_DEFAULT_HEIGHT)
    {
        GameObject modal = CreateModal(overlay, exitButton);
        if (modal != null)
        {
            ModalWindow modalWindow = modal.GetComponent<ModalWindow>();
            modalWindow.inputField.gameObject.SetActive(true);
            modalWindow.inputField.ActivateInputField();
            modalWindow.inputCallback = inputCallback;

            // Empty strings keep the prefab's own text and placeholder.
            if (initialValue != string.Empty)
            {
                modalWindow.inputField.text = initialValue;
            }

            if (placeholder != string.Empty)
            {
                modalWindow.inputField.placeholder.GetComponent<Text>().text = placeholder;
            }

            // A maxCharacters of 0 sets Unity's character limit to 0, which means no limit.
            modalWindow.inputField.characterLimit = maxCharacters;
            modalWindow.Init(text, new List<ModalButton> { new ModalButton("OK") }, width, height);
            return modalWindow;
        }
        return null;
    }

    /// <summary>
    /// Sets empty text through Init, then InitChild hides the text label and puts child first in
    /// the container.
    /// </summary>
    public ModalWindow NewModal(GameObject child, List<ModalButton> buttons, float width = Constants.MODAL_DEFAULT_WIDTH, float height = Constants.MODAL_DEFAULT_HEIGHT)
    {
        GameObject modal = CreateModal();
        if (modal != null)
        {
            ModalWindow modalWindow = modal.GetComponent<ModalWindow>();
            modalWindow.Init(string.Empty, buttons, width, height)
                .InitChild(child);
            return modalWindow;
        }
        return null;
    }

    private static List<GameObject> _openModals = new List<GameObject>();
}
