// Stand-in for the Unity engine's audio: sources and clips keep their settings and samples; nothing is heard.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            if (data.Length == 0) return false;
            for (int i = 0; i < values.Length; i++) data[(offsetSamples * channels + i) % data.Length] = values[i];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        double startedAt;
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        // A clip plays for its length (scaled by pitch) unless it loops.
        public bool isPlaying => playing && clip != null && (loop || Time.timeAsDouble < startedAt + clip.length / Math.Max(Math.Abs(pitch), 1e-6f));
        public void Play()
        {
            playing = clip != null;
            startedAt = Time.timeAsDouble;
        }
        public void Stop() => playing = false;
        /// <summary>
        /// This does nothing in this stub, unlike Unity, which plays the clip once, scaled by
        /// volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1) { }
    }
}
