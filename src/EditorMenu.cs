/*
 * Handles tab switching in the level editor. It hides the old panel, shows the new one, swaps the
 * tab sprites and notifies the editor, and _currentTab is its only state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Editor = EvvoNex.Editor.Editor;

public class EditorMenu : MonoBehaviour {
    public GameObject[] tabs;
    public GameObject[] tabPanels;
    public Sprite activeTab;

    public Sprite inactiveTab;

    public Editor editor;

    private int _currentTab = 0;
    /// <summary>
    /// tabIndex must be a valid index into both tabs and tabPanels. When AutoSpawnItems is false,
    /// the first child button of the new panel is selected and clicked.
    /// </summary>
    public void switchTab(int tabIndex) {
        tabPanels[_currentTab].SetActive(false);
        tabs[_currentTab].GetComponent<Image>().sprite = inactiveTab;

        _currentTab = tabIndex;
        tabPanels[_currentTab].SetActive(true);
        tabs[_currentTab].GetComponent<Image>().sprite = activeTab;
        if (!editor.AutoSpawnItems) {
            var selectButton = tabPanels[_currentTab].GetComponentInChildren<Button>();
            EventSystem.current.SetSelectedGameObject(selectButton.gameObject);
            selectButton.onClick.Invoke();
        }

        editor.ButtonClicked();
    }

}
