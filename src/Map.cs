/*
 * Drives the campaign map. Start unlocks level buttons up to the first level without stars, places
 * the runner and camera, and may walk the runner onward or to the end gate. Update turns presses
 * on level buttons into a scale-up and, on release, a level modal. Indexes mix bases: levels[n] is
 * the button after level n, and MoveRunnerTo(n) walks there before TargetReached(n + 1) reacts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using EvvoNex.Utils;
using TMPro;

public class Map : Singleton<Map>
{
  public Transform[] levelsPath;
  public GameObject[] levels;
  public GameObject levelModal;
  public GameObject mapCharacter;
  public GameObject mapCharacterPrefab;
  public CharacterSelector characterSelector;
  public Sprite[] iconImages;
  public Gate gate;

  private List<GameObject> _friends = new List<GameObject>();

  private GameObject buttonClicked;
  private GameObject _levelSelectionModal;
  private SoundManager _soundManager;
  private TouchScroll _touchScroll;

  private int lastLevelWithStarsIndex;
  private float initialScale;
  private float clickScale = 4.0f;
  public int characterSpeed;

  public static string[] jungle_levels
  {
    // Fetched from the levels manager on each access, including every loop test below.
    get => Singleton<LevelsManager>.Instance.GetLevelListArray("jungle");
  }

  void OnDrawGizmos()
  {
    iTween.DrawPathGizmos(levelsPath, Color.blue);
  }

  void Start()
  {
    Input.simulateMouseWithTouches = true;
    _touchScroll = Camera.main.GetComponent<TouchScroll>();
    _soundManager = SoundManager.Instance;

    Globals.stars = Singleton<LevelsManager>.Instance.GetStarsCount();

    Dictionary<string, int> levelIcons = Singleton<LevelsManager>.Instance.GetLevelWithIcons();
    Dictionary<string, int> levelStars = Singleton<LevelsManager>.Instance.GetLevelStars();
    int endIndex = 0;
    // Every button reached is unlocked, including the first one without stars, because the break
    // follows its Init. Example: stars on levels 1 to 3 unlock buttons 1 to 4 and set
    // lastLevelWithStarsIndex to 3 and endIndex to 2.
    for (int i = 0; i < levels.Length && i < jungle_levels.Length; i++)
    {
      int levelNumber = i + 1;

      string levelUuid = jungle_levels[i];

      int starsOnLatestLevel = levelStars.ContainsKey(levelUuid) ? levelStars[levelUuid] : 0;
      int levelIcon = levelIcons.ContainsKey(levelUuid) ? levelIcons[levelUuid] : 0;

      levels[i].GetComponent<LevelButton>().Init(levelNumber, levelUuid, starsOnLatestLevel, true, iconImages[levelIcon]);
      if (starsOnLatestLevel > 0 || Globals.levelPass)
      {
        lastLevelWithStarsIndex = levelNumber;
      }
      else
      {
        break;
      }
      endIndex = i;
    }
    // The runner normally stands on levels[lastLevelWithStarsIndex], the next level to play. It
    // starts one button back when about to walk forward, or when every jungle level is done but
    // the stars or end cut scene are still pending.
    int currentLevelIndex = (Globals.goToNextLevel || (lastLevelWithStarsIndex == jungle_levels.Length && Globals.stars < Constants.VOLCANO_REQUIRED_STARS) || (lastLevelWithStarsIndex == jungle_levels.Length && PlayerPrefs.GetInt(PrefsKey.EndCutSceneShown) == 0)) ? lastLevelWithStarsIndex - 1 : lastLevelWithStarsIndex;

    mapCharacter.transform.position = levels[currentLevelIndex].transform.position;
    // Facing is chosen by comparing with the following button's x.
    mapCharacter.GetComponentInChildren<SpriteRenderer>().flipX = levels[currentLevelIndex].transform.position.x < levels[currentLevelIndex + 1].transform.position.x;
    mapCharacter.GetComponentInChildren<TextMeshPro>().text = Globals.username;
    // Buttons past the loop keep their prefab lock state but still get icons.
    for (int i = endIndex; i < jungle_levels.Length; i++)
    {
      string levelUuid = jungle_levels[i];
      int levelIcon = levelIcons.ContainsKey(levelUuid) ? levelIcons[levelUuid] : 0;
      levels[i].GetComponent<LevelButton>().icon.sprite = iconImages[levelIcon];
    }

    // Keep state in case of replay
    Globals.gameState = GameState.IN_CAMPAIGN;

    // We want more Y when tablet in horizontal
    // in that case aspect is 4:3 or 16:10 (between 1.3 and 1.6)
    float aspect = (float)Screen.width / Screen.height;
    // t is 0 at 4:3 and 1 at 16:9, and z moves from -42 toward the current z, extrapolating past
    // either end. Example: 16:10 gives t = 0.6.
    float t = Mathf.InverseLerp(4.0f / 3.0f, 16.0f / 9.0f, aspect);
    Vector3 camera_position = Camera.main.transform.position;
    float newz = Mathf.LerpUnclamped(-42, camera_position.z, t);
    camera_position.z = newz;

    if (Globals.mapCameraY.HasValue)
    {
      camera_position.y = Globals.mapCameraY.Value;
    }
    else
    {
      camera_position.y = mapCharacter.transform.position.y - 10;
    }
    Camera.main.transform.position = camera_position;

    ChangeRunnerAnimator();
    // Runs before the next-level check: if it starts the end walk, MoveRunnerTo clears
    // Globals.goToNextLevel, so no second walk starts below.
    CheckEndOfWorld();

    if (Globals.goToNextLevel && levels[lastLevelWithStarsIndex].activeSelf)
    {
      MoveRunnerTo(lastLevelWithStarsIndex, 2f);
    }
    else
    {
      Globals.goToNextLevel = false;
    }

    if (Globals.friends != null)
    {
      DisplayFriends();
    }

    if (Globals.openCharacterSelector)
    {
      characterSelector.Show();
      Globals.openCharacterSelector = false;
    }
  }

  public void CheckEndOfWorld()
  {
    if (Globals.stars >= Constants.VOLCANO_REQUIRED_STARS)
    {
      gate.required_text.active = false;
      // Reached only when every jungle level has stars, so levels[jungle_levels.Length] is the
      // position past the last level.
      if (lastLevelWithStarsIndex == jungle_levels.Length)
      {
        if (PlayerPrefs.GetInt(PrefsKey.EndCutSceneShown) == 0)
        {
          gate.animator.enabled = true;
          // The first visit walks the runner to the gate, and TargetReached then records the cut
          // scene and loads the end scene.
          MoveRunnerTo(lastLevelWithStarsIndex, 3f);
          Vector3 camera_position = Camera.main.transform.position;
          camera_position.y = mapCharacter.transform.position.y - 10;
          Globals.mapCameraY = camera_position.y;
          Camera.main.transform.position = camera_position;
        }
        else
        {
          mapCharacter.transform.position = levels[lastLevelWithStarsIndex].transform.position;
          mapCharacter.GetComponentInChildren<SpriteRenderer>().flipX = levels[lastLevelWithStarsIndex].transform.position.x < levels[lastLevelWithStarsIndex + 1].transform.position.x;
          gate.comingSoon.active = true;
          gate.animator.enabled = true;
          // Later visits show comingSoon and skip the walk, and speed 1000 finishes the gate
          // animation almost at once.
          gate.animator.speed = 1000f;
        }

      }
    }
  }

  private void DisplayFriends()
  {
    foreach(Friend friend in Globals.friends)
    {
      // Friends at the player's own progress are skipped; the others get a ghost at
      // levels[Progression], the same convention as the runner.
      if(friend.Progression == lastLevelWithStarsIndex)
      {
        continue;
      }
      GameObject go = Instantiate(mapCharacterPrefab);
      go.transform.position = levels[friend.Progression].transform.position;
      go.GetComponentInChildren<Animator>().runtimeAnimatorController = Resources.Load("AnimatorController/ghost/" + Character.CharactersNames[friend.SelectedCharacter] + "_ghost") as RuntimeAnimatorController;
      go.GetComponentInChildren<TextMeshPro>(true).gameObject.SetActive(true);
      go.GetComponentInChildren<TextMeshPro>().text = friend.Username;
      _friends.Add(go);
    }
  }

  void Update()
  {
    // Map input is handled only while no level modal is open, and scrolling is re-enabled on each
    // such frame.
    if (_levelSelectionModal == null)
    {
      _touchScroll.Enable();

      if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID))
      {
        RaycastHit hit = new RaycastHit();

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        // Only enabled 3D colliders are hit, and LevelButton enables one only when unlocked.
        bool hitObject = Physics.Raycast(ray, out hit);
        if (hitObject == true)
        {
          if (hit.transform.gameObject.CompareTag("LevelButton") && buttonClicked != hit.transform.gameObject)
          {
            if (buttonClicked != null)
            {
              ButtonReleased(buttonClicked);
            }
            buttonClicked = hit.transform.gameObject;
            ButtonPressed(buttonClicked);
          }
        }
        else
        {
          if (buttonClicked != null)
          {
            ButtonReleased(buttonClicked);
            buttonClicked = null;
          }
        }
      }
      else if (Input.GetMouseButtonUp(0) && buttonClicked != null && !EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID))
      {
        // GetMouseButton is false on the release frame, so this branch opens the modal for the
        // held button and stops scrolling.
        int levelNumber = buttonClicked.GetComponent<LevelButton>().Number();
        string levelUuid = buttonClicked.GetComponent<LevelButton>().Uuid();

        DisplayLevelModal(levelNumber, levelUuid);
        _touchScroll.Disable();
        _soundManager.PlayButtonClicked();
        Globals.mapCameraY = Camera.main.transform.position.y;
      }
      else if (buttonClicked != null)
      {
        ButtonReleased(buttonClicked);
        buttonClicked = null;
      }
    }

    if (Globals.goToNextLevel)
    {
      Camera.main.transform.position = new Vector3
      (
        Camera.main.transform.position.x,
        mapCharacter.transform.position.y - 10,
        Camera.main.transform.position.z
      );
    }
  }

  void DisplayLevelModal(int number, string uuid)
  {
    Canvas canvas = MainCanvasController.Instance.GetComponent<Canvas>();
    if (!canvas)
    {
      Debug.LogError("No canvas found in the current scene");
      return;
    }

    _levelSelectionModal = Instantiate(levelModal, Vector3.zero, Quaternion.identity);
    _levelSelectionModal.transform.SetParent(canvas.transform, false);
    _levelSelectionModal.GetComponent<LevelSelectionModal>().Init(number, uuid);
  }

  public void CloseLevelModal()
  {
    if (_levelSelectionModal != null)
    {
      _levelSelectionModal.GetComponent<LevelSelectionModal>().Close();
    }
  }

  private void ButtonPressed(GameObject button)
  {
    if (initialScale == 0)
    {
      // The first press records the normal scale; 0 means none is recorded yet.
      initialScale = button.transform.localScale.x;
    }
    button.transform.localScale = new Vector3(clickScale, clickScale, 1.0f);
  }

  private void ButtonReleased(GameObject button)
  {
    button.transform.localScale = new Vector3(initialScale, initialScale, 1.0f);
  }

  private void MoveRunnerTo(int index, float time = 2f)
  {
    Globals.goToNextLevel = false;

    List<Transform> arrayTrans = new List<Transform>();
    // levelsPath holds two points per level step, so index 3 uses points 4, 5 and 6, and index
    // must be at least 1.
    arrayTrans.Add(levelsPath[2 * index - 2]);
    arrayTrans.Add(levelsPath[2 * index - 1]);
    arrayTrans.Add(levelsPath[2 * index]);

    mapCharacter.GetComponentInChildren<Animator>().Play("run");

    Hashtable iTweenArgs = new Hashtable {
        { "path", arrayTrans.ToArray() },
        { "time", time},
        { "easetype", "linear" },
        { "oncomplete", "TargetReached"},
        { "oncompleteparams", index + 1 },
        { "oncompletetarget", this.gameObject }
    };

    iTween.MoveTo(mapCharacter, iTweenArgs);
  }

  public void TargetReached(int number)
  {
    mapCharacter.GetComponentInChildren<Animator>().Play("stand");
    mapCharacter.GetComponentInChildren<SpriteRenderer>().flipX = levels[number - 1].transform.position.x < levels[number].transform.position.x;
    // A level opens its modal; the walk past the last level marks the end cut scene seen and
    // loads the end world scene.
    if (number <= jungle_levels.Length)
    {
      // Example: MoveRunnerTo(3) ends with number 4, which opens level 4 from levels[3].
      DisplayLevelModal(number, levels[number - 1].GetComponent<LevelButton>().Uuid());
    }
    else
    {
      // MoveRunnerTo(jungle_levels.Length) ends with Length + 1, which lands here.
      PlayerPrefs.SetInt(PrefsKey.EndCutSceneShown, 1);
      PlayerPrefs.Save();
      PersistentCanvas.Instance.LoadScene("end_world", 0.25f, 4f);
    }
  }

  public void ChangeRunnerAnimator()
  {
    Animator anim = mapCharacter.GetComponentInChildren<Animator>();
    // The stored int is cast to CharacterType to pick the ghost controller by name, and a failed
    // load yields null.
    anim.runtimeAnimatorController = Resources.Load("AnimatorController/ghost/" + Character.CharactersNames[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)] + "_ghost") as RuntimeAnimatorController;
  }
}
