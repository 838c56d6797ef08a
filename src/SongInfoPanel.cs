/*
 * Shows artist and title from WebRadioPlayer song changes in an animated panel and hides it after
 * showDuration seconds. Start subscribes to the singleton's OnSongChanged and OnDestroy
 * unsubscribes. The handler fills the texts, fires the "Open" trigger and records the time. Update
 * fires "Close" once that time plus showDuration has passed.
 */
using UnityEngine;
using TMPro;

namespace TeldaLin
{
    public class SongInfoPanel : MonoBehaviour
    {
        WebRadioPlayer webRadioPlayer;

        public TextMeshProUGUI textArtist;
        public TextMeshProUGUI textTitle;
        public Animator animator;

        public bool show;
        /// <summary>
        /// Seconds of real time; with the default 10, a song change at 100.0 closes on the first
        /// Update after 110.0.
        /// </summary>
        public double showDuration = 10;
        public double showStartTime;

        void Start()
        {
            webRadioPlayer = MonoBehaviourSingleton<WebRadioPlayer>.instance;
            // Subscribe to the event.
            webRadioPlayer.OnSongChanged += OnSongChange;
        }

        public void OnSongChange(System.Object sender, WebRadioPlayer.SongEventArgs currentSong)
        {
            textArtist.text = currentSong.Artist;
            textTitle.text = currentSong.Title;
            // A new song while the panel is already shown restarts the countdown from now.
            show = true;
            // Real time is unaffected by Time.timeScale, so the panel still closes while the game
            // is paused.
            showStartTime = Time.realtimeSinceStartupAsDouble;
            animator.SetTrigger("Open");
        }

        void OnDestroy()
        {
            // Unsubscribe from the event.
            webRadioPlayer.OnSongChanged -= OnSongChange;
        }

        void Update()
        {
            if (show && ((showStartTime + showDuration) < Time.realtimeSinceStartupAsDouble))
            {
                show = false;
                animator.SetTrigger("Close");
            }
        }
    }
}
