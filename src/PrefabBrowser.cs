/*
 * On Start, gets every GameObject from ResourceManager.LoadAll and adds one preview under this
 * object for each. Each preview gets a PrefabBrowserItemButton holding its asset and preview.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TeldaLin
{
    public class PrefabBrowser : MonoBehaviour
    {
        public List<GameObject> prefabs = null;
        public PrefabPreview prefabPreview;

        // Start is called before the first frame update
        void Start()
        {
            prefabs = new List<GameObject>(ResourceManager.LoadAll<GameObject>());
            foreach (var p in prefabs)
            {
                PrefabPreview pp = Instantiate(prefabPreview, transform);
                PrefabBrowserItemButton b = pp.gameObject.AddComponent<PrefabBrowserItemButton>();
                // asset and preview are set before Initialize is called on the button.
                b.asset = p;
                b.preview = pp;
                b.Initialize();
                // Scale is reset to 1 on each new preview.
                b.transform.localScale = new Vector3(1, 1, 1);
            }
        }
    }
}
