/*
 * A singleton that plays an internet radio stream through a Radio object, persists across scene
 * loads and fades the volume in after the stream starts. Radio callbacks only set fields. Update
 * reads those flags each frame, raises OnSongChanged and runs the ramp, so subscribers are called
 * from Update. The ramp raises radio.Volume by 0.5 per second toward the target once
 * volumeRampDelay seconds have passed. Setting Url stops the old Radio, zeroes both volumes and
 * starts a new muted Radio with its handlers registered.
 */
using System;
using OnlineRadio.Core;
using UnityEngine;

namespace TeldaLin
{
    [DisallowMultipleComponent]
    public class WebRadioPlayer : MonoBehaviourSingleton<WebRadioPlayer>
    {
        /// <summary>
        /// Initial Radio with an empty URL and no handlers; it is not started here, and the Url
        /// setter stops and replaces it.
        /// </summary>
        private Radio radio = new Radio("", true);
        /// <summary>
        /// Target level in 0..1, while currentVolume is the level the ramp has reached so far.
        /// </summary>
        public float volume = 0f;
        public float currentVolume = 0f;
        /// <summary>
        /// Seconds between stream start and the beginning of the fade-in.
        /// </summary>
        public double volumeRampDelay = 1f;
        public double volumeRampStartTime = 0f;
        public bool startVolumeRamp = false;
        public bool volumeRamp = false;
        public bool connected = false;
        public bool songChanged = false;
        public string Artist = "";
        public string Title = "";

        public event EventHandler<SongEventArgs> OnSongChanged;
        public class SongEventArgs : EventArgs
        {
            public string Artist = "";
            public string Title = "";
            public SongEventArgs(string Artist, string Title)
            {
                this.Artist = Artist;
                this.Title = Title;
            }
        }

        public override bool dontDestroyOnLoad
        {
            get { return true; }
        }

        public float Volume
        {
            get
            {
                return volume;
            }

            set
            {
                // While connected, a new target re-enables the ramp at once without a new delay; a
                // target below the current level snaps down on the next frame.
                if (connected)
                {
                    volumeRamp = true;
                }
                volume = Mathf.Clamp(value, 0f, 1f);
            }
        }

        public string Url
        {
            get
            {
                return radio.Url;
            }

            set
            {
                // Cleared before replacing the Radio so the Volume setter does not ramp until the
                // new stream reports its start.
                connected = false;
                volume = 0f;
                currentVolume = 0f;
                radio.Stop();
                radio = new Radio(value, true);
                radio.Volume = 0f;
                // Handlers attach before Start so events raised once the stream runs reach them.
                RegisterEvents();
                radio.Start();
            }
        }

        void Update()
        {
            //Update song
            if (songChanged)
            {
                // Several song changes within one frame produce a single event carrying the latest
                // Artist and Title.
                songChanged = false;
                OnSongChanged?.Invoke(this, new SongEventArgs(Artist, Title));
            }

            // start ramp
            if (startVolumeRamp)
            {
                volumeRamp = true;
                volumeRampStartTime = Time.realtimeSinceStartupAsDouble;
                startVolumeRamp = false;
            }

            // handle ramp
            if (volumeRamp && (volumeRampStartTime + volumeRampDelay <= Time.realtimeSinceStartupAsDouble))
            {
                // At 0.5 per second, a target of 0.8 is reached 1.6 seconds after the delay ends.
                currentVolume += 0.5f * Time.deltaTime;
                // Overshoot is clamped to the target and the ramp ends.
                if (currentVolume > volume)
                {
                    currentVolume = volume;
                    volumeRamp = false;
                }
                radio.Volume = Mathf.Clamp(currentVolume, 0f, 1f);
            }
        }

        void OnDestroy()
        {
            radio.Stop();
        }
        
        // Register events
        void RegisterEvents()
        {
            // These handlers only set fields; Update turns them into the event and the volume
            // ramp.
            radio.OnCurrentSongChanged += (object sender, CurrentSongEventArgs currentSong) =>
            {
                Artist = currentSong.NewSong.Artist;
                Title = currentSong.NewSong.Title;
                songChanged = true;
            };
            radio.OnStreamStart += (object sender, StreamStartEventArgs streamStart) =>
            {
                connected = true;
                startVolumeRamp = true;
            };
        }
    }
}
