// Stand-in for the Unity Input System: controls and devices (Keyboard, Mouse, Gamepad, devices built from a state type).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();

        public string name { get; internal set; }
        public InputControl parent { get; private set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public InputDevice device
        {
            get
            {
                InputControl c = this;
                while (c.parent != null)
                {
                    c = c.parent;
                }
                return (InputDevice)c;
            }
        }

        internal T Add<T>(string childName, T child) where T : InputControl
        {
            child.name = childName;
            child.parent = this;
            children.Add(child);
            return child;
        }

        internal InputControl Child(string childName)
        {
            return children.Find(c => string.Equals(c.name, childName, StringComparison.OrdinalIgnoreCase));
        }

        public abstract object ReadValueAsObject();

        /// <summary>
        /// The base magnitude here is 0, while Unity's base EvaluateMagnitude returns -1 to mean
        /// the control has no magnitude.
        /// </summary>
        public virtual float EvaluateMagnitude()
        {
            return 0;
        }

        public TControl GetChildControl<TControl>(string path) where TControl : InputControl
        {
            InputControl c = this;
            foreach (string part in path.Split('/'))
            {
                c = c?.Child(part);
            }
            if (c is TControl found)
            {
                return found;
            }
            throw new ArgumentException($"Cannot find control '{path}' of type {typeof(TControl).Name} in '{this.path}'");
        }

        protected virtual void FinishSetup()
        {
        }

        internal void CallFinishSetup()
        {
            FinishSetup();
        }
    }

    public abstract class InputControl<TValue> : InputControl
    {
        public abstract TValue ReadValue();

        public override object ReadValueAsObject()
        {
            return ReadValue();
        }
    }

    public class InputDevice : InputControl
    {
        public string layout { get; internal set; }

        internal bool IsLayout(string layoutName)
        {
            if (string.Equals(layout, layoutName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            for (Type t = GetType(); t != typeof(InputControl); t = t.BaseType)
            {
                if (string.Equals(t.Name, layoutName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public override object ReadValueAsObject()
        {
            return null;
        }

        internal InputDevice Named(string deviceName)
        {
            layout = deviceName;
            name = deviceName;
            return this;
        }

        internal void AddButtons(params string[] names)
        {
            foreach (string n in names)
            {
                Add(n, new ButtonControl());
            }
        }
    }

    public class Keyboard : InputDevice
    {
        public Keyboard()
        {
            Named("Keyboard");
            for (char c = 'a'; c <= 'z'; c++)
            {
                AddButtons(c.ToString());
            }
            for (int i = 0; i <= 9; i++)
            {
                AddButtons(i.ToString());
            }
            for (int i = 1; i <= 12; i++)
            {
                AddButtons("f" + i);
            }
            AddButtons("escape", "space", "enter", "tab", "backspace", "delete", "insert", "home", "end",
                "pageUp", "pageDown", "upArrow", "downArrow", "leftArrow", "rightArrow", "minus", "equals",
                "leftShift", "rightShift", "leftCtrl", "rightCtrl", "leftAlt", "rightAlt");
        }
    }

    public class Mouse : InputDevice
    {
        public Mouse()
        {
            Named("Mouse");
            Add("position", new Vector2Control());
            Add("delta", new Vector2Control());
            Add("scroll", new Vector2Control());
            AddButtons("leftButton", "middleButton", "rightButton");
        }
    }

    public class Gamepad : InputDevice
    {
        public Gamepad()
        {
            Named("Gamepad");
            Add("leftStick", new StickControl());
            Add("rightStick", new StickControl());
            Add("dpad", new DpadControl());
            AddButtons("buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "leftShoulder", "rightShoulder",
                "leftTrigger", "rightTrigger", "start", "select", "leftStickPress", "rightStickPress");
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value;

        public override float ReadValue()
        {
            return value;
        }

        public override float EvaluateMagnitude()
        {
            return Math.Abs(value);
        }
    }

    /// <summary>
    /// A button in this stub is only an axis. It has no press point and no isPressed or
    /// wasPressedThisFrame, which Unity's ButtonControl has, so any nonzero value counts as a
    /// nonzero magnitude.
    /// </summary>
    public class ButtonControl : AxisControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2Control()
        {
            x = Add("x", new AxisControl());
            y = Add("y", new AxisControl());
        }

        public override Vector2 ReadValue()
        {
            return new Vector2(x.value, y.value);
        }

        public override float EvaluateMagnitude()
        {
            return ReadValue().magnitude;
        }
    }

    /// <summary>
    /// This stick is a bare two-axis control. Unlike Unity's StickControl, it has no up, down, left
    /// and right buttons and applies no deadzone.
    /// </summary>
    public class StickControl : Vector2Control
    {
    }

    public class DpadControl : InputControl<Vector2>
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        public DpadControl()
        {
            up = Add("up", new ButtonControl());
            down = Add("down", new ButtonControl());
            left = Add("left", new ButtonControl());
            right = Add("right", new ButtonControl());
        }

        public override Vector2 ReadValue()
        {
            return new Vector2(right.value - left.value, up.value - down.value);
        }

        public override float EvaluateMagnitude()
        {
            return ReadValue().magnitude;
        }
    }
}
