using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    /// <summary>
    /// Shows or hides only toggleIcon. This object's own active state is unchanged.
    /// </summary>
    public class IconToggle : MonoBehaviour
    {
        public GameObject toggleIcon;

        // Start is called before the first frame update
        void Start()
        {

        }

        public void Show()
        {
            toggleIcon.SetActive(true);
        }

        public void Hide()
        {
            toggleIcon.SetActive(false);
        }
    }
}
