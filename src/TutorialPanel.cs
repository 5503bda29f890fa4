/*
 * A tutorial overlay that steps through a list of image indices, one per mouse release, and logs a
 * GameAnalytics design event for each panel. After the last panel it hides itself and, in a
 * campaign, activates the opponents if they are not set up yet.
 */
using UnityEngine;

using UnityEngine.UI;

using GameAnalyticsSDK;

using EvvoNex.Editor;
using EvvoNex.Game;


public class TutorialPanel : MonoBehaviour
{
    public Image tutoImage;
    public Sprite[] tutorialImages;

    public Game game;
    
    private int[] _imagesList;
    private int _currentIndex;

    public void Init(int[] imagesList)
    {
        _imagesList = imagesList;
        SetupImage();
    }

    private void OnEnable()
    {
        _currentIndex = 0;
    }

    private void SetupImage()
    {
        int index = _imagesList[_currentIndex];
        // An index beyond the sprite array leaves the previous sprite showing.
        if (index < tutorialImages.Length)
        {
            tutoImage.sprite = tutorialImages[index];
        }
    }


    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            // With no tutorials completed and the first panel showing, this gives
            // "TutorialPanel:Tutorial_0001:Panel_0".
            string design = "TutorialPanel:Tutorial_" + (Tutorials.CurrentTutorialIndex() + 1).ToString().PadLeft(4, '0') + ":Panel_" + _currentIndex;
            Debug.Log(design);
            GameAnalytics.NewDesignEvent(design);
            _currentIndex++;
            if (_currentIndex == _imagesList.Length)
            {
                gameObject.SetActive(false);
                if (Globals.gameState == GameState.IN_CAMPAIGN && !game.areOpponentsSetup)
                {
                    game.ActivateOpponents();
                }
            } else {
                SetupImage();
            }
        }
    }
  }
