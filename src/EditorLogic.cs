/*
 * Drives the level editor each frame from an EditorInputInstance. It turns clicks and drag
 * rectangles into Selection changes, and runs copy, paste and delete through EditorScene before
 * refreshing the TrackElementList and GateList. It also cycles the snap steps of the move, rotate
 * and scale tools. On a selection change it places the SelectionHandle on the first selected
 * object. A handle begin event caches every selected object's transform, and each move event
 * rebuilds the objects from those cached origins rather than from their current pose. Two grid
 * objects follow the camera and the handle on a 10-unit lattice.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace TeldaLin {
    public class EditorLogic : MonoBehaviourSingleton<EditorLogic> {

        public EditorInputInstance input;

        public Camera cam = null;

        public GameObject previewCameraPrefab;

        public EditMode currentEditMode;

        public GameObject moveButton;
        public TextMeshProUGUI moveSnapText;
        public GameObject rotateButton;
        public TextMeshProUGUI rotateSnapText;
        public GameObject scaleButton;
        public TextMeshProUGUI scaleSnapText;

        public List<float> moveSnapValues = new List<float>();
        public List<float> rotateSnapValues = new List<float>();
        public List<float> scaleSnapValues = new List<float>();

        public SelectionHandle selectionHandle;
        public GameObject gridUnderCam;
        public GameObject gridUnderSelectionHandle;

        /// <summary>
        /// Added after the camera and handle positions are snapped in Update, which shifts both
        /// grids by half a unit in x and z.
        /// </summary>
        Vector3 gridOffset = new Vector3(0.5f, 0f, 0.5f);

        public Material WireframeMaterial;

        public Material VertexColorMaterial;

        public Material HighlightMaterial;

        /// <summary>
        /// Its background is assigned in OnEnable and it is used only by OnGUI to draw the drag
        /// rectangle.
        /// </summary>
        GUIStyle dragRectStyle = new GUIStyle();

        public Texture2D DragBackgroundTexture;

        public Color dragRectColor = new Color(0f, 0.75f, 1f, 0.3f);

        // misc stuff
        public Selection selection;
        public EditorScene editorScene;

        void Start() {
            selection = MonoBehaviourSingleton<Selection>.instance;
            editorScene = MonoBehaviourSingleton<EditorScene>.instance;

	        // Without an assigned camera, this looks up a scene object named EditorCamera; if none
	        // exists, cam stays null.
	        if(cam == null){
                GameObject editorCam = GameObject.Find("EditorCamera");
       
		        if(editorCam != null){
                    cam = editorCam.GetComponent<Camera>();
                }
	        }
            
            // Add Button Event Listeners
	        if(moveButton != null){
                moveButton.GetComponent<Button>().onClick.AddListener(OnMoveButtonClicked);
            }
    		
            if(rotateButton != null){
                rotateButton.GetComponent<Button>().onClick.AddListener(OnRotateButtonClicked);
            }

            if(scaleButton != null){
                scaleButton.GetComponent<Button>().onClick.AddListener(OnScaleButtonClicked);
            }

            // The three handle events drive the drag sequence: begin caches the origins, move
            // recomputes the selection, and finish only logs.
            if(selectionHandle != null) {
                selectionHandle.OnHandleMove += OnHandleMoveEvent;
                selectionHandle.OnHandleBegin += OnHandleBeginEvent;
                selectionHandle.OnHandleFinish += OnHandleFinishEvent;
            }

            if (selection != null) {
                selection.OnSelectionChanged += OnSelectionChange;
            }
        }

        /// <summary>
        /// Index 0 is the state in which handleSnapValue hides the snap text. Each index picks from
        /// the matching snap value list.
        /// </summary>
        public int moveSnapIndex = 0;
        public int rotateSnapIndex = 0;
        public int scaleSnapIndex = 0;


        public void OnEnable() {
            dragRectStyle.normal.background = DragBackgroundTexture;
        }

        public void OnGUI() {
            // The box is drawn only while a drag is active and the handle is idle. GUI.color is
            // reset to white afterwards so later GUI draws are not tinted.
            if (!selectionHandle.InUse() && input.mouseDragEvent.isDragging) {
                GUI.color = dragRectColor;
                GUI.Box(input.mouseDragEvent.dragRect, "", dragRectStyle);
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// With no EventSystem this returns true, so callers then treat the pointer as over GUI and
        /// ignore the mouse.
        /// </summary>
        public static bool CheckMouseOverGUI() {
            if (EventSystem.current == null) return true;

            return EventSystem.current.IsPointerOverGameObject();
        }

        void OnMouseMove() {
            if (selectionHandle.InUse()) return;

            // A drag that reaches GUI is cancelled; otherwise every mouse movement re-picks the
            // whole selection from the current rectangle.
            if (input.mouseDragEvent.isDragging) {
                if (CheckMouseOverGUI()) {
                    Debug.Log("cancel mouse drag");
                    input.mouseDragEvent.Cancel();
                    return;
                }
                UpdateDragPicker();
            }
        }

        void OnMouseUp() {

	        if(selectionHandle.InUse ()) { return; }

	        if(CheckMouseOverGUI ()) { return; }

            // After a drag, UpdateDragPicker has already set the selection, so releasing the
            // button only re-syncs the handle with it.
            if (input.mouseDragEvent.isDragging || input.mouseDragEvent.dragCanceled) {
                OnSelectionChange();
                return;
            }

            // Any movement during this frame disqualifies the release as a click.
            if (input.mouseMoveEvent.moved) return;

            // Only objects registered in the editor scene can be hit; the ray comes from
            // Camera.main at the raw mouse coordinates.
            GameObject go = HandleUtility.ObjectRaycast(Camera.main.ScreenPointToRay(new Vector2(input.rawMouseX, input.rawMouseY)), editorScene.GetChildren());

            if (go != null)
            {
                // A plain click replaces the selection, while shift or ctrl adds the object to it.
                if (!input.shiftLeftEvent.isDown && !input.ctrlLeftEvent.isDown)
                {
                    selection.SetSelection(go);
                }
                else
                {
                    selection.AddSelection(go);
                }
            }
            else
            {
                // Clicking empty space clears the selection unless a modifier is held. The handle
                // is hidden whenever the selection ends up empty.
                if (!input.shiftLeftEvent.isDown && !input.ctrlLeftEvent.isDown)
                {
                    selection.ClearSelection();
                }
                if (selection.selectionList.Count < 1)
                {
                    selectionHandle.SetIsHidden(true);
                }
            }
        }

        void UpdateDragPicker() {
            Rect dr = input.mouseDragEvent.dragRect;
            // The drag rectangle uses GUI coordinates with y measured from the top, while
            // WorldToScreenPoint measures y from the bottom, so y is flipped. For example, with a
            // screen height of 1080, dr.y 100 and height 200, sr.y becomes 1080 - 300 = 780.
            Rect sr = new Rect(dr.x, Screen.height - (dr.y + dr.height), dr.width, dr.height);

            List<GameObject> dragSelect = new List<GameObject>();

            foreach (GameObject go in editorScene.GetChildren()) {
                // Only each object's pivot is tested, and the depth component of the screen point
                // is dropped.
                Vector2 p = Camera.main.WorldToScreenPoint(go.transform.position);

                if (sr.Contains(p)) {
                    dragSelect.Add(go);
                }
            }

            selection.SetSelection(dragSelect);
        }

        /// <summary>
        /// The handle takes the first object's position and rotation but always starts at unit
        /// scale, so scale changes during a drag are measured against 1.
        /// </summary>
        public void OnSelectionChange() {
            if (selection.selectionList.Count > 0) {
                Transform t = selection.selectionList[0].transform;

                selectionHandle.SetTRS(t.position, t.localRotation, Vector3.one);
                selectionHandle.SetIsHidden(false);
            }
            else {
                selectionHandle.SetIsHidden(true);
            }
        }

        /// <summary>
        /// Holds references to the scene objects, not snapshots, so paste uses whatever state the
        /// objects have at paste time.
        /// </summary>
        public List<GameObject> copyList = new List<GameObject>();

        public void OnCopySelection() {
            copyList.Clear();

            foreach(GameObject go in selection.selectionList) {
                copyList.Add(go);
            }
        }

        public void OnPasteSelection() {
            if (copyList.Count == 0) return;

            selection.ClearSelection();

            foreach(GameObject go in copyList) {
                Vector3 pos = go.transform.position;
                
                // Each pasted copy is placed 2 units along x and then snapped with the current
                // move step. For example, x 3.0 with a step of 1 gives 5.0.
                pos.x += 2.0f;

                GameObject newInstance = MonoBehaviourSingleton<EditorScene>.instance.Instantiate(go, SnapUtility.Snap(pos, SelectionHandle.positionSnapValue), go.transform.rotation);

                newInstance.name = go.name;

                // Each copy is reported to the track element list and added to the selection; both
                // lists are refreshed once after the loop.
                MonoBehaviourSingleton<TrackElementList>.instance.OnTrackElementAdded(newInstance);

                MonoBehaviourSingleton<Selection>.instance.AddSelection(newInstance);
            }

            MonoBehaviourSingleton<TrackElementList>.instance.UpdateContents();
            MonoBehaviourSingleton<GateList>.instance.UpdateContents();
        }

        public void OnDeleteSelection() {
            // The selection is copied first and cleared only after the loop, so ClearSelection finds
            // it full and raises OnSelectionChanged, which hides the handle.
            List<GameObject> deleteList = new List<GameObject>();

            foreach (GameObject go in selection.selectionList) {
                deleteList.Add(go);
            }

            foreach (GameObject go in deleteList) {
               
                // RemoveInstance destroys only objects it finds in the scene's children list; the
                // selection itself is cleared after the loop.
                MonoBehaviourSingleton<EditorScene>.instance.RemoveInstance(go);
            }

            MonoBehaviourSingleton<Selection>.instance.ClearSelection();
            MonoBehaviourSingleton<TrackElementList>.instance.UpdateContents();
            MonoBehaviourSingleton<GateList>.instance.UpdateContents();
        }

        void Update() {
            // The W, E and R tool shortcuts are ignored while the right mouse button is held.
            if (input.rawRightClick < 0.5f) {
                if (input.wEvent.OnUp) {
                    OnMoveButtonClicked();
                } else if (input.eEvent.OnUp) {
                    OnRotateButtonClicked();
                } else if (input.rEvent.OnUp) {
                    OnScaleButtonClicked();
                }
            }

            if (input.copyEvent.OnUp) {
                OnCopySelection();
            }

            if (input.pasteEvent.OnUp) {
                OnPasteSelection();
            }

            // Within one frame, a release is handled before movement, so a click and a drag update
            // never run in the opposite order.
            if (input.mouseLeftEvent.OnUp) {
                OnMouseUp();
            }

            if (input.mouseMoveEvent.moved) {
                OnMouseMove();
            }

            if (input.deleteEvent.OnUp) {
                OnDeleteSelection();
            }

            // The camera position is snapped with SnapUtility at a step of 10 and flattened to y 0
            // before gridOffset is applied; the same is done for the handle grid below.
            Vector3 camPos = SnapUtility.Snap(cam.transform.position, 10.0f);
            camPos.y = 0.0f;
            gridUnderCam.transform.position = camPos + gridOffset;

            Vector3 selPos = SnapUtility.Snap(selectionHandle.transform.position, 10.0f);
            selPos.y = 0.0f;
            gridUnderSelectionHandle.transform.position = selPos + gridOffset;
        }

        /// <summary>
        /// The step only advances when the button's toggle icon is already active, so the first
        /// press selects the tool and later presses cycle its snap value. The index wraps to 0 at
        /// Count; for three values it goes 0, 1, 2, 0. At index 0 the text is hidden.
        /// </summary>
        void handleSnapValue(GameObject button, TextMeshProUGUI text, ref List<float> snapValues, ref int snapIndex) {
            if (button.GetComponent<IconToggle>().toggleIcon.activeInHierarchy) {
                snapIndex = snapIndex +1 >= snapValues.Count ? 0 : snapIndex + 1;

                if (snapIndex == 0) {
                    text.enabled = false;
                } else {
                    text.text = snapValues[snapIndex].ToString();
                    text.enabled = true;
                }
            }
        }

        public void OnMoveButtonClicked() {
            handleSnapValue(moveButton, moveSnapText, ref moveSnapValues, ref moveSnapIndex);

            // The list must hold at least one value, because it is read at the index just chosen.
            SelectionHandle.positionSnapValue = moveSnapValues[moveSnapIndex];

            currentEditMode = EditMode.MOVE;

            selectionHandle.SetTool(currentEditMode);
            
            // The shown or hidden icon is what handleSnapValue checks on the next press of each
            // button.
            moveButton.GetComponent<IconToggle>().Show();
            rotateButton.GetComponent<IconToggle>().Hide();
            scaleButton.GetComponent<IconToggle>().Hide();
        }

        public void OnRotateButtonClicked() {
            handleSnapValue(rotateButton, rotateSnapText, ref rotateSnapValues, ref rotateSnapIndex);

            SelectionHandle.rotationSnapValue = rotateSnapValues[rotateSnapIndex];

            currentEditMode = EditMode.ROTATE;
            
            selectionHandle.SetTool(currentEditMode);

            moveButton.GetComponent<IconToggle>().Hide();
            rotateButton.GetComponent<IconToggle>().Show();
            scaleButton.GetComponent<IconToggle>().Hide();
        }

        public void OnScaleButtonClicked() {
            handleSnapValue(scaleButton, scaleSnapText, ref scaleSnapValues, ref scaleSnapIndex);

            SelectionHandle.scaleSnapValue = scaleSnapValues[scaleSnapIndex];

            currentEditMode = EditMode.SCALE;
            
            selectionHandle.SetTool(currentEditMode);

            moveButton.GetComponent<IconToggle>().Hide();
            rotateButton.GetComponent<IconToggle>().Hide();
            scaleButton.GetComponent<IconToggle>().Show();
        }

        Transform _mTransform = null;

        /// <summary>
        /// A pivot object created on first use and reused for every handle move.
        /// </summary>
        Transform mTransform {
            get {
                if (_mTransform == null) {
                    _mTransform = new GameObject().transform;
                    _mTransform.name = "Handle Transform Parent";
                }

                return _mTransform;
            }
        }

        /// <summary>
        /// These are set at handle begin. The array is parallel by index to
        /// selection.selectionList, so the selection must keep its order and size for the whole
        /// drag.
        /// </summary>
        EditorTransform handleTransformOrigin;
        EditorTransform[] selectionTransformOrigin;

        void OnHandleBeginEvent(EditorTransform transform) {
            Debug.Log("OnHandleBeginEvent");
            handleTransformOrigin = transform;
            CacheSelectionTransforms();
        }

        /// <summary>
        /// When true, the selection moves as a rigid group under a pivot; when false, the handle
        /// delta is added to each object separately.
        /// </summary>
        bool global = true;

        void OnHandleMoveEvent(EditorTransform transform) {
            Debug.Log("OnHandleMoveEvent");

            // The delta is used only by the per-object branch below.
            EditorTransform delta = transform - handleTransformOrigin;

            if (global) {
                // The pivot is reset to the handle origin, and each object is restored to its
                // cached pose and parented to it, keeping its world pose. The pivot is then set to
                // the new handle transform, which carries the objects along. Finally the original
                // parents are restored, again keeping the world pose. Because every event starts
                // from the cached origins, no error builds up across moves.
                mTransform.SetTRS(handleTransformOrigin);

                Transform[] originalParents = new Transform[selection.selectionList.Count];

                for (int i = 0; i < selection.selectionList.Count; i++) {
                    GameObject go = selection.selectionList[i];
                    go.transform.SetTRS(selectionTransformOrigin[i]);
                    originalParents[i] = go.transform.parent;
                    go.transform.parent = mTransform;
                }

                mTransform.SetTRS(transform);

                for (int i = 0; i < selection.selectionList.Count; i++) {
                    selection.selectionList[i].transform.parent = originalParents[i];
                }
                return;
            }

            for (int i = 0; i < selection.selectionList.Count; i++) {
                // Relies on operator + of EditorTransform: positions add, rotation is multiplied
                // on the right, and scale is multiplied component by component.
                selection.selectionList[i].transform.SetTRS(selectionTransformOrigin[i] + delta);
            }

            return;
        }

        void OnHandleFinishEvent() {
            Debug.Log("OnHandleFinishEvent");
        }

        /// <summary>
        /// Takes a snapshot in selectionList order, which OnHandleMoveEvent uses to index into the
        /// array.
        /// </summary>
        void CacheSelectionTransforms() {
            int count = selection.selectionList.Count;
            selectionTransformOrigin = new EditorTransform[count];

            for (int i = 0; i < count; i++) {
                selectionTransformOrigin[i] = new EditorTransform(selection.selectionList[i].transform);
            }
        }

        public void OnExit()
        {
            MonoBehaviourSingleton<TrackLoader>.instance.LoadMainMenu();
        }
    }
}
