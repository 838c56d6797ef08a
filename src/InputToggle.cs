/*
 * Ties a CustomInputInstance's enabled flag to this component's own enable state. With OnEnabled
 * the flag follows this component, and with OnDisabled it is inverted. The change is made only in
 * OnEnable and OnDisable, and nothing happens while no instance is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class InputToggle : MonoBehaviour
    {
        enum EnableEventType {OnEnabled, OnDisabled}

        [SerializeField]
        CustomInputInstance inputInstance;

        [SerializeField]
        EnableEventType enableEvent = EnableEventType.OnEnabled;

        /// <summary>
        /// With OnEnabled the target is switched on here; with OnDisabled it is switched off, so
        /// enabling this component turns that input off.
        /// </summary>
        private void OnEnable()
        {
            if (inputInstance != null)
            {
                switch(enableEvent)
                {
                    case EnableEventType.OnEnabled:
                        inputInstance.enabled = true;
                        Debug.Log("InputToggle.OnEnable: Input enabled");
                        break;
                    case EnableEventType.OnDisabled:
                        inputInstance.enabled = false;
                        Debug.Log("InputToggle.OnEnable: Input disabled");
                        break;
                }
            }
        }

        /// <summary>
        /// Mirror of OnEnable: each case writes the opposite value, so the two callbacks always
        /// restore each other's effect.
        /// </summary>
        private void OnDisable()
        {
            if (inputInstance != null)
            {
                switch (enableEvent)
                {
                    case EnableEventType.OnEnabled:
                        inputInstance.enabled = false;
                        Debug.Log("InputToggle.OnDisable: Input disabled");
                        break;
                    case EnableEventType.OnDisabled:
                        inputInstance.enabled = true;
                        Debug.Log("InputToggle.OnDisable: Input enabled");
                        break;
                }
            }
        }
    }
}
