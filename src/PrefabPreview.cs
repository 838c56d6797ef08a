/*
 * Pairs a raw image with a text label for a preview entry and has no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeldaLin
{
  public class PrefabPreview : MonoBehaviour
  {
    public RawImage image;
    public TextMeshProUGUI text;
  }
}
