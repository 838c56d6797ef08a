/*
 * Binds one list row to a scene object: it stores the object, wires the main and remove buttons to
 * pass it to the given callbacks, and writes its name into every TextMeshPro label under the row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
  public class TrackElementButton : MonoBehaviour
  {
    public delegate void OnClick(GameObject go);

    public delegate void OnRemoveClick(GameObject go);

    public GameObject trackElement;
    public OnClick OnClicked;
    public OnRemoveClick OnRemoveClicked;
    public Button button;
    public Button removeButton;

    public void SetDelegatesAndTrackElement(OnClick del, OnRemoveClick removeDel, GameObject go)
    {
      trackElement = go;

      // With a null object the method returns before adding listeners or setting labels, leaving
      // the row inert.
      if (trackElement == null)
      {
        Debug.Log("TrackElement null");
        return;
      }

      OnClicked = del;
      // Listeners are added, not replaced, so calling this again on the same row makes each click
      // invoke the stored callback once per call.
      button.onClick.AddListener(() => { OnClicked.Invoke(trackElement); });
      OnRemoveClicked = removeDel;
      removeButton.onClick.AddListener(() => { OnRemoveClicked.Invoke(trackElement); });
      var texts = GetComponentsInChildren<TMPro.TextMeshProUGUI>();
      foreach (var text in texts)
      {
        text.text = trackElement.name;
      }
    }
  }
}
