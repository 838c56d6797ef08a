using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    public class GateButton : MonoBehaviour
    {
        public GameObject gate;
        public delegate void OnClick(GameObject go);
        public OnClick OnClicked;
        public delegate void OnDrag(GameObject go, int oldIndex, int newIndex);
        public OnDrag OnDragged;
        public delegate void OnRemoveClick(GameObject go);
        public OnRemoveClick OnRemoveClicked;

        public Button button;
        public DragHandle dragHandle;
        public Button removeButton;

        public DragOrderObject dragObject;

        private void Update()
        {
            //set DragOrderObject.allowDrag to true and handle dragging if the mouse is above the triple line icon
            dragObject.allowDrag = dragHandle.isPointerOver;
        }

        /// <summary>
        /// Call this once per button. Click listeners are added, not replaced, so a second call
        /// makes each click fire twice.
        /// </summary>
        public void SetDelegatesAndGate(OnClick del, OnDrag onDrag, OnRemoveClick removeDel, GameObject go)
        {
            gate = go;
            // With a null gate the button gets no listeners and no text.
            if (gate == null)
            {
                Debug.Log("gate null");
                return;
            }
            OnClicked = del;
            //select gate of this button in editor
            button.onClick.AddListener(() => { OnClicked(gate); });

            OnDragged = onDrag;
            //forward drag message to GateList for gate id change
            dragObject.OnIndexChanged = (oldIndex, newIndex) => { OnDragged(gate, oldIndex, newIndex); };

            OnRemoveClicked = removeDel;
            //remove gate of this button from editor
            removeButton.onClick.AddListener(() => { OnRemoveClicked(gate); });

            //set gate name in button text
            string tmpTxt = gate.name;
            var tg = gate.GetComponent<TrackGate>();
            // Gates without a TrackGate show only the object name. Otherwise the label is the name
            // followed by the gateId.
            if (tg != null)
            {
                tmpTxt += " " + tg.data.gateId;
            }
            var textElements = this.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
            // Every TextMeshPro label under the button gets the same text.
            foreach (TMPro.TextMeshProUGUI t in textElements)
            {
                t.text = tmpTxt;
            }
        }
    }
}
