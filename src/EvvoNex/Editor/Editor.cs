/*
 * Runs an in-game level editor scene: it loads or creates a Level, turns mouse and touch input
 * into panning, pinch and scroll zoom, item selection, dragging, box selection and spawning, and
 * forwards UI button presses to edit, undo, save or leave. Update is the single input loop. The UI
 * handlers set _buttonClicked so that the next Update frame skips world input. Edits go through
 * NeedSave, which marks the level dirty and pushes an UndoAction that Undo later pops. Item
 * positions are snapped to Constants.SNAP_GRID_SIZE through SnapNumber, except Sand and Stego,
 * which sit at fixed heights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameAnalyticsSDK;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

namespace EvvoNex.Editor
{
    /// <summary>
    /// Editor controller for one level. Level items are the GameObjects in level.items, which are
    /// parented under levelItems. An item counts as selected when it carries an ItemSelected
    /// component, and _selectedItems keeps the same set in selection order.
    /// </summary>
    public class Editor : Singleton<Editor>
    {
        // Populated in inspector
        public Canvas canvas;
        /// <summary>
        /// Popup of fruit-pattern icons; Update hides it again on the first mouse-up or touch-end
        /// while it is showing.
        /// </summary>
        public GameObject fruitPatternsIconsPanel;
        public GameObject fruitsPatternIcon;

        [Space(10)]
        public Camera mainCamera;
        /// <summary>
        /// Camera, target and render texture for screenshots.
        /// </summary>
        public Camera screenshotCamera;
        /// <summary>
        /// Part of the same screenshot setup as screenshotCamera and rendTex.
        /// </summary>
        public GameObject screenShotTarget;
        public RenderTexture rendTex;

        [Space(10)]
        public GameObject endFlag;
        public GameObject runner;
        public GameObject ground;
        public GameObject roof;
        public GameObject leftWall;
        public GameObject levelItems;

        [Space(10)]
        public GameObject fruit;
        public GameObject cactus;
        public GameObject sand;
        public GameObject patternTool;
        /// <summary>
        /// Pattern button last chosen; SpawnItem reads its title and pattern when it spawns a
        /// FruitsPattern, so it must be set before the pattern tool spawns.
        /// </summary>
        FruitsPatternButton _currentPatternButton;

        [Space(10)]
        public Button duplicateButton;
        public Button deslectAllButton;
        public Button trashButton;
        public Button plusButton;
        public Button minusButton;
        public Button undoButton;
        public Button saveButton;
        public Button screenShotButton;
        public InputField levelNameInput;
        public GameObject moveCoordPanel;
        public TextMeshProUGUI rotationValue;
        public Text horizontalMoveText;
        public Text verticalMoveText;
        public Color selectedColor;

        /// <summary>
        /// Sum of the snapped moves of the current drag, shown in the move panel; cleared by
        /// _resetMove.
        /// </summary>
        private Vector3 _totalMove;
        /// <summary>
        /// True after the first MoveSelectedItems call of a drag, so that only one UndoMoveItem is
        /// recorded per drag.
        /// </summary>
        private bool _movingItems;
        /// <summary>
        /// Same one-per-drag guard for UndoMoveHandle.
        /// </summary>
        private bool _movingHandle;
        /// <summary>
        /// Movement not yet applied to items; it builds up until it exceeds one grid step.
        /// </summary>
        private Vector3 _movingDistance = Vector3.zero;
        /// <summary>
        /// True from SpawnItem until the spawned item is committed with an UndoAdd, either on drag
        /// release or right after a tap spawn. While it is set, MoveSelectedItems records no move
        /// undo.
        /// </summary>
        private bool _addingItem;
        [HideInInspector]
        public bool ScreenshotMode;
        private bool _selectionToolActive = false;

        // CONSTANTS/MEMBERS
        private List<GameObject> _selectedItems;
        /// <summary>
        /// Screen positions of the previous frame: [0] only means a one-pointer drag is being
        /// tracked, and both set means a pinch. Both are cleared when no pointer is down.
        /// </summary>
        private Vector3?[] oldTouchPositions = { null, null };

        private GameObject _currentTool;
        private GameObject _currentToolButton;
        private GameObject _selectionTool;
        private GameObject _draggedSelectedItem;

        public bool AutoSpawnItems = true;

        private bool _useLastSpawnedCoord;
        private Vector3 _lastSpawnedCoord;

        private bool _needSave;

        // Data
        public LevelLoader levelLoader;
        public Level level;
        private LineRenderer _lineRenderer;
        private Vector3 _selectionStartPosition;

        /// <summary>
        /// Tags that SelectItem accepts; hits on anything else, such as ground or handles, are
        /// ignored for selection.
        /// </summary>
        private string[] ITEMS_TAG = { "Bird", "Bumper", "Fruit", "Sand", "Bird", "Cactus", "Stego",
                                        "Bumper", "Platform", "End", "Line", "Invincible", "Chili",
                                        "Cape", "Magnet", "FruitsPattern", "Player" };

        private List<UndoAction> _undoActions;

        /// <summary>
        /// Vector and length between the two fingers on the previous pinch frame; the zoom factor
        /// is the old length divided by the new one.
        /// </summary>
        private Vector3 oldTouchVector;
        private float oldTouchDistance;

        /// <summary>
        /// _dragged and _zoomed tell the release code whether the gesture was a drag, a pinch or a
        /// plain tap. _buttonClicked makes the next Update skip world input once.
        /// </summary>
        bool _dragged = false;
        bool _zoomed = false;
        bool _buttonClicked = false;

        /// <summary>
        /// Touch-to-mouse simulation is off while the editor runs, so Update, which reads both
        /// mouse and touch, does not handle one finger twice. It is turned back on here.
        /// </summary>
        void OnDisable()
        {
            // restore mouse touch
            Input.simulateMouseWithTouches = true;
        }

        // Use this for initialization
        void Start()
        {
            // Reports an analytics design event through GameAnalytics each time the editor starts.
            GameAnalytics.NewDesignEvent("Editor");

            Globals.gameState = GameState.IN_EDITOR;

            // remove mouse touch
            Input.simulateMouseWithTouches = false;

            // The fruit prefab is the default tool before any tool button is pressed.
            _currentTool = fruit;
            _selectedItems = new List<GameObject>();

            _undoActions = new List<UndoAction>();

            // First button selected is fruit; thus highlight that
            SelectButton(EventSystem.current.firstSelectedGameObject);

            // Hide Persistent canvases
            Singleton<PersistentCanvas>.Instance.ShowCurrencies(false);
            // The shared menu canvas is hidden because the editor brings its own UI.
            Singleton<PersistentCanvas>.Instance.ShowMenu(false);
            Singleton<PersistentCanvas>.Instance.ShowContent(false);

            // The LineRenderer on this object draws the box-selection rectangle.
            _lineRenderer = GetComponent<LineRenderer>();

            // Default editor level
            if (Globals.loadLevel != string.Empty)
            {
                // A level id is set: load that level from storage.
                LoadLevel(Globals.loadLevel);
            }
            else
            {
                // Generate new level
                var uuid = Guid.NewGuid().ToString();
                // With no id set, a new draft level is created under a fresh GUID. The GUID is
                // also written to Globals.loadLevel, so the same level is opened if the scene
                // loads again.
                Globals.loadLevel = uuid;

                level = new Level();
                level.uuid = uuid;
                level.state = LevelState.DRAFT;
                level.created_by_id = Globals.public_id;
                level.created_by_username = Globals.username;
                level.created = DateTime.Now;
                level.modified = DateTime.Now;
                level.community = true;
            }

            // Reload camera/runner positions if this was the last level edited
            if (level.uuid == Globals.lastEditorLevel)
            {
                // The camera and runner values come from Play. They are restored only when
                // returning to the level that was edited last, and a zero value means "not
                // stored".
                if (Globals.editorCameraPosition != Vector3.zero)
                {
                    Camera.main.transform.position = Globals.editorCameraPosition;
                }
                if (Globals.editorCameraZoom != 0)
                {
                    Camera.main.orthographicSize = Globals.editorCameraZoom;
                }
                runner.transform.position = Globals.editorCharacterPosition;
            }

            // Clear locals for next run
            Globals.editorCameraPosition = Vector3.zero;
            // The stored view is cleared so a later editor visit does not reuse it;
            // lastEditorLevel stays set for the comparison above.
            Globals.editorCameraZoom = 0;
            Globals.editorCharacterPosition = Vector3.zero;
            // The fruit pattern list is built against this editor instance.
            FruitPatternsList.Setup(this);

            Globals.lastEditorLevel = level.uuid;
        }

        // Load Level, with GUI updates first
        public void LoadLevel(string uuid)
        {
            // Before the new level is loaded, the objects of the current level are destroyed. The
            // loop walks backwards over level.items.
            if (level != null)
            {
                for (int i = level.items.Count - 1; i >= 0; --i)
                {
                    Destroy(level.items[i]);
                }
            }

            // The returned Level replaces the field, and its items become the editable objects.
            level = levelLoader.Load(uuid);

            // Update GUI
            SendMessageUpwards("UpdateWidth", level.length);

            // The input field is filled only for a non-empty name, so a nameless level keeps the
            // field's current text.
            if (level.name != string.Empty)
            {
                levelNameInput.text = level.name;
            }

            // Snap to grid
            var interval = Constants.SNAP_GRID_SIZE;
            // Loaded positions are put back on the same layout that SpawnItem uses. Sand is fixed
            // at y -1.59 and Stego at y 0.15, with x left as stored. Every other item has x and y
            // snapped to the grid.
            foreach (GameObject item in level.items)
            {
                var position = item.transform.position;
                if (item.CompareTag("Sand"))
                {
                    position.y = -1.59f;
                }
                else if (item.CompareTag("Stego"))
                {
                    position.y = 0.15f;
                }
                else
                {
                    position = new Vector3(SnapNumber(position.x, interval), SnapNumber(position.y, interval), position.z);
                }
                item.transform.position = position;
            }
        }

        /// <summary>
        /// Draws the selection box as a closed outline of five points from _selectionStartPosition
        /// to the pointer's world point. The last point repeats the first to close the rectangle,
        /// and the corners get z 1.
        /// </summary>
        private void DrawSelection(Vector3 to)
        {
            float selectionZ = 1f;

            _lineRenderer.positionCount = 5;
            Vector3[] positions = {
                _selectionStartPosition,
                new Vector3(_selectionStartPosition.x, to.y, selectionZ),
                new Vector3(to.x, to.y, selectionZ),
                new Vector3(to.x, _selectionStartPosition.y, selectionZ),
                _selectionStartPosition
            };
            _lineRenderer.SetPositions(positions);

            _lineRenderer.renderingLayerMask = 5;
        }

        /// <summary>
        /// Desktop builds read the mouse and other devices read the first touch, so on touch
        /// devices this may only be called while a touch exists.
        /// </summary>
        private Vector3 GetCurrentPosition()
        {
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                return Input.mousePosition;
            }
            else
            {
                return Input.GetTouch(0).position;
            }
        }

        void Update()
        {
            // A UI button press or an open modal takes this frame: world input is skipped and the
            // flag is cleared, which lets the next frame handle input again.
            if (_buttonClicked || ModalManager.isModalOpen)
            {
                _buttonClicked = false;
            }
            else
            {
                if (_selectionToolActive)
                {
                    // On press with the selection tool active, the box's first corner is fixed in
                    // world space and the outline is shown.
                    if (Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began))
                    {
                        _selectionStartPosition = Camera.main.ScreenToWorldPoint(GetCurrentPosition());
                        _selectionStartPosition.z = 1.0f;
                        _lineRenderer.enabled = true;
                    }
                }

                if (fruitPatternsIconsPanel.activeSelf)
                {
                    // We need to turn off the panel completely if touch end or mouse up is detected
                    bool touchEnded = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended;
                    // The panel closes on any release, so a tap on a pattern icon closes it after
                    // that icon's handler has run.
                    bool mouseUp = Input.GetMouseButtonUp(0);

                    if (touchEnded || mouseUp)
                    {
                        ToggleFruitPatternPanel();
                    }
                }

                // The camera is fetched once per frame for the pan and zoom maths below.
                Camera mainCamera = Camera.main;

                // No pointers. Prep for next drag/zoom
                if (Input.touchCount == 0 && !Input.GetMouseButton(0) && !Input.GetMouseButton(2))
                {
                    // With no pointer down, tracking is reset so the next press starts a new drag
                    // or pinch and the camera does not jump.
                    oldTouchPositions[0] = null;
                    oldTouchPositions[1] = null;
                }
                // One pointer
                else if (Input.touchCount == 1 || Input.GetMouseButton(0) || Input.GetMouseButton(2))
                {
                    Vector3 currentPosition = GetCurrentPosition();
                    // The middle mouse button, or screenshot mode, always pans the camera and
                    // never edits items.
                    bool screenshotMoveInEditor = ScreenshotMode || Input.GetMouseButton(2);

                    // First frame of a one-pointer gesture, or the first frame after a pinch drops
                    // to one finger: only the position is stored, so no move is derived from the
                    // other gesture's positions.
                    if (oldTouchPositions[0] == null || oldTouchPositions[1] != null)
                    {
                        oldTouchPositions[0] = currentPosition;
                        oldTouchPositions[1] = null;
                    }
                    else if (currentPosition != oldTouchPositions[0])
                    {
                        // Pointers over UI do not edit the level, but the stored position is still
                        // updated below, so the world does not jump when the pointer leaves the
                        // UI.
                        if (!EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID))
                        {
                            _useLastSpawnedCoord = false;

                            // An orthographic camera shows 2 * orthographicSize world units over
                            // pixelHeight pixels. A pixel delta times 2 * size / pixelHeight is
                            // therefore a world delta. For example, size 10 on a 1000 px high
                            // screen makes 50 px equal to 1 world unit. The delta is old minus
                            // current, so adding it to the camera makes the world follow the
                            // finger.
                            var mainCameraTransform = mainCamera.transform;
                            // Convert the screen delta into a world move
                            var moveRequested = (2f * (mainCamera.orthographicSize / mainCamera.pixelHeight) * (oldTouchPositions[0] - currentPosition)).Value;
                            var move = mainCameraTransform.TransformDirection(moveRequested);

                            if (_selectionToolActive && !screenshotMoveInEditor)
                            {
                                // With the selection tool active, dragging only redraws the box
                                // outline; the items inside are chosen on release.
                                DrawSelection(Camera.main.ScreenToWorldPoint(currentPosition));
                            }
                            else if (screenshotMoveInEditor)
                            {
                                mainCamera.transform.position += move;

                                _ClampCameraPositionAndSize(mainCamera);
                            }
                            else
                            {
                                // Now handle regular editor mode move
                                var touchPosition = Camera.main.ScreenToWorldPoint(currentPosition);
                                // A zero-direction 2D raycast works as a point test for the
                                // collider under the pointer.
                                RaycastHit2D hit = Physics2D.Raycast((Vector2)touchPosition, Vector2.zero);

                                if (hit.collider != null && !EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID))
                                {
                                    var hitItem = hit.collider.gameObject;
                                    // Colliders tagged "Collider" sit on child objects, so the hit
                                    // is taken as their parent item.
                                    if (hitItem.CompareTag("Collider"))
                                    {
                                        hitItem = hitItem.transform.parent.gameObject;
                                    }
                                    // For those handles, which can be moved without selection of item it is bound to
                                    if (!_dragged && (_draggedSelectedItem == null) && hitItem.CompareTag("Handle"))
                                    {
                                        _draggedSelectedItem = hitItem;
                                    }
                                    else if (!_dragged && (_draggedSelectedItem == null) && !isItemSelected(hitItem))
                                    {
                                        _draggedSelectedItem = hitItem;
                                        SelectItem(hitItem);
                                    }
                                }

                                // Handle moving either handle or item
                                if ((_draggedSelectedItem != null) && _draggedSelectedItem.CompareTag("Handle") && !EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID))
                                {
                                    // Only the first frame of a handle drag records an undo.
                                    if (!_movingHandle)
                                    {
                                        _movingHandle = true;
                                        // handle moving here as there is no separate handleMoved method
                                        NeedSave(true, new UndoMoveHandle(_draggedSelectedItem));
                                    }
                                    // The handle is placed at the pointer with z -1. Handles on a
                                    // Bumper follow freely, and all others snap to the grid.
                                    var position = new Vector3(touchPosition.x, touchPosition.y, touchPosition.z = -1f);
                                    if (!_draggedSelectedItem.transform.parent.CompareTag("Bumper"))
                                    {
                                        var interval = Constants.SNAP_GRID_SIZE;
                                        position = new Vector3(SnapNumber(touchPosition.x, interval), SnapNumber(touchPosition.y, interval), touchPosition.z = -1f);
                                    }
                                    _draggedSelectedItem.transform.position = position;
                                    // HandleMoved is sent up the hierarchy, so components on the
                                    // handle's parent item can react to the new handle position.
                                    _draggedSelectedItem.SendMessageUpwards("HandleMoved", _draggedSelectedItem);
                                }
                                else if (_selectedItems.Count > 0)
                                {
                                    // With items selected and no handle grabbed, the drag moves
                                    // the selection. With nothing selected, the same drag pans the
                                    // camera.
                                    MoveSelectedItems(move);
                                }
                                else
                                {
                                    mainCamera.transform.position += move;

                                    _ClampCameraPositionAndSize(mainCamera);
                                }
                            }

                            // Marks the gesture as a drag so that its release is not treated as a
                            // tap.
                            _dragged = true;
                        }

                        oldTouchPositions[0] = currentPosition;
                    }
                }
                // Two pointers
                else if (Input.touchCount == 2)
                {
                    // First frame with two fingers: both positions and their distance are stored,
                    // and no zoom is applied yet.
                    if (Input.touchCount == 2 && oldTouchPositions[1] == null)
                    {
                        // A new two finger touch, store both positions

                        oldTouchPositions[0] = Input.GetTouch(0).position;
                        oldTouchPositions[1] = Input.GetTouch(1).position;
                        oldTouchVector = (Vector3)(oldTouchPositions[0] - oldTouchPositions[1]);
                        oldTouchDistance = oldTouchVector.magnitude;
                    }
                    else
                    {
                        // Marks a pinch so that its release is not taken as a tap.
                        _zoomed = true;

                        // Screen size
                        Vector3 screen = new Vector3(mainCamera.pixelWidth, mainCamera.pixelHeight);

                        // Store both touches.
                        Vector3[] touches = new Vector3[] { Input.GetTouch(0).position, Input.GetTouch(1).position };

                        // Current distance between the touches.
                        Vector3 touchesPrevPosDifference = touches[0] - touches[1];
                        // Despite its name, touchesPrevPosDifference holds this frame's finger
                        // vector, and touchesCurPosDifference holds its length.
                        float touchesCurPosDifference = touchesPrevPosDifference.magnitude;

                        // Keep the previous pinch center fixed in the world while zooming
                        Transform mainCameraTransform = mainCamera.transform;
                        // Zoom about the pinch centre. The camera first moves to the previous
                        // midpoint: (p0 + p1 - screen) * size / screen.y is that midpoint's offset
                        // from the screen centre in world units. The size is then scaled, and the
                        // camera moves back by the new midpoint's offset at the new size, so the
                        // world point under the old midpoint ends up under the fingers' new
                        // midpoint.
                        mainCameraTransform.position += mainCameraTransform.TransformDirection(
                            (Vector3)((oldTouchPositions[0] + oldTouchPositions[1] - screen) * mainCamera.orthographicSize / screen.y));

                        // ... change the orthographic size based on the change in distance between the touches.
                        mainCamera.orthographicSize *= oldTouchDistance / touchesCurPosDifference;

                        // Spreading the fingers from 200 px to 400 px halves orthographicSize,
                        // which zooms in; pinching does the opposite.
                        mainCamera.transform.position -= mainCamera.transform.TransformDirection((touches[0] + touches[1] - screen) * mainCamera.orthographicSize / screen.y);

                        _ClampCameraPositionAndSize(mainCamera);

                        oldTouchPositions[0] = touches[0];
                        oldTouchPositions[1] = touches[1];
                        oldTouchVector = touchesPrevPosDifference;
                        oldTouchDistance = touchesCurPosDifference;
                    }
                }

                // Check for scrollwheel
                if (Input.mouseScrollDelta.y != 0)
                {
                    // Each scroll step changes orthographicSize by one world unit; the clamp keeps
                    // it between 5 and 200.
                    mainCamera.orthographicSize -= Input.mouseScrollDelta.y;

                    _ClampCameraPositionAndSize(mainCamera);
                }

                // Release is handled for the left or middle mouse button, or for a single touch
                // ending outside UI. The release goes to a drag, a pinch or a tap, chosen by the
                // flags set during the gesture.
                if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(2) || (Input.touchCount == 1 &&
                    Input.GetTouch(0).phase == TouchPhase.Ended && !EventSystem.current.IsPointerOverGameObject(Constants.FINGER_ID)))
                {
                    // TouchPhase.Ended and !EventSystem.current.IsPointerOverGameObject() should catch all RELEASE events

                    Vector3 currentPosition = GetCurrentPosition();
                    // A grabbed handle gets HandleReleased. A newly spawned item that was dragged
                    // into place records its UndoAdd only now, so one undo removes it.
                    if (_dragged)
                    {
                        // Ended a drag

                        _resetMove();
                        if (_draggedSelectedItem)
                        {
                            if (_draggedSelectedItem.CompareTag("Handle"))
                            {
                                _draggedSelectedItem.SendMessageUpwards("HandleReleased", _draggedSelectedItem);
                                _movingHandle = false;
                            }
                            else if (_addingItem)
                            {
                                NeedSave(true, new UndoAdd(_draggedSelectedItem));
                                _addingItem = false;
                            }
                            _draggedSelectedItem = null;
                        }
                        _dragged = false;

                        // Selecting items
                        if (_selectionToolActive)
                        {
                            // OverlapAreaAll takes the two opposite corners in any order. Every
                            // collider in the box goes through SelectItem, which drops tags
                            // outside ITEMS_TAG and items already selected. Afterwards the outline
                            // is cleared and the selection tool switches itself off.
                            var selectionEndPosition = Camera.main.ScreenToWorldPoint(currentPosition);
                            var results = Physics2D.OverlapAreaAll(_selectionStartPosition, selectionEndPosition);

                            for (int i = 0; i < results.Length; i++)
                            {
                                var res = results[i];
                                var resObj = res.gameObject;
                                if (resObj.CompareTag("Collider"))
                                {
                                    resObj = resObj.transform.parent.gameObject;
                                }
                                SelectItem(resObj);
                            }

                            _lineRenderer.enabled = false;
                            _lineRenderer.positionCount = 0;
                            ToggleSelectionTool();
                        }
                    }
                    else if (_zoomed)
                    {
                        // Ended a zoom gesture
                        _zoomed = false;
                    }
                    else
                    {
                        // released click (no drag or zoom gesture)

                        var CurrentPoint = Camera.main.ScreenToWorldPoint(currentPosition);
                        // A tap on a placed item (not Ground) toggles its selection, although
                        // screenshot mode does not add to it.
                        RaycastHit2D hit = Physics2D.Raycast((Vector2)(CurrentPoint), Vector2.zero);

                        // Check if an already placed item was clicked at
                        if (hit.collider != null && !hit.collider.gameObject.CompareTag("Ground"))
                        {
                            var hitItem = hit.collider.gameObject;
                            if (hitItem.CompareTag("Collider"))
                            {
                                hitItem = hitItem.transform.parent.gameObject;
                            }
                            if (isItemSelected(hitItem))
                            {
                                UnselectItem(hitItem);
                            }
                            else if (!ScreenshotMode)
                            {
                                // In screenshot mode, do not select items
                                SelectItem(hitItem);
                            }
                        }
                        else if (!AutoSpawnItems)
                        {
                            // Spawn the current tool when auto spawn is switched off
                            GameObject item = SpawnItem(_currentTool);
                            NeedSave(true, new UndoAdd(item));
                            _addingItem = false;
                        }
                        else
                        {
                            // With auto-spawn on, a tap on empty space only clears the selection.
                            UnSelectAllItems();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the camera inside the level. X stays between the left wall and the end flag, y
        /// between the ground and Constants.EDITOR_Y_MAX_POSITION, and the orthographic size
        /// between 5 and 200. For example, a camera at x -3 with the wall at 0 is moved to x 0.
        /// </summary>
        private void _ClampCameraPositionAndSize(Camera mainCamera)
        {
            float newCameraPositionX = Mathf.Clamp(mainCamera.transform.position.x, leftWall.transform.position.x, endFlag.transform.position.x);
            float newCameraPositionY = Mathf.Clamp(mainCamera.transform.position.y, ground.transform.position.y, Constants.EDITOR_Y_MAX_POSITION);
            float newCameraSize = Mathf.Clamp(mainCamera.orthographicSize, 5, 200);

            mainCamera.transform.position = new Vector3(newCameraPositionX, newCameraPositionY, mainCamera.transform.position.z);
            mainCamera.orthographicSize = newCameraSize;
        }

        public void UpdateName(string newName)
        {
            // Setting the name the level already has changes nothing and leaves the save state as
            // it is.
            if (newName.Equals(level.name)) { return; }

            level.name = newName;
            levelNameInput.text = newName;
            NeedSave(true);
        }

        /// <summary>
        /// Instantiates a level item. The new object gets the template's name, so it carries no
        /// "(Clone)" suffix, and it is parented under levelItems. It is also added to level.items,
        /// so it is saved and destroyed with the level.
        /// </summary>
        GameObject _InstantiateItem(GameObject item, Vector3 position, Quaternion rotation)
        {
            var newItem = Instantiate(item, position, rotation);
            newItem.name = item.name;
            newItem.transform.SetParent(levelItems.transform);
            level.items.Add(newItem);
            return newItem;
        }

        /// <summary>
        /// Enables or disables the buttons that need a selection.
        /// </summary>
        private void _SetInteractables(bool interactable)
        {
            duplicateButton.interactable = interactable;
            deslectAllButton.interactable = interactable;
            trashButton.interactable = interactable;
        }

        /// <summary>
        /// Adds a snapped move to the running total and shows it in game units, negated because
        /// items move by minus the delta. Values of 100 or more are shown without decimals, smaller
        /// ones with one decimal. For example, a total x of -2.5 game units shows "2.5".
        /// </summary>
        private void _UpdateMoveGui(Vector3 move)
        {
            moveCoordPanel.SetActive(true);
            _totalMove += move;

            horizontalMoveText.text = string.Format((Mathf.Abs(_totalMove.x / Constants.GAME_UNIT_SIZE) >= 100 ? "{0:0}" : "{0:0.0}" /* for different sizes*/), -_totalMove.x / Constants.GAME_UNIT_SIZE);
            verticalMoveText.text = string.Format((Mathf.Abs(_totalMove.y / Constants.GAME_UNIT_SIZE) >= 100 ? "{0:0}" : "{0:0.0}" /* for different sizes*/), -_totalMove.y / Constants.GAME_UNIT_SIZE);
        }

        public void UpdateRotationGui(int rotation)
        {
            rotationValue.transform.parent.gameObject.SetActive(true);
            // The text is a number followed by a rich-text superscript "o" used as a degree sign.
            rotationValue.text = (rotation).ToString() + string.Format("<sup>o</sup>");
        }

        public void ResetRotation()
        {
            rotationValue.transform.parent.gameObject.SetActive(false);
            rotationValue.text = string.Empty;
        }

        /// <summary>
        /// Called at the end of every drag; it hides the move panel and rearms the move undo.
        /// </summary>
        private void _resetMove()
        {
            moveCoordPanel.SetActive(false);
            _totalMove = Vector3.zero;
            _movingItems = false;
        }

        /// <summary>
        /// Rounds to the nearest multiple of snapTo by way of the remainder. With snapTo 1, 2.3
        /// gives 2 and 2.7 gives 3, while an exact half such as 2.5 is left unchanged. The C# %
        /// operator keeps the sign of the number, so for -2.7 the remainder is -0.7, which is below
        /// 0.5, and the result is -2.
        /// </summary>
        float SnapNumber(float number, float snapTo)
        {
            var remainder = number % snapTo;
            if (remainder < snapTo / 2f)
            {
                number -= remainder;
            }
            else if (remainder > snapTo / 2f)
            {
                number += (snapTo - remainder);
            }
            return number;
        }

        /// <summary>
        /// Moves the selection by grid steps only. The drag delta is added to _movingDistance, and
        /// once a component exceeds one grid step that component is snapped and applied. The rest
        /// carries over to later frames. For example, with a grid of 1, an accumulated x of 1.3
        /// moves items by 1 and leaves 0.3. Items move by minus the delta, matching the camera-pan
        /// sign.
        /// </summary>
        public void MoveSelectedItems(Vector3 move)
        {
            // Detect one move for undo
            if (!_addingItem && !_movingItems)
            {
                // On the first move of a drag, the undo captures the items before anything
                // changes. Then each item is snapped to the grid. Sand and Stego are skipped
                // because they sit at fixed heights.
                var undoAction = new UndoMoveItem(_selectedItems);
                NeedSave(true, undoAction);
                _movingItems = true;
                _movingDistance = move;
                // Snap to grid
                foreach (var item in _selectedItems)
                {
                    if ((item != null) && !item.CompareTag("Sand") && !item.CompareTag("Stego"))
                    {
                        var itemX = SnapNumber(item.transform.position.x, Constants.SNAP_GRID_SIZE);
                        var itemY = SnapNumber(item.transform.position.y, Constants.SNAP_GRID_SIZE);
                        item.transform.position = new Vector3(itemX, itemY, item.transform.position.z);
                    }
                }
            }
            else
            {
                _movingDistance += move;
            }

            // A component no larger than one grid step stays 0, so that axis waits.
            float xSnapped = 0, ySnapped = 0;
            // Snap some distance to fit into grid
            if (Math.Abs(_movingDistance.x) > Constants.SNAP_GRID_SIZE)
            {
                xSnapped = SnapNumber(_movingDistance.x, Constants.SNAP_GRID_SIZE);
            }
            if (Math.Abs(_movingDistance.y) > Constants.SNAP_GRID_SIZE)
            {
                ySnapped = SnapNumber(_movingDistance.y, Constants.SNAP_GRID_SIZE);
            }

            if (xSnapped != 0 || ySnapped != 0)
            {
                var moveDelta = new Vector3(xSnapped, ySnapped);
                var moveDeltaY0 = new Vector3(xSnapped, 0);
                _UpdateMoveGui(moveDelta);
                // Only the applied part is removed, which keeps the remainder for the next frame.
                _movingDistance -= moveDelta;
                foreach (var item in _selectedItems)
                {
                    if (item.CompareTag("Sand") || item.CompareTag("Stego"))
                    {
                        // Sand and Stego are fixed on Y axis but move by X
                        item.transform.position -= moveDeltaY0;
                    }
                    else
                    {
                        item.transform.position -= moveDelta;
                    }

                    // The End item sets the level length: x is kept at no less than
                    // Constants.MIN_LEVEL_LENGTH, and length is x in grid steps, rounded.
                    // UpdateWidth is sent up the hierarchy with that length.
                    if (item.CompareTag("End"))
                    {
                        // End of the track item handling. Min length is 5. No other universal clamp for this one
                        if (item.transform.position.x < Constants.MIN_LEVEL_LENGTH)
                        {
                            item.transform.position = new Vector3(Constants.MIN_LEVEL_LENGTH, item.transform.position.y, item.transform.position.z);
                        }
                        // Calculate length
                        level.length = (int)Math.Round(item.transform.position.x / Constants.SNAP_GRID_SIZE);
                        SendMessageUpwards("UpdateWidth", level.length);
                    }
                    else if (!item.CompareTag("Sand") && !item.CompareTag("Line"))
                    {
                        // Keep items within the level bounds
                        var clampedX = Mathf.Clamp(item.transform.position.x, leftWall.transform.position.x, endFlag.transform.position.x);
                        // Other items except Sand and Line are clamped to the same bounds as the
                        // camera, but with y kept 1.5 above the ground.
                        var clampedY = Mathf.Clamp(item.transform.position.y, ground.transform.position.y + 1.5f, Constants.EDITOR_Y_MAX_POSITION);
                        item.transform.position = new Vector3(clampedX, clampedY, item.transform.position.z);

                    }
                }
            }
        }

        // Item GUI Update
        public bool isItemSelected(GameObject item)
        {
            // Selection is read from the ItemSelected component on the item, not from
            // _selectedItems.
            return (item.GetComponent<ItemSelected>() != null);
        }

        /*Spawning and saving*/

        // Instantiate selected level item
        public GameObject SpawnItem(GameObject template)
        {
            // The adding flag is set before the item exists, so the drag that follows records no
            // move undo. The existing selection is cleared.
            _addingItem = true;
            UnSelectAllItems();

            // Get mouse location to spawn object at proper location
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(GetCurrentPosition());

            // New items appear at the pointer with z -1. Sand and Stego take their fixed heights
            // and are snapped on x only, while everything else is snapped on both axes, as in
            // LoadLevel.
            mousePosition.z = -1f;
            if (template.CompareTag("Sand"))
            {
                mousePosition.y = -1.59f;
            }
            else if (template.tag == "Stego")
            {
                mousePosition.y = 0.15f;
            }
            var interval = Constants.SNAP_GRID_SIZE;
            mousePosition = new Vector3(SnapNumber(mousePosition.x, interval), template.CompareTag("Sand") || template.CompareTag("Stego") ? mousePosition.y : SnapNumber(mousePosition.y, interval), mousePosition.z);
            GameObject item = _InstantiateItem(template, mousePosition, Quaternion.identity);

            // Birds and Stegos are placed with their Animator and behaviour script disabled and
            // their audio muted.
            if (template.CompareTag("Bird"))
            {
                item.GetComponent<Animator>().enabled = false;
                item.GetComponent<Bird>().enabled = false;
                item.GetComponent<AudioSource>().mute = true;
            }
            else if (template.CompareTag("Stego"))
            {
                item.GetComponent<Animator>().enabled = false;
                item.GetComponent<Stego>().enabled = false;
                item.GetComponent<AudioSource>().mute = true;
            }
            else if (template.CompareTag("FruitsPattern"))
            {
                // A fruit pattern takes the title and pattern of the last chosen pattern button.
                item.GetComponent<FruitsPattern>().Setup(_currentPatternButton.title, _currentPatternButton.pattern);
            }
            else if (template.CompareTag("Line"))
            {
                item.GetComponent<FruitsLine>().DefaultInit();
            }
            else if (template.CompareTag("Platform"))
            {
                item.GetComponent<Platform>().DefaultInit();
            }
            else if (template.CompareTag("Sand"))
            {
                item.GetComponent<Sand>().DefaultInit();
            }
            return item;
        }

        /// <summary>
        /// Tags outside ITEMS_TAG and items already selected are ignored. The first selected item
        /// enables the selection buttons. Later ones copy the first item's gray value and direction
        /// into their ItemSelected, so the new highlight starts in the same state.
        /// </summary>
        public void SelectItem(GameObject item, bool dragged = false)
        {
            if (!isItemSelected(item) && ITEMS_TAG.Contains(item.tag))
            {
                item.AddComponent<ItemSelected>();
                if (_selectedItems.Count > 0)
                {
                    var firstItem = _selectedItems[0];
                    // Copy the highlight state of the first selected item
                    var gray = firstItem.GetComponent<ItemSelected>().getGrayValue();
                    var direction = firstItem.GetComponent<ItemSelected>().getDirection();

                    item.GetComponent<ItemSelected>().Init(gray, direction);
                }
                else
                {
                    _SetInteractables(true);
                }

                _selectedItems.Add(item);

                // allow to move this item
                if (dragged) { _draggedSelectedItem = item; }
                // Unless several items are selected
                if (_selectedItems.Count > 1) { _draggedSelectedItem = null; }

                EnableFruitLinesButton();
            }

        }

        public void UnselectItem(GameObject item)
        {
            // Destroy removes the marker component at the end of the frame, and the list entry
            // goes at once.
            _selectedItems.Remove(item);
            Destroy(item.GetComponent<ItemSelected>());

            if (_selectedItems.Count == 0)
            {
                _SetInteractables(false);
            }

            EnableFruitLinesButton();
        }

        public void UnSelectAllItems()
        {
            // Also called from SpawnItem and from taps in Update, so input on the following frame
            // is skipped after those too.
            _buttonClicked = true;

            foreach (GameObject item in _selectedItems)
            {
                if (item != null)
                {
                    // DestroyImmediate makes isItemSelected false at once. The null check skips
                    // list entries whose objects no longer exist.
                    DestroyImmediate(item.GetComponent<ItemSelected>());
                }
            }
            _selectedItems.Clear();

            _SetInteractables(false);
            EnableFruitLinesButton();
        }

        /// <summary>
        /// The undo is recorded before anything is removed. Player and End items are deselected but
        /// kept. All other items leave level.items and are deactivated rather than destroyed, so
        /// the objects still exist.
        /// </summary>
        public void DeleteSelectedItems()
        {
            _buttonClicked = true;

            NeedSave(true, new UndoDelete(_selectedItems));

            foreach (var item in _selectedItems)
            {
                if (item.CompareTag("Player") || item.CompareTag("End"))
                {
                    // no trash to runner / end fruit lines
                    DestroyImmediate(item.GetComponent<ItemSelected>());
                    continue;
                }

                level.items.Remove(item);
                // Need immediate, do not wait for the next frame, or undo will be broken!
                DestroyImmediate(item.GetComponent<ItemSelected>());
                item.SetActive(false);
            }
            _selectedItems.Clear();

            _SetInteractables(false);
            EnableFruitLinesButton();
        }

        public void Duplicate()
        {
            _buttonClicked = true;
            // A copy of the selection is taken because UnSelectAllItems clears the list.
            var prevItems = new List<GameObject>(_selectedItems);
            UnSelectAllItems();

            foreach (GameObject item in prevItems)
            {
                if (item.CompareTag("Player") || item.CompareTag("End"))
                {
                    // no duplicate runner / end fruit lines
                    continue;
                }

                // Each copy is placed 2.048 * 2 = 4.096 units to the right at z 0, with the same
                // rotation. Player and End are never copied.
                GameObject dupItem = _InstantiateItem(item,
                    new Vector3(item.transform.position.x + 2.048f * 2, item.transform.position.y, 0),
                    item.transform.rotation);

                if (item.GetComponent<FruitsPattern>() != null)
                {
                    // A fruit pattern's title is copied from the source to the copy.
                    dupItem.GetComponent<FruitsPattern>().title = item.GetComponent<FruitsPattern>().title;
                }
                // Copies are selected as they are made, so at the end the selection is exactly the
                // copies, and one UndoAdd covers them.
                SelectItem(dupItem);
            }
            NeedSave(true, new UndoAdd(_selectedItems));
        }

        /// <summary>
        /// Saves locally through levelLoader first and clears the dirty state. The API upload runs
        /// as a coroutine on the ApiCaller instance with a callback that does nothing.
        /// </summary>
        public void Save()
        {
            _buttonClicked = true;

            levelLoader.Save(level);
            NeedSave(false);
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.Api.SaveLevel(level, uuid => { }));
        }

        /// <summary>
        /// Pops the latest action and applies Restore to the level. The undo button turns off when
        /// the stack is empty, and the level is marked dirty without adding a new undo.
        /// </summary>
        public void Undo()
        {
            _buttonClicked = true;

            UndoAction action = _undoActions[_undoActions.Count - 1];
            action.Restore(level);
            _undoActions.RemoveAt(_undoActions.Count - 1);
            if (_undoActions.Count == 0)
            {
                undoButton.interactable = false;
            }
            NeedSave(true);
        }

        /// <summary>
        /// Saves, then stores the runner, camera position and zoom in Globals, which Start restores
        /// when the editor reopens this level. The game scene then loads in test mode.
        /// </summary>
        public void Play()
        {
            Save();

            Globals.editorCharacterPosition = runner.transform.position;
            Globals.editorCameraPosition = Camera.main.transform.position;
            Globals.editorCameraZoom = Camera.main.orthographicSize;
            Globals.gameState = GameState.IN_TEST;

            Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
        }

        /// <summary>
        /// With unsaved changes, a modal asks to save; Yes saves first, No skips saving, and both
        /// load the home scene while Cancel only closes it. With no unsaved changes, the dev scene
        /// loads when it is active, and home otherwise.
        /// </summary>
        public void Home()
        {
            if (_needSave)
            {
                ModalManager.Instance().NewModal(
                    "Save your level before quitting?",
                    new List<ModalButton> {
                        new ModalButton("Yes", () => {
                            Save();
                            Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
                        }, true),
                        new ModalButton("No", () => {
                            Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
                        }, true),
                        new ModalButton("Cancel", null, true)
                    }, Constants.MODAL_DEFAULT_WIDTH, 75 * 7.6f, 50, true);
            }
            else if (Globals.isDevSceneActive)
            {
                Singleton<PersistentCanvas>.Instance.LoadScene("dev", 0.25f, 0.25f);
            }
            else
            {
                Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
            }
        }

        /// <summary>
        /// For UI elements with no other handler, so that their click does not also count as a tap
        /// on the level.
        /// </summary>
        public void ButtonClicked()
        {
            _buttonClicked = true;
        }

        /// <summary>
        /// The save button follows the dirty flag. A given undo is pushed onto the stack and turns
        /// the undo button on.
        /// </summary>
        public void NeedSave(bool need, UndoAction undo = null)
        {
            _needSave = need;
            saveButton.interactable = need;
            if (undo != null)
            {
                _undoActions.Add(undo);
                undoButton.interactable = true;
            }
        }

        /// <summary>
        /// Plus and minus are enabled when any selected item is a Line.
        /// </summary>
        public void EnableFruitLinesButton()
        {
            var itemFound = false;
            foreach (var item in _selectedItems)
            {
                if (item.CompareTag("Line"))
                {
                    itemFound = true;
                    break;
                }
            }
            plusButton.interactable = itemFound;
            minusButton.interactable = itemFound;
        }

        /// <summary>
        /// The undo covers the whole selection before any change, but only Line items gain a fruit.
        /// </summary>
        public void AddFruit()
        {
            NeedSave(true, new UndoAddFruitLine(_selectedItems));

            _buttonClicked = true;
            foreach (var item in _selectedItems)
            {
                if (item.CompareTag("Line"))
                {
                    item.GetComponent<FruitsLine>().AddFruit();
                }
            }
        }

        /// <summary>
        /// Same as AddFruit, with each selected Line losing a fruit.
        /// </summary>
        public void RemoveFruit()
        {
            NeedSave(true, new UndoRemoveFruitLine(_selectedItems));

            _buttonClicked = true;
            foreach (var item in _selectedItems)
            {
                if (item.CompareTag("Line"))
                {
                    item.GetComponent<FruitsLine>().RemoveFruit();
                }
            }
        }

        /// <summary>
        /// Tool buttons have an effect only with auto-spawn off, since taps on empty space then
        /// spawn _currentTool. Leaving the pattern tool resets its button colour.
        /// </summary>
        public void ToolSelected(GameObject tool)
        {
            if (!AutoSpawnItems)
            {
                _buttonClicked = true;

                if (_currentTool == patternTool)
                {
                    _UnSelectPatternButton();
                }

                _currentTool = tool;

                if (_currentToolButton != null)
                {
                    DeselectButton();
                }

                SelectButton(EventSystem.current.currentSelectedGameObject);
            }
        }

        /// <summary>
        /// Opens or closes the pattern icon panel; Update also closes it on release.
        /// </summary>
        public void ToggleFruitPatternPanel()
        {
            _buttonClicked = true;

            fruitPatternsIconsPanel.SetActive(!fruitPatternsIconsPanel.activeSelf);
        }

        /// <summary>
        /// The first call caches the UI object selected by the EventSystem as the selection tool
        /// button, so that first call must come from that button. Later calls, including the one
        /// Update makes after a box select, reuse it. The button shows selectedColor while the tool
        /// is active and white otherwise.
        /// </summary>
        public void ToggleSelectionTool()
        {
            _buttonClicked = true;
            if (_selectionTool == null)
            {
                _selectionTool = EventSystem.current.currentSelectedGameObject;
            }

            var btnImage = _selectionTool.GetComponent<Image>();
            btnImage.color = _selectionToolActive ? Color.white : selectedColor;
            _selectionToolActive = !_selectionToolActive;
        }

        /// <summary>
        /// Sets the pattern button's image to black and clears _currentTool; callers set the next
        /// tool afterwards.
        /// </summary>
        void _UnSelectPatternButton()
        {
            var btnImage = _currentPatternButton.GetComponent<Image>();
            btnImage.color = Color.black;
            _currentTool = null;
        }

        /// <summary>
        /// Highlights the pressed pattern button, makes patternTool the current tool and remembers
        /// the button for SpawnItem. A previous pattern button is unhighlighted first.
        /// </summary>
        public void SelectPatternTool(FruitsPatternButton fruitPatternButton)
        {
            _buttonClicked = true;

            if (_currentTool == patternTool)
            {
                _UnSelectPatternButton();
            }
            if (_currentToolButton != null)
            {
                DeselectButton();
            }

            var btnImage = EventSystem.current.currentSelectedGameObject.GetComponent<Image>();
            btnImage.color = selectedColor;
            _currentTool = patternTool;

            _currentPatternButton = fruitPatternButton;
        }

        /// <summary>
        /// Spawns a pattern at the pointer at once. With auto-spawn on, the new item is selected
        /// and grabbed, so the ongoing drag moves it and its UndoAdd is recorded on release.
        /// </summary>
        public void SpawnPattern(FruitsPatternButton fruitPatternButton)
        {
            _currentTool = patternTool;
            _currentPatternButton = fruitPatternButton;

            var item = SpawnItem(_currentTool);

            // Select the new pattern so it can be dragged right away
            if (AutoSpawnItems)
            {
                SelectItem(item);
                _draggedSelectedItem = item;
            }
        }

        /// <summary>
        /// Only remembers the button; ToolSelected and SelectPatternTool check it before changing
        /// tools.
        /// </summary>
        void SelectButton(GameObject button)
        {
            _currentToolButton = button;
        }

        void DeselectButton()
        {
        }
    }
}
