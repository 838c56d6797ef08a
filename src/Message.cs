/*
 * Shows a titled message through a singleton panel. Any caller can use the static ShowMessage with
 * no reference.
 */
using UnityEngine;
using TMPro;

namespace TeldaLin
{
    public class Message : MonoBehaviourSingleton<Message>
    {
        public PanelToggle panelToggle;
        public TextMeshProUGUI messageTitle;
        public TextMeshProUGUI messageContent;

        public static void ShowMessage(string title, string content)
        {

            // Shows the panel via PanelToggle.Show, which also fires its onShow event.
            if (Message.instance.panelToggle != null) Message.instance.panelToggle.Show();
            else Debug.Log("panelToggle null");
            // Text is set only when both fields are assigned; otherwise the panel may show without
            // new text.
            if (Message.instance.messageTitle != null && Message.instance.messageContent != null)
            {
                Message.instance.messageTitle.text = title;
                Message.instance.messageContent.text = content;
            }
        }

    }
}
