// Stand-in for the Unity Input System: the device list, layouts and processors, and the host's entry point that actuates controls by path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice> { new Keyboard(), new Mouse(), new Gamepad() };
        static readonly Dictionary<string, (Type type, InputDeviceMatcher? matches)> s_Layouts = new Dictionary<string, (Type, InputDeviceMatcher?)>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Processors are only recorded. Nothing shown here reads this private table, so unlike in
        /// Unity, no registered processor changes a control's value.
        /// </summary>
        static readonly Dictionary<string, Type> s_Processors = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();
        internal static InputActionRebindingExtensions.RebindingOperation s_Rebinding;

        // The matcher names the hardware the layout is for; no hardware is discovered here, so the host adds a device by layout name.
        public static void RegisterLayout<T>(string name = null, InputDeviceMatcher? matches = null) where T : InputDevice
        {
            s_Layouts[name ?? typeof(T).Name] = (typeof(T), matches);
        }

        public static void RegisterProcessor<T>(string name = null)
        {
            string n = typeof(T).Name;
            s_Processors[name ?? (n.EndsWith("Processor") ? n.Substring(0, n.Length - "Processor".Length) : n)] = typeof(T);
        }

        // A device of a registered layout, with one control per [InputControl] of the layout's state type.
        public static InputDevice AddDevice(string layout)
        {
            if (!s_Layouts.TryGetValue(layout, out var entry))
            {
                throw new ArgumentException($"Cannot find layout '{layout}'");
            }
            var device = ((InputDevice)Activator.CreateInstance(entry.type, true)).Named(layout);
            Type stateType = entry.type.GetCustomAttribute<InputControlLayoutAttribute>()?.stateType;
            if (stateType != null)
            {
                foreach (FieldInfo field in stateType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    foreach (InputControlAttribute c in field.GetCustomAttributes<InputControlAttribute>())
                    {
                        // Unlike Unity, a control's layout only chooses between a button
                        // ("Button") and a single axis. Any other layout, a stick among them,
                        // becomes one plain axis with no children, and bit is ignored.
                        device.Add(c.name ?? field.Name, c.layout == "Button" ? new ButtonControl() : new AxisControl());
                    }
                }
            }
            device.CallFinishSetup();
            s_Devices.Add(device);
            return device;
        }

        // The host's entry point: sets every axis and button at or under the path (e.g. "<Keyboard>/escape", "<Gamepad>/leftStick/x"; 0 releases) and updates the actions.
        public static void Set(string path, float value)
        {
            List<AxisControl> leaves = FindControls(path).SelectMany(Leaves).ToList();
            if (leaves.Count == 0)
            {
                throw new ArgumentException($"No control at '{path}'");
            }
            foreach (AxisControl leaf in leaves)
            {
                leaf.value = value;
            }
            Changed(leaves);
        }

        // Sets a two-axis control (a stick, "<Mouse>/position") and updates the actions.
        public static void Set(string path, Vector2 value)
        {
            List<Vector2Control> controls = FindControls(path).OfType<Vector2Control>().ToList();
            if (controls.Count == 0)
            {
                throw new ArgumentException($"No two-axis control at '{path}'");
            }
            foreach (Vector2Control c in controls)
            {
                c.x.value = value.x;
                c.y.value = value.y;
            }
            Changed(controls.SelectMany(c => new[] { c.x, c.y }).ToList());
        }

        static void Changed(List<AxisControl> leaves)
        {
            s_Rebinding?.OnChange(leaves);
            // Actions are evaluated at once inside Set, not during a later input update as in
            // Unity.
            foreach (InputAction action in s_EnabledActions.ToArray())
            {
                if (action.enabled)
                {
                    action.Evaluate();
                }
            }
        }

        static IEnumerable<AxisControl> Leaves(InputControl control)
        {
            return control is AxisControl axis ? new[] { axis } : control.children.SelectMany(Leaves);
        }

        // A binding path: "<Layout>/control/child" or "*/control".
        internal static List<InputControl> FindControls(string path)
        {
            var found = new List<InputControl>();
            if (string.IsNullOrEmpty(path))
            {
                return found;
            }
            string[] parts = path.Split('/');
            foreach (InputDevice device in s_Devices)
            {
                // Only "*" and "<Layout>" are understood as the device part. A device name, a
                // usage in braces or a wildcard inside a control name finds nothing here, though
                // Unity's control paths accept them.
                if (parts[0] != "*" && !(parts[0].StartsWith("<") && device.IsLayout(parts[0].Trim('<', '>'))))
                {
                    continue;
                }
                InputControl c = device;
                for (int i = 1; i < parts.Length && c != null; i++)
                {
                    c = c.Child(parts[i]);
                }
                if (c != null)
                {
                    found.Add(c);
                }
            }
            return found;
        }

        // Whether the control is at or under a control the path names.
        internal static bool Matches(InputControl control, string path)
        {
            List<InputControl> named = FindControls(path);
            for (InputControl c = control; c != null; c = c.parent)
            {
                if (named.Contains(c))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public abstract class InputProcessor<TValue>
    {
        public abstract TValue Process(TValue value, InputControl control);
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InputControlLayoutAttribute : Attribute
    {
        public Type stateType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class InputControlAttribute : Attribute
    {
        public string name { get; set; }
        public string layout { get; set; }
        public uint bit { get; set; }
    }

    // Matches a device description: each pattern is a description property and the value it must have.
    public struct InputDeviceMatcher
    {
        KeyValuePair<string, object>[] m_Patterns;

        internal IEnumerable<KeyValuePair<string, object>> patterns => m_Patterns ?? Array.Empty<KeyValuePair<string, object>>();

        public InputDeviceMatcher WithInterface(string pattern)
        {
            return With("interface", pattern);
        }

        public InputDeviceMatcher WithCapability<TValue>(string path, TValue value)
        {
            return With(path, value);
        }

        InputDeviceMatcher With(string key, object value)
        {
            return new InputDeviceMatcher { m_Patterns = patterns.Append(new KeyValuePair<string, object>(key, value)).ToArray() };
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public interface IInputStateTypeInfo
    {
        Utilities.FourCC format { get; }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct FourCC
    {
        readonly int m_Code;

        public FourCC(char a, char b = ' ', char c = ' ', char d = ' ')
        {
            m_Code = (a << 24) | (b << 16) | (c << 8) | d;
        }

        public override string ToString()
        {
            return $"{(char)(m_Code >> 24)}{(char)((m_Code >> 16) & 0xff)}{(char)((m_Code >> 8) & 0xff)}{(char)(m_Code & 0xff)}";
        }
    }
}
