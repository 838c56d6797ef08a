/*
 * Keeps the scene-wide list of selected GameObjects as a MonoBehaviourSingleton and marks each
 * selected object by attaching SelectionHighlight components. Selecting adds a highlight to the
 * object and to every child with an enabled renderer. Deselecting destroys those components again.
 * SetSelection replaces the whole selection by calling ClearSelection and then AddSelection for
 * each new object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeldaLin
{
    public class Selection : MonoBehaviourSingleton<Selection>
    {
        public List<GameObject> selectionList = new List<GameObject>();

        public delegate void SelectionChangedDelegate();

        /// <summary>
        /// Called with no arguments, so listeners read selectionList themselves; it may be null
        /// when nobody has subscribed.
        /// </summary>
        public SelectionChangedDelegate OnSelectionChanged;
        public void Update()
        {
        }
        public void AddSelection(GameObject go)
        {
            Debug.Log("Selection.AddSelection: " + go.name);
            // Adding an object that is already selected changes nothing: it gets no second
            // highlight and no event is raised.
            if (!selectionList.Contains(go))
            {
                AddSelectionHighlight(go);
                selectionList.Add(go);
                if (OnSelectionChanged != null)
                {
                    OnSelectionChanged();
                }
            }
        }

        public void SetSelection(GameObject go)
        {
            ClearSelection();
            AddSelection(go);
        }

        public void SetSelection(List<GameObject> list)
        {
            // ClearSelection raises its own event when something was selected, so replacing 2
            // selected objects with 3 new ones raises OnSelectionChanged 1 + 3 = 4 times.
            ClearSelection();
            foreach (GameObject go in list)
            {
                AddSelection(go);
            }
        }

        public void RemoveSelection(GameObject go)
        {
            if (selectionList.Contains(go))
            {
                RemoveSelectionHighlight(go);
                selectionList.Remove(go);
            }
        }

        public void ClearSelection()
        {
            // The count only tells whether the list was non-empty, so clearing an empty selection
            // raises no event.
            var count = 0;
            foreach (GameObject go in selectionList)
            {
                count++;
                RemoveSelectionHighlight(go);
            }
            selectionList.Clear();
            if (count > 0)
            {
                if (OnSelectionChanged != null)
                {
                    OnSelectionChanged();
                }
            }
        }
        void RemoveSelectionHighlight(GameObject go)
        {
            // Passing true includes inactive children, and the result also contains components on
            // go itself.
            SelectionHighlight[] shs = go.GetComponentsInChildren<SelectionHighlight>(true);
            foreach (SelectionHighlight sh in shs)
            {
                // Unity destroys components at the end of the frame, not immediately.
                Destroy(sh);
            }
            var highlight = go.GetComponent<SelectionHighlight>();
            if(highlight!=null)
                Destroy(highlight);
        }
        void AddSelectionHighlight(GameObject go)
        {
            go.AddComponent<SelectionHighlight>();
            // Includes inactive children and go itself, but only renderers that are enabled
            // receive a highlight.
            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                if (renderer.enabled) // only add for visible renderers
                {
                    Debug.Log("Selection.AddSelection: " + renderer.gameObject.name);
                    renderer.gameObject.AddComponent<SelectionHighlight>();
                }
            }
        }
    }
}
