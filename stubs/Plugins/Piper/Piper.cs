// Replacement for the Abuksigun.Piper plug-in: speech made by Debian's espeak-ng command, filled into an AudioClip.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Abuksigun.Piper
{
    public class Piper
    {
        // The espeak-ng-data folder; when it is missing, espeak-ng's own data is used.
        private string espeakDataPath;

        // Loading is done when the call returns (the task is complete), so the caller's await goes on at once.
        public static Task<Piper> LoadPiper(string espeakPath)
        {
            Piper piper = new Piper();
            piper.espeakDataPath = Directory.Exists(espeakPath) ? espeakPath : null;
            piper.Run("", "--version");
            return Task.FromResult(piper);
        }

        internal byte[] Run(string input, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("espeak-ng")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            if (espeakDataPath != null)
            {
                info.ArgumentList.Add("--path=" + Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(espeakDataPath))));
            }
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(info);
            MemoryStream output = new MemoryStream();
            Task copy = process.StandardOutput.BaseStream.CopyToAsync(output);
            Task<string> error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            copy.Wait();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException("espeak-ng failed: " + error.Result);
            }
            return output.ToArray();
        }
    }

    public class PiperVoice
    {
        private Piper piper;
        // espeak-ng's voice, named by the model's config (model path + ".json") as Piper voices do.
        private string espeakVoice;
        internal int sampleRate;

        public static Task<PiperVoice> LoadPiperVoice(Piper piper, string modelPath)
        {
            PiperVoice voice = new PiperVoice();
            voice.piper = piper;
            string configPath = modelPath + ".json";
            if (File.Exists(configPath))
            {
                voice.espeakVoice = (string)JObject.Parse(File.ReadAllText(configPath)).SelectToken("espeak.voice");
            }
            // An empty text gives the header alone, and with it the voice's sample rate.
            voice.sampleRate = voice.Synthesize(" ").sampleRate;
            return Task.FromResult(voice);
        }

        internal (float[] samples, int sampleRate) Synthesize(string text)
        {
            byte[] wav = espeakVoice == null
                ? piper.Run(text, "--stdout", "--stdin")
                : piper.Run(text, "--stdout", "--stdin", "-v", espeakVoice);
            return ReadWav(wav);
        }

        // 16-bit PCM WAV; the data chunk runs to the end (espeak-ng writing to a pipe cannot fill in its size).
        private static (float[] samples, int sampleRate) ReadWav(byte[] wav)
        {
            int sampleRate = 0;
            int channels = 1;
            int position = 12;
            while (position + 8 <= wav.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, position, 4);
                int size = BitConverter.ToInt32(wav, position + 4);
                position += 8;
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, position + 2);
                    sampleRate = BitConverter.ToInt32(wav, position + 4);
                }
                else if (id == "data")
                {
                    int count = (wav.Length - position) / 2 / channels;
                    float[] samples = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        samples[i] = BitConverter.ToInt16(wav, position + i * 2 * channels) / 32768f;
                    }
                    return (samples, sampleRate);
                }
                position += size;
            }
            throw new InvalidDataException("espeak-ng gave no WAV data");
        }
    }

    public class PiperSpeaker
    {
        // Room for this many seconds of speech; longer speech wraps round to the start.
        const int clipSeconds = 30;

        private readonly PiperVoice voice;
        private readonly int length;
        private int writePosition = 0;
        private Task speech = Task.CompletedTask;

        public AudioClip AudioClip { get; private set; }

        public PiperSpeaker(PiperVoice voice)
        {
            this.voice = voice;
            length = voice.sampleRate * clipSeconds;
            AudioClip = AudioClip.Create("PiperSpeech", length, 1, voice.sampleRate, false);
        }

        // Replaces what the clip holds with the new speech.
        public Task Speak(string text) => Queue(() =>
        {
            float[] samples = voice.Synthesize(text).samples;
            AudioClip.SetData(new float[length], 0);
            writePosition = 0;
            Write(samples);
        });

        // Adds the speech after what the clip already holds.
        public Task ContinueSpeach(string text) => Queue(() => Write(voice.Synthesize(text).samples));

        // Speech is made in the background, one text after the other in the order asked.
        private Task Queue(Action make)
        {
            lock (this)
            {
                return speech = speech.ContinueWith(_ => make(), TaskScheduler.Default);
            }
        }

        // SetData wraps round past the clip's end, as Unity's does.
        private void Write(float[] samples)
        {
            AudioClip.SetData(samples, writePosition);
            writePosition = (writePosition + samples.Length) % length;
        }
    }
}
