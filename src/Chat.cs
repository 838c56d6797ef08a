/*
 * Runs an in-game chat UI made of a button with a notification badge, a toggleable panel, a
 * scrolling text view and an input field. Incoming lines go through AddMessage, which appends them
 * to a capped string, copies that into the text view and, if the view was near the bottom, starts
 * a timer. Update polls that timer to snap the view to the bottom. A message is sent through
 * NetworkController when the input field's text ends in a newline, and the field is then cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TeldaLin
{
    public class Chat : MonoBehaviour
    {
        public GameObject chatButton;
        public ElementToggle chatButtonNotification;
        public GameObject chatPanel;
        public ScrollRect chatScrollRect;
        public TextMeshProUGUI chatText;
        public TMP_InputField chatInput;

        /// <summary>
        /// Holds the full text shown in the view; AddMessage appends to it and trims it to its last
        /// 4096 characters.
        /// </summary>
        public string chatString = "";

        /// <summary>
        /// Started by AddMessage and polled every frame in Update; each time its Update reports
        /// true, the view jumps to the newest line.
        /// </summary>
        private Timer scrollDownTimer = new Timer();


        public void Setup()
        {
            chatText.text = "";
        }

        // Update is called once per frame
        public void Update()
        {
            // A ScrollRect vertical position of 0 is the bottom of the content, where the newest
            // line is.
            if (scrollDownTimer.Update(Time.deltaTime))
                chatScrollRect.verticalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Shows both button and panel but, unlike Show, leaves the notification badge as it is.
        /// </summary>
        public void Activate()
        {
            chatButton.SetActive(true);
            chatPanel.SetActive(true);
        }

        public void Deactivate()
        {
            chatButton.SetActive(false);
            chatPanel.SetActive(false);
        }

        public void Show()
        {
            chatPanel.SetActive(true);
            chatButtonNotification.Hide();
        }

        public void Hide()
        {
            chatPanel.SetActive(false);
        }

        public void Toggle()
        {
            if (chatPanel.activeInHierarchy)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        public void AddMessage(string message)
        {
            // Set notification if chatpanel is not open
            if (!chatPanel.activeInHierarchy)
            {
                chatButtonNotification.Show();
            }

            // Get ScrollBar position
            float scrollPosition = chatScrollRect.verticalNormalizedPosition;

            // The scroll position was read before the text grows, so it reflects where the user
            // was and not where the longer content leaves the view.
            chatString += message + "\n";

            // Example: a 4100-character buffer keeps its last 4096 characters and drops the 4
            // oldest, which can cut the oldest line partway through.
            if (chatString.Length > 4096)
            {
                chatString = chatString.Substring(chatString.Length - 4096);
            }
            chatText.text = chatString;

            // Scroll down if user is near the bottom of the Scrollbar
            if (scrollPosition < 0.1f)
                scrollDownTimer.Start(0.5f, singleShot: true);
        }
        
        public void OnInputChanged(string inputMessage)
        {
            // A trailing newline marks a submit; only that last character is removed, so any
            // earlier newlines stay in the message.
            if (inputMessage.EndsWith("\n"))
            {
                string message = inputMessage.Remove(inputMessage.Length - 1);
                // A bare newline sends nothing but still clears the field.
                if (message.Length > 0)
                {
                    // Send message without \n
                    NetworkController.instance.mp.SendChat(message);
                }

                // Clear InputField
                chatInput.text = "";
            }
        }
    }
}
