// The class Unity generates from the game's input-actions asset: the maps Menu, Editor and Flight with their default bindings.
using UnityEngine;
using UnityEngine.InputSystem;

namespace TeldaLin
{
    public class Input
    {
        /// <summary>
        /// One callback per action of the Menu map, each named "On" plus the action's name; the
        /// Input System hands over the phase and value in the CallbackContext.
        /// </summary>
        public interface IMenuActions
        {
            void OnPause(InputAction.CallbackContext context);
            void OnDebugMode(InputAction.CallbackContext context);
            void OnDebugToggle(InputAction.CallbackContext context);
            void OnRestartSim(InputAction.CallbackContext context);
            void OnWriteConfigs(InputAction.CallbackContext context);
            void OnReadConfigs(InputAction.CallbackContext context);
        }

        // The flight channels in CustomInputInstance's order. Bindings per channel: 0 the radio (a HID
        // joystick: sticks AETR on axis1..4, switches on axis5..8), 1 the gamepad (mode 2), 2 the keyboard.
        static readonly string[,] flightBindings =
        {
            { "Roll", "*/axis1", "<Gamepad>/rightStick/x", "" },
            { "Pitch", "*/axis2", "<Gamepad>/rightStick/y", "" },
            { "Throttle", "*/axis3", "<Gamepad>/leftStick/y", "" },
            { "Yaw", "*/axis4", "<Gamepad>/leftStick/x", "" },
            { "Arm", "*/axis5", "<Gamepad>/rightShoulder", "<Keyboard>/1" },
            { "Beeper", "*/axis6", "<Gamepad>/leftShoulder", "<Keyboard>/2" },
            { "Aux3", "*/axis7", "<Gamepad>/buttonNorth", "<Keyboard>/3" },
            { "Aux4", "*/axis8", "<Gamepad>/buttonWest", "<Keyboard>/4" },
            { "Reset", "*/button1", "<Gamepad>/buttonSouth", "<Keyboard>/backspace" },
            { "CameraDown", "*/button2", "<Gamepad>/dpad/down", "<Keyboard>/pageDown" },
            { "CameraUp", "*/button3", "<Gamepad>/dpad/up", "<Keyboard>/pageUp" },
            { "FovDown", "*/button4", "<Gamepad>/dpad/left", "<Keyboard>/minus" },
            { "FovUp", "*/button5", "<Gamepad>/dpad/right", "<Keyboard>/equals" },
        };

        /// <summary>
        /// The single asset that owns all three maps; it is set once in the constructor and never
        /// replaced, so Menu, Editor and Flight always belong to it.
        /// </summary>
        public InputActionAsset asset { get; }
        public InputActionMap Menu { get; }
        public InputActionMap Editor { get; }
        public InputActionMap Flight { get; }

        public Input()
        {
            // InputActionAsset is a ScriptableObject, so it is made with CreateInstance rather
            // than new; the maps are then built in code instead of being loaded from JSON.
            asset = ScriptableObject.CreateInstance<InputActionAsset>();

            Menu = asset.AddActionMap("Menu");
            // AddAction returns the new action, so the chained AddBinding gives Pause a second
            // binding, and either Escape or the gamepad's Start triggers it.
            Menu.AddAction("Pause", InputActionType.Button, "<Keyboard>/escape").AddBinding("<Gamepad>/start");
            Menu.AddAction("DebugMode", InputActionType.Button, "<Keyboard>/f2");
            Menu.AddAction("DebugToggle", InputActionType.Button, "<Keyboard>/f1");
            Menu.AddAction("RestartSim", InputActionType.Button, "<Keyboard>/f5");
            Menu.AddAction("WriteConfigs", InputActionType.Button, "<Keyboard>/f9");
            Menu.AddAction("ReadConfigs", InputActionType.Button, "<Keyboard>/f10");

            Editor = asset.AddActionMap("Editor");
            InputAction navigate = Editor.AddAction("Navigate", InputActionType.Value, "<Gamepad>/leftStick");
            // Each 2DVector composite turns four keys into one Vector2 and normalizes it by
            // default, so W and D held together give about (0.707, 0.707), not (1, 1).
            navigate.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            navigate.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
            Editor.AddAction("MousePos", InputActionType.Value, "<Mouse>/position");
            Editor.AddAction("MouseDelta", InputActionType.Value, "<Mouse>/delta");
            Editor.AddAction("LeftClick", InputActionType.Button, "<Mouse>/leftButton");
            Editor.AddAction("MiddleClick", InputActionType.Button, "<Mouse>/middleButton");
            Editor.AddAction("RightClick", InputActionType.Button, "<Mouse>/rightButton");
            Editor.AddAction("Scroll", InputActionType.Value, "<Mouse>/scroll");
            // Action names stay upper-case while the path is lower-cased, so "Q" binds
            // "<Keyboard>/q"; W is also in the WASD composite above, so one press drives both
            // actions.
            foreach (string key in new[] { "Q", "W", "E", "R" })
            {
                Editor.AddAction(key, InputActionType.Button, "<Keyboard>/" + key.ToLowerInvariant());
            }
            foreach (string key in new[] { "Ctrl", "Shift", "Alt" })
            {
                // The name is spliced into both paths, so "Shift" gives "<Keyboard>/leftShift" and
                // "<Keyboard>/rightShift", and either side's key triggers the action.
                Editor.AddAction(key, InputActionType.Button, "<Keyboard>/left" + key).AddBinding("<Keyboard>/right" + key);
            }
            Editor.AddAction("C", InputActionType.Button, "<Keyboard>/c");
            Editor.AddAction("V", InputActionType.Button, "<Keyboard>/v");
            Editor.AddAction("Delete", InputActionType.Button, "<Keyboard>/delete");

            Flight = asset.AddActionMap("Flight");
            // Rows become actions in table order, each taking columns 1 to 3 as bindings. Binding
            // index 0 is therefore always the radio, 1 the gamepad and 2 the keyboard, even where
            // the keyboard cell is empty and adds a binding with no path.
            for (int i = 0; i < flightBindings.GetLength(0); i++)
            {
                InputAction action = Flight.AddAction(flightBindings[i, 0], InputActionType.Value);
                for (int b = 1; b < flightBindings.GetLength(1); b++)
                {
                    action.AddBinding(flightBindings[i, b]);
                }
            }
        }
    }
}
