using System.Linq;
using UnityEngine;

namespace TeldaLin
{
    /// <summary>
    /// Marks a selected object: while present, its renderer also draws the editor's highlight
    /// material; removing the component takes that material off again.
    /// </summary>
    public class SelectionHighlight : MonoBehaviour
    {
        Renderer highlighted;
        Material highlightMaterial;

        void OnEnable()
        {
            Renderer r = GetComponent<Renderer>();
            EditorLogic editor = EditorLogic.nullableInstance;
            if (r == null || editor == null || editor.HighlightMaterial == null)
                return;

            // Selection may add two of these to one object; the material is added once.
            highlightMaterial = editor.HighlightMaterial;
            if (r.sharedMaterials.Contains(highlightMaterial))
                return;

            r.sharedMaterials = r.sharedMaterials.Append(highlightMaterial).ToArray();
            highlighted = r;
        }

        void OnDisable()
        {
            if (highlighted != null)
            {
                highlighted.sharedMaterials = highlighted.sharedMaterials.Where(m => m != highlightMaterial).ToArray();
                highlighted = null;
            }
        }
    }
}
