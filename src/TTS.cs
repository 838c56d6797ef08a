/*
 * A text-to-speech singleton that persists across scene loads and uses Piper to synthesize speech
 * into an AudioClip that an AudioSource plays. Start resolves the model and espeak data paths
 * under StreamingAssets and asynchronously loads the Piper engine, then a voice, then a speaker,
 * skipping any already created. Play and PlayImmediately both need that speaker and only log and
 * return until the loading has finished. The non-immediate path calls ContinueSpeach and the
 * immediate path calls Speak. Both start generation without awaiting it and set the speaker's clip
 * on the looping source right away.
 */
using System.IO;
using Abuksigun.Piper;
using UnityEngine;

namespace TeldaLin
{
    [DisallowMultipleComponent]
    public class TTS : MonoBehaviourSingleton<TTS>
    {
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private string modelPath;
        [SerializeField] private string espeakDataPath;
        [SerializeField] public string text = "One more lib and we are done";

        /// <summary>
        /// Created in order in Start, each built from the previous one.
        /// </summary>
        private Piper piper;
        private PiperVoice voice;
        private PiperSpeaker piperSpeaker;

        public override bool dontDestroyOnLoad
        {
            get { return true; }
        }

        // expects this script to be attached to a game object in a scene
        // object will be instantiated in models scene and have application life span
        public async void Start()
        {
            // fails early when there is no game object with an audio source
            if (gameObject.scene.name == null)
            {
                // A game object outside any scene, such as a prefab asset, has an invalid scene
                // whose name is null.
                throw new System.InvalidOperationException("This script must be attached to a game object in a scene, otherwise AudioSource can't play :(");
            }

            // modelPath and espeakDataPath are both relative to the StreamingAssets folder.
            var fullModelPath = Path.Join(Application.streamingAssetsPath, modelPath);
            var espeakPath = Path.Join(Application.streamingAssetsPath, espeakDataPath);

            if (piper == null)
            {
                // The order is required: the voice is loaded from this piper, and the speaker is
                // built from the voice.
                piper = await Piper.LoadPiper(espeakPath);
            }
            if (voice == null)
            {
                voice = await PiperVoice.LoadPiperVoice(piper, fullModelPath);
            }
            if (piperSpeaker == null)
            {
                piperSpeaker = new PiperSpeaker(voice);
            }
        }

        public void Play(string textString, bool immediately = false)
        {
            // The text field is overwritten, so a later parameterless Play speaks this text again.
            text = textString;
            if (immediately)
            {
                PlayImmediately();
            }
            else
            {
                Play();
            }
        }

        [ContextMenu("Play stream")]
        public void Play()
        {
            if (piperSpeaker == null)
            {
                Debug.Log("PiperSpeaker creation failed! can't generate sound. Check scene creation.");
                return;
            }
            // The task is discarded; its continuation only logs the final status, such as
            // RanToCompletion or Faulted.
            _ = piperSpeaker.ContinueSpeach(text).ContinueWith(x =>
            {
                Debug.Log(string.Format("Generation finished with status: {0}", x.Status));
            });
            // The clip is taken as soon as generation starts, not when it ends, and the source
            // plays it looping.
            audioSource.clip = piperSpeaker.AudioClip;
            audioSource.loop = true;
            audioSource.Play();
        }

        public void PlayImmediately()
        {
            if (piperSpeaker == null)
            {
                Debug.Log("PiperSpeaker creation failed! can't generate sound. Check scene creation.");
                return;
            }
            _ = piperSpeaker.Speak(text).ContinueWith(x =>
            {
                Debug.Log(string.Format("Generation finished with status: {0}", x.Status));
            });
            audioSource.clip = piperSpeaker.AudioClip;
            audioSource.loop = true;
            audioSource.Play();
        }
    }
}
