/*
 * A selectable quad button. SetDelegate stores the quad data, writes its name into every text
 * label under the button and wires the click to report this button to the given delegate.
 * SetSelected toggles a marker.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class MainMenuQuadButton : MonoBehaviour
    {
        public delegate void OnClick(MainMenuQuadButton button);

        public string path;
        public QuadData data;
        public OnClick OnClicked;
        public Button button;
        public GameObject selectionIcon;

        private void Start()
        {
            button = GetComponent<Button>();
        }

        public void SetDelegate(OnClick del, QuadData data)
        {
            this.data = data;
            OnClicked = del;
            // Each call adds another listener, so calling SetDelegate twice makes one click fire
            // twice.
            button.onClick.AddListener(() => { OnClicked(this); });
            TextMeshProUGUI[] quadNameLabels = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (TextMeshProUGUI tmp in quadNameLabels)
            {
                tmp.text = data.name;
            }
        }

        public void SetSelected(bool selected)
        {
            selectionIcon.SetActive(selected);
        }
    }
}
