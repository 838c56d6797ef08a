using TMPro;
using UnityEngine;

namespace TeldaLin
{
    public class VersionText : MonoBehaviour
    {
        public TextMeshProUGUI text;

        // Start is called before the first frame update
        void Start()
        {
            if (text != null)
            {
                // Fills the label once, at Start.
                text.text = Version.VersionString();
            }
        }
    }
}
