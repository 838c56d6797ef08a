using UnityEngine;
using UnityEngine.UI;

namespace TeldaLin
{
    /// <summary>
    /// Makes the scroll content at least as tall as the viewport so short lists still fill the
    /// visible area.
    /// </summary>
    public class VerticalScrollContentFitter : MonoBehaviour
    {
        public GameObject scrollContent;
        public GameObject viewPort;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // I dont know why resize using the fitter component does not work
            // so i programmed it manually
            // but its not really pretty
            float viewPortHeight = viewPort.GetComponent<RectTransform>().rect.height;
            float dynamicContentHeight = scrollContent.GetComponent<RectTransform>().rect.height;
            // Only grows the content to the viewport height; content that is already taller keeps
            // its own height.
            scrollContent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(viewPortHeight, dynamicContentHeight));
        }
    }
}
