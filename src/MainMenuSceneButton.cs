/*
 * Holds one scene's index and name, plus the list row that shows it. SetDelegate stores the data,
 * labels every child text with the name and wires a click to pass this row to the delegate.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class SceneData
    {
        /// <summary>
        /// -1 and an empty name mark data the scene list has not filled in yet.
        /// </summary>
        public int id = -1;
        public string name = "";
    }

    public class MainMenuSceneButton : MonoBehaviour
    {
        public delegate void OnClick(MainMenuSceneButton button);
        public string path;
        public SceneData data;
        public OnClick OnClicked;
        public Button button;
        public GameObject selectionIcon;

        // Start is called before the first frame update
        void Start()
        {
            button = GetComponent<Button>();
        }

        public void SetDelegate(OnClick del, SceneData data)
        {
            this.data = data;
            OnClicked = del;
            button.onClick.AddListener(() => OnClicked(this));

            var texts = GetComponentsInChildren<TextMeshProUGUI>();
            foreach (var text in texts)
            {
                text.text = data.name;
            }
        }

        public void SetSelected(bool selected)
        {
            selectionIcon.SetActive(selected);
        }
    }
}
