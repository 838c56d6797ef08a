/*
 * Shows, hides or toggles a panel object and raises a matching UnityEvent after each change, so
 * listeners can be wired in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;

namespace TeldaLin
{
    public class PanelToggle : MonoBehaviour
    {
        public GameObject togglePanel;

        /// <summary>
        /// FormerlySerializedAs loads data saved under the names "onClick" and "onHide" into these
        /// fields.
        /// </summary>
        [FormerlySerializedAs("onClick")]
        [SerializeField]
        private OnShowEvent m_OnShow = new OnShowEvent();

        [FormerlySerializedAs("onHide")]
        [SerializeField]
        private OnHideEvent m_OnHide = new OnHideEvent();

        public OnShowEvent onShow
        {
            get { return m_OnShow; }
            set { m_OnShow = value; }
        }
        public OnHideEvent onHide
        {
            get { return m_OnHide; }
            set { m_OnHide = value; }
        }

        /// <summary>
        /// These subclasses are Serializable, which lets Unity show and save the events in the
        /// Inspector.
        /// </summary>
        [System.Serializable]
        public class OnShowEvent : UnityEvent { }
        [System.Serializable]
        public class OnHideEvent : UnityEvent { }

        // Start is called before the first frame update
        void Start()
        {

        }

        /// <summary>
        /// The event is raised after the panel is activated, so listeners see it active.
        /// </summary>
        public void Show()
        {
            togglePanel.SetActive(true);
            m_OnShow.Invoke();
        }

        public void Hide()
        {
            togglePanel.SetActive(false);
            m_OnHide.Invoke();
        }

        public void Toggle()
        {
            // The panel's own state is read, so a panel under an inactive parent toggles too.
            togglePanel.SetActive(!togglePanel.activeSelf);

            // activeSelf is read after the change, so the event raised matches the new state.
            if (togglePanel.activeSelf)
            {
                m_OnShow.Invoke();
            }
            else
            {
                m_OnHide.Invoke();
            }
        }
    }
}
