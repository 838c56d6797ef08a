using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    /// <summary>
    /// A track element in the prefab browser: shows its name and, on click, places one in front
    /// of the editor camera, selects it and refreshes the element and gate lists.
    /// </summary>
    public class PrefabBrowserItemButton : MonoBehaviour
    {
        public GameObject asset;
        public PrefabPreview preview;
        // How far in front of the camera a new element is placed, on the ground (y = 0).
        public float placeDistance = 10.0f;

        public void Initialize()
        {
            if (preview.text != null)
            {
                preview.text.text = asset.name;
            }

            Button button = GetComponent<Button>();
            if (button == null)
            {
                button = gameObject.AddComponent<Button>();
            }
            button.onClick.AddListener(OnClick);
        }

        public void OnClick()
        {
            Transform cam = Camera.main.transform;
            Vector3 pos = cam.position + cam.forward * placeDistance;
            pos.y = 0.0f;
            if (SelectionHandle.positionSnapValue > 0)
            {
                pos = SnapUtility.Snap(pos, SelectionHandle.positionSnapValue);
            }

            GameObject instance = MonoBehaviourSingleton<EditorScene>.instance.Instantiate(asset, pos, asset.transform.rotation);
            instance.name = asset.name;

            MonoBehaviourSingleton<TrackElementList>.instance.OnTrackElementAdded(instance);
            MonoBehaviourSingleton<GateList>.instance.OnTrackElementAdded(instance);
            MonoBehaviourSingleton<Selection>.instance.SetSelection(instance);
        }
    }
}
