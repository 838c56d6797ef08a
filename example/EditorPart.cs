// Host program: the track editor part of "EmptyLevel" (under InstancesHelper.editor), with only the objects, fields and wiring the editor scripts use.
using System;
using System.Linq;
using TeldaLin;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds the track editor's objects under one root and hands every script the references it
    /// needs; all of it happens once, in Build.
    /// </summary>
    public static class EditorPart
    {
        /// <summary>
        /// Takes the root to build under and the scene whose OnSceneLoaded event refreshes both
        /// lists. Order matters: a PanelToggle must be stored in its dialog's panel field before
        /// any button binds to panel.Show or panel.Hide, because building a delegate from a method
        /// group on a null instance throws NullReferenceException.
        /// </summary>
        public static void Build(GameObject editor, EditorScene scene)
        {
            // First, so the other scripts read this frame's mouse and keys.
            var input = Kit.Object("Input", editor).AddComponent<EditorInputInstance>();
            // The PlayerInput is added to the same object as EditorInputInstance, whose On<action>
            // methods it calls.
            input.input = PlayerInput(input);

            GameObject cam = Kit.Object("EditorCamera", editor);
            // With this tag, Camera.main returns this camera as long as it is the first enabled
            // one tagged MainCamera.
            cam.tag = "MainCamera";
            // Ten metres from the origin, looking at it: an element placed from here lands in the middle of the screen.
            cam.transform.position = new Vector3(0, 6, -8);
            // The pitch is atan(6 / 8) = 36.87 degrees, the angle from this position down to the
            // origin.
            cam.transform.rotation = Quaternion.Euler(36.869898f, 0, 0);
            cam.AddComponent<Camera>();
            // The camera script reads the same input instance as the handle and EditorLogic.
            cam.AddComponent<EditorCamera>().input = input;

            Kit.Object("EventSystem", editor).AddComponent<EventSystem>();
            Kit.Object("Selection", editor).AddComponent<Selection>();

            var handle = Kit.Object("SelectionHandle", editor).AddComponent<SelectionHandle>();
            handle.input = input;
            // The handle gets one empty child per axis. Only the names X, Y and Z are set.
            foreach (string axis in new[] { "X", "Y", "Z" })
                Kit.Object(axis, handle.gameObject);

            var logic = Kit.Object("Logic", editor).AddComponent<EditorLogic>();
            logic.input = input;
            logic.selectionHandle = handle;
            // Two empty objects, which EditorLogic gets as the grid under the camera and the grid
            // under the selection handle.
            logic.gridUnderCam = Kit.Object("GridUnderCam", editor);
            logic.gridUnderSelectionHandle = Kit.Object("GridUnderSelection", editor);
            logic.HighlightMaterial = new Material((Shader)null);
            GameObject tools = Kit.Object("Tools", editor);
            // Move is the only tool built with active set to true. Each call also hands back that
            // tool's Snap text through the out field on the logic.
            logic.moveButton = Tool(tools, "Move", true, out logic.moveSnapText);
            logic.rotateButton = Tool(tools, "Rotate", false, out logic.rotateSnapText);
            logic.scaleButton = Tool(tools, "Scale", false, out logic.scaleSnapText);
            // The snap steps: index 0 first (its label hidden); each click on the tool in use takes the next.
            logic.moveSnapValues.AddRange(new[] { 0.1f, 0.5f, 1f, 5f });
            logic.rotateSnapValues.AddRange(new[] { 1f, 15f, 45f, 90f });
            logic.scaleSnapValues.AddRange(new[] { 0.1f, 0.25f, 0.5f, 1f });

            GameObject elements = Kit.Object("Elements", editor);
            var elementList = elements.AddComponent<TrackElementList>();
            elementList.scrollContent = Kit.Object("Content", elements);
            // The wiring runs after Row has added the row's own Button, which arrives here as b.
            // Element rows then get a Remove button child.
            elementList.elementPrefab = Row<TrackElementButton>("ElementRow", (r, b) =>
            {
                r.button = b;
                r.removeButton = Kit.Object("Remove", r.gameObject).AddComponent<Button>();
            });

            GameObject gates = Kit.Object("Gates", editor);
            var gateList = gates.AddComponent<GateList>();
            gateList.scrollContent = Kit.Object("Content", gates);
            // Gate rows, unlike element rows, pair a DragOrderObject on each row with a
            // DragOrderContainer on the content, plus a Handle child that carries DragHandle.
            gateList.scrollContent.AddComponent<DragOrderContainer>();
            gateList.gatePrefab = Row<GateButton>("GateRow", (r, b) =>
            {
                r.button = b;
                r.dragHandle = Kit.Object("Handle", r.gameObject).AddComponent<DragHandle>();
                r.removeButton = Kit.Object("Remove", r.gameObject).AddComponent<Button>();
                r.dragObject = r.gameObject.AddComponent<DragOrderObject>();
            });

            // A loaded track (from the main menu or the Open dialog) shows its elements and gates.
            scene.OnSceneLoaded += () => { elementList.UpdateContents(); gateList.UpdateContents(); };

            GameObject tabs = Kit.Object("Tabs", editor);
            PanelToggle elementsTab = Panel(elements, elementList.OnShown, elementList.OnHidden);
            PanelToggle gatesTab = Panel(gates, gateList.OnShown, gateList.OnHidden);
            // Each tab calls Hide on the other panel before Show on its own. Both calls happen on
            // every click, even when the tab is already open.
            Kit.Button(tabs, "Elements", "Elements", () => { gatesTab.Hide(); elementsTab.Show(); });
            Kit.Button(tabs, "Gates", "Gates", () => { elementsTab.Hide(); gatesTab.Show(); });

            GameObject prefabs = Kit.Object("Prefabs", editor);
            // Player.Asset is handed a factory. The preview it builds has a Label text, which
            // becomes PrefabPreview's text field.
            prefabs.AddComponent<PrefabBrowser>().prefabPreview = Player.Asset(() =>
            {
                var preview = Kit.Object("PrefabPreview").AddComponent<PrefabPreview>();
                preview.text = Kit.Text(preview.gameObject, "Label");
                return preview;
            });

            GameObject menu = Kit.Object("Menu", editor);

            GameObject save = Kit.Object("SaveDialog", editor, false);
            var saveDialog = save.AddComponent<TrackSaveDialog>();
            // The field is kept in a local so that the save panel's show handler can clear it.
            TMP_InputField fileName = Kit.Input(save, "Name", "File name", saveDialog.OnFileNameChanged);
            // Shown again, the dialog starts with an empty name (OnShown forgets the path the name gave).
            saveDialog.panel = Panel(save, () => { fileName.SetTextWithoutNotify(""); saveDialog.OnShown(); }, saveDialog.OnHidden);
            // Files fills three dialog fields at once: the list content and the even and odd row
            // prefabs, which are the same prefab.
            Files(save, out saveDialog.scrollContent, out saveDialog.fileRowEvenPrefab, out saveDialog.fileRowOddPrefab);
            Kit.Button(save, "Save", "Save", saveDialog.OnFileSave);
            // Cancel binds to the Hide of the toggle stored two lines above; binding it before
            // that assignment would throw.
            Kit.Button(save, "Cancel", "Cancel", saveDialog.panel.Hide);

            GameObject open = Kit.Object("OpenDialog", editor, false);
            var openDialog = open.AddComponent<TrackOpenDialog>();
            openDialog.panel = Panel(open, openDialog.OnShown, openDialog.OnHidden);
            Files(open, out openDialog.scrollContent, out openDialog.fileRowEvenPrefab, out openDialog.fileRowOddPrefab);
            Kit.Button(open, "Open", "Open", openDialog.OnFileOpen);
            Kit.Button(open, "Cancel", "Cancel", openDialog.panel.Hide);

            GameObject delete = Kit.Object("DeleteDialog", editor, false);
            var deleteDialog = delete.AddComponent<TrackDeleteDialog>();
            deleteDialog.panel = Panel(delete, deleteDialog.OnShown, deleteDialog.OnHidden);
            // The question is created without text, unlike the exit dialog's fixed question. The
            // text field is handed to the dialog script.
            deleteDialog.text = Kit.Text(delete, "Question");
            deleteDialog.loadingSpinner = Kit.Text(delete, "Spinner", "...", false).gameObject;
            Kit.Button(delete, "Delete", "Delete", deleteDialog.OnDelete);
            Kit.Button(delete, "Cancel", "Cancel", deleteDialog.panel.Hide);

            GameObject upload = Kit.Object("UploadDialog", editor, false);
            var uploadDialog = upload.AddComponent<TrackUploadDialog>();
            uploadDialog.panel = Panel(upload, uploadDialog.OnShown, uploadDialog.OnHidden);
            // The upload name field is not kept. Unlike the save dialog's name, it is not cleared
            // when the dialog is shown again.
            Kit.Input(upload, "Name", "Track name", uploadDialog.OnTrackNameChanged);
            uploadDialog.loadingSpinner = Kit.Text(upload, "Spinner", "...", false).gameObject;
            Kit.Button(upload, "Upload", "Upload", uploadDialog.OnUpload);
            Kit.Button(upload, "Cancel", "Cancel", uploadDialog.panel.Hide);

            GameObject exit = Kit.Object("ExitDialog", editor, false);
            var exitDialog = exit.AddComponent<TrackExitDialog>();
            exitDialog.panel = Panel(exit, exitDialog.OnShown, exitDialog.OnHidden);
            // The exit dialog is the only dialog that gets the editor logic.
            exitDialog.editorLogic = logic;
            Kit.Text(exit, "Question", "Leave the editor? Unsaved changes are lost.");
            Kit.Button(exit, "Exit", "Exit", exitDialog.OnExit);
            Kit.Button(exit, "Cancel", "Cancel", exitDialog.panel.Hide);

            // The menu buttons come last because each binds to a dialog's panel.Show, and those
            // toggles exist only after the dialog blocks above.
            Kit.Button(menu, "Open", "Open", openDialog.panel.Show);
            Kit.Button(menu, "Save", "Save", saveDialog.panel.Show);
            Kit.Button(menu, "Upload", "Upload", uploadDialog.panel.Show);
            Kit.Button(menu, "Delete", "Delete", deleteDialog.panel.Show);
            Kit.Button(menu, "Exit", "Exit", exitDialog.panel.Show);

            GameObject message = Kit.Object("Message", editor);
            var messageBox = message.AddComponent<Message>();
            GameObject box = Kit.Object("Panel", message, false);
            // Message has no show or hide work of its own, so both hooks are empty lambdas. Here
            // the toggle sits on the box itself; the main menu's message box puts it on the outer
            // Message object and points togglePanel at the box.
            messageBox.panelToggle = Panel(box, () => { }, () => { });
            messageBox.messageTitle = Kit.Text(box, "Title");
            messageBox.messageContent = Kit.Text(box, "Content");
            Kit.Button(box, "OK", "OK", messageBox.panelToggle.Hide);
        }

        // The "Editor" map of the input actions, each action routed to EditorInputInstance.On<action> (Invoke Unity Events).
        static PlayerInput PlayerInput(EditorInputInstance input)
        {
            var pi = input.gameObject.AddComponent<PlayerInput>();
            // A new instance of the TeldaLin.Input wrapper supplies the action asset through its
            // asset property.
            pi.actions = new TeldaLin.Input().asset;
            pi.defaultActionMap = "Editor";
            // First throws InvalidOperationException if the asset has no map named Editor. One
            // ActionEvent is built for each action in that map.
            pi.actionEvents = pi.actions.actionMaps.First(m => m.name == "Editor").actions.Select(action =>
            {
                var e = new PlayerInput.ActionEvent(action);
                // Delegate.CreateDelegate binds to the instance method named On plus the action
                // name, so an action X calls input.OnX(context). If no method of that name fits a
                // CallbackContext parameter, it throws ArgumentException, so a new action in the
                // map needs its handler on EditorInputInstance first.
                e.AddListener((UnityAction<InputAction.CallbackContext>)Delegate.CreateDelegate(
                    typeof(UnityAction<InputAction.CallbackContext>), input, "On" + action.name));
                return e;
            }).ToArray();
            return pi;
        }

        // A tool button (EditorLogic wires its click): "Active" is its IconToggle's icon, "Snap" the snap step once it is not the first.
        static GameObject Tool(GameObject parent, string name, bool active, out TextMeshProUGUI snap)
        {
            GameObject button = Kit.Object(name, parent);
            button.AddComponent<Button>();
            Kit.Text(button, "Label", name);
            button.AddComponent<IconToggle>().toggleIcon = Kit.Text(button, "Active", "active", active).gameObject;
            snap = Kit.Text(button, "Snap");
            // The Snap text component starts disabled, so it shows nothing until something enables
            // it.
            snap.enabled = false;
            return button;
        }

        /// <summary>
        /// Gives the panel its own PanelToggle, whose togglePanel is the panel itself, and adds the
        /// two callbacks as listeners to onShow and onHide. The toggle is returned so the caller
        /// can store it and bind buttons to it.
        /// </summary>
        static PanelToggle Panel(GameObject panel, UnityAction onShow, UnityAction onHide)
        {
            var toggle = panel.AddComponent<PanelToggle>();
            toggle.togglePanel = panel;
            toggle.onShow.AddListener(onShow);
            toggle.onHide.AddListener(onHide);
            return toggle;
        }

        // A list-row prefab whose texts the row script fills: a button and its "Label".
        static T Row<T>(string name, Action<T, Button> wire) where T : Component => Player.Asset(() =>
        {
            GameObject row = Kit.Object(name);
            Button button = row.AddComponent<Button>();
            Kit.Text(row, "Label");
            // The script is added after the Button and the Label, and wire runs last. The callback
            // can therefore set fields on the script and add more children.
            T script = row.AddComponent<T>();
            wire(script, button);
            return script;
        });

        // The track files of a dialog: "Files/Content" with its rows.
        static void Files(GameObject dialog, out GameObject content, out TrackFileButton even, out TrackFileButton odd)
        {
            // Only the content object is kept; the list object that Kit.List returns is dropped.
            Kit.List(dialog, "Files", out content);
            // even and odd get the same prefab. The callback ignores its third argument s, while
            // the main menu rows store it as selectionIcon.
            even = odd = Kit.Row<TrackFileButton>("FileRow", (r, b, s) =>
            {
                r.button = b;
                r.iconDrive = Kit.Text(r.gameObject, "Local", "local", false).gameObject;
                r.iconCloud = Kit.Text(r.gameObject, "Online", "online", false).gameObject;
            });
        }
    }
}
