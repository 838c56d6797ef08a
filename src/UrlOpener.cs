/*
 * Handles clicks on a TextMeshPro text by testing the pointer position against the text's link
 * regions. A link whose ID contains "http" is opened as a URL, and any other link's visible text
 * is broadcast through a static event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace TeldaLin
{
    [RequireComponent(typeof(TMPro.TMP_Text))]
    public class UrlOpener : MonoBehaviour , IPointerClickHandler
    {
        /// <summary>
        /// Cached in Awake; RequireComponent ensures the text component is present.
        /// </summary>
        private TMP_Text textBox;
        public Camera cameraToUse;

        public delegate void OnLinkClickEvent(string keyword);

        /// <summary>
        /// This event is static, so subscribers hear clicks from every UrlOpener instance.
        /// </summary>
        public static event OnLinkClickEvent OnLinkClickedEvent;

        private void Awake()
        {
            textBox = GetComponent<TMP_Text>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Vector3 position = new Vector3(eventData.position.x,eventData.position.y,0);
            // Returns -1 when the click hits no link, and cameraToUse is passed straight to this
            // hit test.
            int index = TMP_TextUtilities.FindIntersectingLink(textBox, position, cameraToUse);
            if (index == -1)
            {
                return;
            }
            TMP_LinkInfo linkInfo = textBox.textInfo.linkInfo[index];
            string linkID = linkInfo.GetLinkID();
            // An ID containing "http" anywhere counts as a URL; other links pass their displayed
            // text, not their ID, to subscribers.
            if (linkID.Contains("http"))
            {
                Debug.Log("opening url: " + linkID);
                Application.OpenURL(linkID);
            }
            else
            {
                OnLinkClickedEvent?.Invoke(linkInfo.GetLinkText());
            }
        }
    }
}
