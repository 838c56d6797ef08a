/*
 * Shows one TrackElementButton row for each object in EditorScene.instance.children and rebuilds
 * the whole list on show, on add and after a removal. Selecting a row hands its object to
 * Selection; removing clears the selection, asks EditorScene to remove the instance and rebuilds
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
  public class TrackElementList : MonoBehaviourSingleton<TrackElementList>
  {
    public GameObject scrollContent;
    public TrackElementButton elementPrefab;

    // Update is called once per frame
    void Update()
    {
    }

    public void UpdateContents()
    {
      // Old rows are destroyed before new ones are made so each object appears only once after a
      // rebuild.
      ClearScrollRect();
      scrollContent.SetActive(false);
      List<GameObject> elements = EditorScene.instance.children;
      // A null children list leaves the content empty but still reactivated below.
      if (elements != null)
      {
        for (int i = 0; i < elements.Count; i++)
        {
          var track = Instantiate(elementPrefab, scrollContent.transform);
          track.SetDelegatesAndTrackElement(OnTrackElementSelected, OnTrackElementRemoved, elements[i]);
          // The row is already a child from Instantiate; its local scale is then forced to 1 so
          // the parent's scale does not change its size.
          track.transform.SetParent(scrollContent.transform);
          track.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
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

    public void OnTrackElementSelected(GameObject element)
    {
      Debug.Log("OnTrackElementSelected " + element.name);
      Selection.instance.SetSelection(element);
    }

    public void OnTrackElementRemoved(GameObject element)
    {
      Debug.Log("OnTrackElementRemoved " + element.name);
      // The selection is cleared before the object is removed, and the list is rebuilt afterwards
      // so the removed row disappears.
      Selection.instance.ClearSelection();
      EditorScene.instance.RemoveInstance(element);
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

    private void ClearScrollRect()
    {
      foreach (Transform child in scrollContent.transform)
      {
        // Destroy takes effect at the end of the frame, so the old rows are still children while
        // the new ones are being added.
        Destroy(child.gameObject);
      }
    }
  }
}
