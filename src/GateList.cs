/*
 * Builds the editor's list of gate buttons and keeps the gate ids dense and unique. UpdateContents
 * destroys the old buttons and collects every TrackGate from EditorScene. Ids are made unique,
 * gaps are closed to give 0..n-1, and one GateButton is created per gate in id order. Button
 * callbacks come back here to select a gate, swap two gate ids after a drag, or remove a gate and
 * rebuild the list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TeldaLin
{
    public class GateList : MonoBehaviourSingleton<GateList>
    {
        public GameObject scrollContent;
        //SortedDictionary ensures list gets ordered by its keys in foreach loop
        SortedDictionary<int, GameObject> idToGateDict = new SortedDictionary<int, GameObject>();
        public GateButton gatePrefab;

        private void Update()
        {
        }

        //find free gate id up to 1000
        int FindNextFreeGateId()
        {
            // Returns the lowest id from 0 that is not a key; when 0..999 are all used the loop
            // ends with 1000.
            int maxId = 1000;
            int newId;
            for (newId = 0; newId < maxId; newId++)
            {
                if (!idToGateDict.ContainsKey(newId)) break;
            }
            return newId;
        }

        //find gate id gaps in editorscene and adjust ids of gates accordingly downwards
        void FixGateIdGaps()
        {
            int lastId = -1;
            int offset = 0;

            // Keys are copied to an array first because the loop removes and adds dictionary
            // entries, which would break enumeration of the live key collection.
            int[] gateIDOrder = new int[idToGateDict.Keys.Count];
            idToGateDict.Keys.CopyTo(gateIDOrder, 0);
            foreach (int i in gateIDOrder)
            {
                // Offset counts the ids missing so far. Example: keys 0, 3, 4 become 0, 1, 2,
                // since 3 and 4 each drop by the 2 skipped ids.
                int gap = i - lastId;
                if (gap > 1)                    //gap!
                {
                    offset += gap - 1;
                }
                var go = idToGateDict[i];
                var trackGate = go.GetComponent<TrackGate>();
                trackGate.data.gateId = i - offset;
                idToGateDict.Remove(i);
                // The new id is never above the old one and lies just past the last renumbered id,
                // so it cannot collide with an existing key.
                idToGateDict.Add(trackGate.data.gateId, go);
                lastId = i;
            }
        }

        //iterate over gates in editorscene and assign an unique id to them which is used to sort the list 
        void CollectGates()
        {
            idToGateDict.Clear();
            var elementsInEditor = EditorScene.instance.children;
            if (elementsInEditor != null)
            {
                for (int i = 0; i < elementsInEditor.Count; i++)
                {
                    var tg = elementsInEditor[i].GetComponent<TrackGate>();
                    if (tg != null)
                    {
                        // A duplicate id is replaced by the lowest free id. Example: gates with
                        // ids 0, 0, 1 end up as 0, 1, 2.
                        if (idToGateDict.ContainsKey(tg.data.gateId))
                        {
                            tg.data.gateId = FindNextFreeGateId();
                            idToGateDict.Add(tg.data.gateId, elementsInEditor[i]);
                        }
                        else
                        {
                            idToGateDict.Add(tg.data.gateId, elementsInEditor[i]);
                        }
                    }
                }
            }
            FixGateIdGaps();
        }


        public void UpdateContents()
        {
            ClearScrollRect();
            // The content object stays inactive while the old children are removed and the new
            // buttons are created, and is reactivated when all are in place.
            scrollContent.SetActive(false);
            CollectGates();

            // SortedDictionary enumerates in ascending key order, so buttons are created in id
            // order.
            foreach (int i in idToGateDict.Keys)
            {
                var go = idToGateDict[i];
                var g = go.GetComponent<TrackGate>();
                if (g != null)
                {
                    GateButton b = Instantiate(gatePrefab, scrollContent.transform);
                    b.SetDelegatesAndGate(OnGateSelected, OnDrag, OnGateRemoved, idToGateDict[i]);
                    b.transform.SetParent(scrollContent.transform);
                    b.gameObject.transform.localScale = new Vector3(1, 1, 1);
                }
            }
            scrollContent.SetActive(true);
        }

        public void OnShown()
        {
            UpdateContents();
        }

        public void OnHidden()
        {
        }

        public void OnGateSelected(GameObject element)
        {
            Debug.Log("OnGateSelected " + element.name);
            Selection.instance.SetSelection(element);
        }

        public void OnDrag(GameObject element, int oldIndex, int newIndex)
        {
            Debug.Log("OnDrag " + element.name + " old index: " + oldIndex + " new index: " + newIndex);

            // The two indices are used directly as gate ids, and the two gates swap ids; nothing
            // changes unless both ids are present.
            if (idToGateDict.ContainsKey(oldIndex) && idToGateDict.ContainsKey(newIndex))
            {
                GameObject gOld = idToGateDict[oldIndex];
                GameObject gNew = idToGateDict[newIndex];
                idToGateDict.Remove(oldIndex);
                idToGateDict.Remove(newIndex);
                TrackGate gsOld = gOld.GetComponent<TrackGate>();
                TrackGate gsNew = gNew.GetComponent<TrackGate>();
                gsOld.data.gateId = newIndex;
                gsNew.data.gateId = oldIndex;
                idToGateDict.Add(newIndex, gOld);
                idToGateDict.Add(oldIndex, gNew);
            }
            else
            {
                Debug.Log("OnDrag does not contain one of the ids!");
            }
        }

        public void OnGateMoveUp(GameObject element)
        {
        }

        public void OnGateMoveDown(GameObject element)
        {
        }

        public void OnGateRemoved(GameObject element)
        {
            Debug.Log("OnGateRemoved " + element.name);
            Selection.instance.ClearSelection();
            EditorScene.instance.RemoveInstance(element);
            // Rebuilding recollects the gates, which closes the gap left by the removed id.
            UpdateContents();
        }

        public void OnTrackElementAdded(GameObject go)
        {
            UpdateContents();
        }

        public void OnSceneChanged()
        {
        }

        public void OnSelectionChanged()
        {

        }

        void ClearScrollRect()
        {
            // Every child of the content object is destroyed, not only GateButtons.
            foreach (Transform child in scrollContent.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

    }
}
