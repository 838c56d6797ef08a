/*
 * Forwards the dialog's exit action to EditorLogic.OnExit; its show and hide hooks do nothing.
 */
using UnityEngine;

namespace TeldaLin
{
  public class TrackExitDialog : MonoBehaviour
  {
    public PanelToggle panel;
    public EditorLogic editorLogic;

    public void OnExit()
    {
      editorLogic.OnExit();
    }

    public void OnShown()
    {
    }

    public void OnHidden()
    {
    }
  }
}
