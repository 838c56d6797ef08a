// The flight input of a race: reads the Flight map's channels into values each frame; rebinding, reset and axis flip for the controls panel.
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TeldaLin
{
    /// <summary>
    /// values: 0 roll, 1 pitch, 2 throttle, 3 yaw (-1..1), 4..7 aux switches (4 arm, 5 beeper), 8 reset,
    /// 9/10 camera angle down/up, 11/12 FOV down/up. They keep their last reading while disabled (the quad reads
    /// them); GetValue reads the channel live, so the controls panel shows the input while flight input is off.
    /// </summary>
    public class CustomInputInstance : MonoBehaviour
    {
        public float[] values = new float[13];

        Input input;
        bool[] flipped;
        InputActionRebindingExtensions.RebindingOperation rebinding;

        void Awake()
        {
            input = new Input();
            flipped = new bool[input.Flight.actions.Count];
            input.Flight.Enable();
        }

        void OnDestroy()
        {
            input.Flight.Disable();
        }

        void Update()
        {
            for (int i = 0; i < values.Length && i < input.Flight.actions.Count; i++)
            {
                values[i] = GetValue(i);
            }
        }

        public float GetValue(int index)
        {
            float v = input.Flight.actions[index].ReadValue<float>();
            return flipped[index] ? -v : v;
        }

        /// <summary>
        /// The next control moved past half way becomes the binding; Escape cancels.
        /// </summary>
        public void Rebind(int channel, int binding, Action onStart, Action onCanceled, Action onCompleted)
        {
            if (rebinding != null)
            {
                rebinding.Dispose();
                input.Flight.Enable();
            }
            InputAction action = input.Flight.actions[channel];
            action.Disable();
            onStart?.Invoke();
            rebinding = action.PerformInteractiveRebinding(binding)
                .WithControlsExcluding("<Mouse>")
                .WithCancelingThrough("<Keyboard>/escape")
                .OnCancel(op => FinishRebind(action, onCanceled))
                .OnComplete(op => FinishRebind(action, onCompleted))
                .Start();
        }

        void FinishRebind(InputAction action, Action then)
        {
            rebinding.Dispose();
            rebinding = null;
            action.Enable();
            then?.Invoke();
        }

        public void Reset(int channel)
        {
            input.Flight.actions[channel].RemoveAllBindingOverrides();
            flipped[channel] = false;
        }

        public void FlipAxis(int channel)
        {
            flipped[channel] = !flipped[channel];
        }

        /// <summary>
        /// The bound control as "Layout control" (e.g. "Gamepad leftStick/y"), "-" when unbound; a flipped
        /// channel is marked "(inverted)".
        /// </summary>
        public string GetBindingName(int channel, int binding)
        {
            string path = input.Flight.actions[channel].bindings[binding].effectivePath;
            string name = string.IsNullOrEmpty(path) ? "-" : path.Replace("<", "").Replace(">/", " ").Replace("*/", "");
            return flipped[channel] ? name + " (inverted)" : name;
        }
    }
}
