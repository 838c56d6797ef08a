// Stand-in for the Unity Input System: actions, maps, assets, bindings with overrides and 2D-vector composites, interactive rebinding.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
    }

    public sealed class InputAction
    {
        const float PressPoint = 0.5f;
        const float ReleasePoint = PressPoint * 0.75f;

        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        object m_LastValue;

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; } = Guid.NewGuid();
        public InputActionMap actionMap { get; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal InputAction(InputActionMap map, string name, InputActionType type)
        {
            actionMap = map;
            this.name = name;
            this.type = type;
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            phase = InputActionPhase.Waiting;
            m_LastValue = null;
            InputSystem.s_EnabledActions.Add(this);
            // Value actions check the controls' current state when enabled.
            if (type == InputActionType.Value)
            {
                Evaluate();
            }
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            InputSystem.s_EnabledActions.Remove(this);
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                Fire(InputActionPhase.Canceled);
            }
            phase = InputActionPhase.Disabled;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            object value = enabled ? ReadRaw(out _) : null;
            return value == null ? default : (TValue)value;
        }

        // The value of the most actuated control (or composite) the bindings name.
        object ReadRaw(out float magnitude)
        {
            var candidates = new List<(object value, float magnitude)>();
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                if (m_Bindings[i].isComposite)
                {
                    Vector2 v = ReadComposite(i);
                    candidates.Add((v, v.magnitude));
                }
                else if (!m_Bindings[i].isPartOfComposite)
                {
                    foreach (InputControl c in InputSystem.FindControls(m_Bindings[i].effectivePath))
                    {
                        candidates.Add((c.ReadValueAsObject(), c.EvaluateMagnitude()));
                    }
                }
            }
            object best = null;
            magnitude = 0;
            foreach (var c in candidates)
            {
                if (best == null || c.magnitude > magnitude)
                {
                    best = c.value;
                    magnitude = c.magnitude;
                }
            }
            return best;
        }

        // A 2DVector composite: the parts up, down, left and right that follow the binding.
        Vector2 ReadComposite(int index)
        {
            float up = 0, down = 0, left = 0, right = 0;
            for (int i = index + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                float v = InputSystem.FindControls(m_Bindings[i].effectivePath).Select(c => c.EvaluateMagnitude()).DefaultIfEmpty(0).Max();
                switch (m_Bindings[i].name.ToLowerInvariant())
                {
                    case "up": up = v; break;
                    case "down": down = v; break;
                    case "left": left = v; break;
                    case "right": right = v; break;
                }
            }
            var r = new Vector2(right - left, up - down);
            // Part magnitudes are kept as they are, and only vectors longer than 1 are normalized.
            // For example, right at 0.3 gives (0.3, 0), and up plus right both at 1 give about
            // (0.71, 0.71). Unity's default DigitalNormalized mode treats each part as simply on
            // or off.
            return r.magnitude > 1 ? r.normalized : r;
        }

        // Buttons: started and performed on press past the press point, canceled on release.
        // Values: started and performed on actuation, performed on each change, canceled back at rest.
        internal void Evaluate()
        {
            object value = ReadRaw(out float magnitude);
            bool changed = !Equals(value, m_LastValue);
            m_LastValue = value;
            if (type == InputActionType.Button)
            {
                if (phase == InputActionPhase.Waiting && magnitude >= PressPoint)
                {
                    Fire(InputActionPhase.Started);
                    Fire(InputActionPhase.Performed);
                }
                else if (phase == InputActionPhase.Performed && magnitude < ReleasePoint)
                {
                    Fire(InputActionPhase.Canceled);
                }
            }
            else if (magnitude > 0)
            {
                if (phase == InputActionPhase.Waiting)
                {
                    Fire(InputActionPhase.Started);
                    Fire(InputActionPhase.Performed);
                }
                else if (changed)
                {
                    Fire(InputActionPhase.Performed);
                }
            }
            else if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
            {
                Fire(InputActionPhase.Canceled);
            }
        }

        void Fire(InputActionPhase p)
        {
            if (!enabled && p != InputActionPhase.Canceled)
            {
                return;
            }
            phase = p;
            var handler = p == InputActionPhase.Started ? started : p == InputActionPhase.Performed ? performed : canceled;
            try
            {
                handler?.Invoke(new CallbackContext(this, p));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (p == InputActionPhase.Canceled && enabled)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        public struct CallbackContext
        {
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool performed => phase == InputActionPhase.Performed;

            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                this.phase = phase;
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                // This reads the action's value at the moment of the call, not the value of the
                // control that triggered the callback as Unity does. In the canceled callback
                // raised by Disable, it gives default, because enabled is already false.
                return action.ReadValue<TValue>();
            }
        }
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new List<InputAction>();

        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;

        public InputActionMap(string name)
        {
            this.name = name;
        }

        public void Enable()
        {
            foreach (InputAction action in m_Actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in m_Actions)
            {
                action.Disable();
            }
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => m_ActionMaps;

        public void Enable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Disable();
            }
        }
    }

    /// <summary>
    /// This holds no action here, while Unity's InputActionReference exposes the referenced action
    /// through its action property.
    /// </summary>
    public class InputActionReference : ScriptableObject
    {
    }

    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            var map = new InputActionMap(name);
            asset.m_ActionMaps.Add(map);
            return map;
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(map, name, type);
            map.m_Actions.Add(action);
            if (binding != null)
            {
                action.AddBinding(binding);
            }
            return action;
        }

        public static void AddBinding(this InputAction action, string path)
        {
            action.m_Bindings.Add(new InputBinding { path = path });
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            // Only 2DVector composites are built here, and any other composite name throws, while
            // Unity also supports others such as 1DAxis and ButtonWithOneModifier.
            if (composite != "2DVector")
            {
                throw new NotSupportedException($"Composite '{composite}'");
            }
            action.m_Bindings.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(action);
        }

        public struct CompositeSyntax
        {
            readonly InputAction m_Action;

            internal CompositeSyntax(InputAction action)
            {
                m_Action = action;
            }

            public CompositeSyntax With(string name, string binding)
            {
                m_Action.m_Bindings.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            InputBinding binding = action.m_Bindings[bindingIndex];
            binding.overridePath = path;
            action.m_Bindings[bindingIndex] = binding;
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.m_Bindings.Count; i++)
            {
                action.ApplyBindingOverride(i, null);
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex)
        {
            return new RebindingOperation(action, bindingIndex);
        }

        // Once started, the next control the host actuates past half way becomes the binding's override path.
        public sealed class RebindingOperation : IDisposable
        {
            readonly InputAction m_Action;
            readonly int m_BindingIndex;
            readonly List<string> m_Excluded = new List<string>();
            string m_CancelPath;
            Action<RebindingOperation> m_OnComplete;
            Action<RebindingOperation> m_OnCancel;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                m_Action = action;
                m_BindingIndex = bindingIndex;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                m_Excluded.Add(path);
                return this;
            }

            public RebindingOperation WithCancelingThrough(string path)
            {
                m_CancelPath = path;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                // Only one rebinding can be pending at a time, since it is held in a single static
                // field; starting a second one replaces the first without notice.
                InputSystem.s_Rebinding = this;
                return this;
            }

            public void Dispose()
            {
                if (InputSystem.s_Rebinding == this)
                {
                    InputSystem.s_Rebinding = null;
                }
            }

            internal void OnChange(List<AxisControl> changed)
            {
                AxisControl control = changed
                    .Where(c => c.EvaluateMagnitude() >= 0.5f && !m_Excluded.Any(p => InputSystem.Matches(c, p)))
                    .OrderByDescending(c => c.EvaluateMagnitude())
                    .FirstOrDefault();
                if (control == null)
                {
                    return;
                }
                InputSystem.s_Rebinding = null;
                if (m_CancelPath != null && InputSystem.Matches(control, m_CancelPath))
                {
                    m_OnCancel?.Invoke(this);
                    return;
                }
                InputDevice device = control.device;
                m_Action.ApplyBindingOverride(m_BindingIndex, $"<{device.layout}>{control.path.Substring(device.path.Length)}");
                m_OnComplete?.Invoke(this);
            }
        }
    }
}
