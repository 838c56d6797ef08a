// Stand-in for the Unity Input System: PlayerInput, with the behaviour "Invoke Unity Events".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public class ActionEvent : UnityEvent<InputAction.CallbackContext>
        {
            public string actionId { get; }
            public string actionName { get; }

            public ActionEvent(InputAction action)
            {
                actionId = action.id.ToString();
                actionName = $"{action.actionMap?.name}/{action.name}";
            }
        }

        readonly List<(InputAction action, Action<InputAction.CallbackContext> handler)> m_Hooked = new List<(InputAction, Action<InputAction.CallbackContext>)>();

        public InputActionAsset actions { get; set; }
        public string defaultActionMap { get; set; }
        public ActionEvent[] actionEvents { get; set; } = Array.Empty<ActionEvent>();
        public InputActionMap currentActionMap { get; private set; }

        // Each action's started, performed and canceled go to its event; then the default map (or, without one, every map) is enabled.
        void OnEnable()
        {
            if (actions == null)
            {
                return;
            }
            foreach (ActionEvent e in actionEvents)
            {
                InputAction action = actions.actionMaps.SelectMany(m => m.actions).FirstOrDefault(a => a.id.ToString() == e.actionId);
                if (action != null)
                {
                    Action<InputAction.CallbackContext> handler = e.Invoke;
                    action.started += handler;
                    action.performed += handler;
                    action.canceled += handler;
                    m_Hooked.Add((action, handler));
                }
            }
            // Unlike Unity's PlayerInput, no control scheme is chosen and no devices are paired to
            // the player here; only the map's or the asset's actions are enabled.
            currentActionMap = actions.actionMaps.FirstOrDefault(m => m.name == defaultActionMap);
            if (currentActionMap != null)
            {
                currentActionMap.Enable();
            }
            else
            {
                actions.Enable();
            }
        }

        void OnDisable()
        {
            foreach (var (action, handler) in m_Hooked)
            {
                action.started -= handler;
                action.performed -= handler;
                action.canceled -= handler;
            }
            m_Hooked.Clear();
            if (currentActionMap != null)
            {
                currentActionMap.Disable();
            }
            else
            {
                actions?.Disable();
            }
        }
    }
}
