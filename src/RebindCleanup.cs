/*
 * MonoBehaviour holding a list of input action references assigned in the Inspector; OnDisable
 * walks that list whenever the component is disabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace TeldaLin
{
    public class RebindCleanup : MonoBehaviour
    {
        /// <summary>
        /// Public and also marked SerializeField, so Unity serializes the list and shows it in the
        /// Inspector.
        /// </summary>
        [Tooltip("Reference to actions that should be cancelled if the rebind op is cancelled.")]
        [SerializeField]
        public System.Collections.Generic.List<InputActionReference> m_Actions;
        
        void Start()
        {
            
        }

        void Update()
        {
            
        }

        void OnDisable()
        {
            foreach(InputActionReference ia in m_Actions){
            }
        }
    }
}
