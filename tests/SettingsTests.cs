/*
 * Checks that audio and graphics settings reach the audio mixer, screen, render pipeline and
 * volume profile, and that they survive a restart that boots the program again from the same data
 * folder. config.json is read back to confirm what was stored. The web radio and espeak-ng speech
 * run in real time, so those tests poll with Until instead of fixed waits. Two theories then test
 * rules on their own: the level-to-decibel mapping, and how the radio parses ICY metadata from a
 * stream served by a throwaway TcpListener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Example;
using OnlineRadio.Core;
using TeldaLin;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The settings, the web radio and speech in the main menu as the host builds it; then the rules they rest on:
    // the level-to-decibel curve and the radio's reading of the stream's metadata.
    public class SettingsTests : GameTest
    {

        /// <summary>
        /// The only difference from the default test setup is server: true passed to GameTest.
        /// </summary>
        public SettingsTests() : base(server: true)
        {
        }

        /// <summary>
        /// Runs the actions through the host, then returns the screen's "path: text" lines; with no
        /// actions it only reads the screen.
        /// </summary>
        static List<string> Screen(params string[] actions)
        {
            foreach (string action in actions)
                Host.Do(action);
            return Host.Screen().Split('\n').ToList();
        }

        // The radio and espeak-ng work in real time: frames run until done (at most 20 s).
        static void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // The check fails the test after 20 s of wall-clock time, not game time.
                Assert.True(watch.Elapsed.TotalSeconds < 20, "timed out");
                Host.Do("wait 0.05");
                // Each round advances the game 0.05 s and also sleeps 10 ms, so work on other
                // threads gets real time to progress.
                Thread.Sleep(10);
            }
        }

        // Leaves the game (it stores its settings), undoes what it set on the screen and quality settings, starts again.
        void Restart()
        {
            // Resolution, vSync, pipeline and frame rate are reset to fixed values before booting.
            // Any value seen afterwards must therefore come from the stored settings, not from the
            // previous run.
            Player.Reset();
            UnityEngine.Screen.SetResolution(640, 480, false);
            QualitySettings.vSyncCount = 0;
            QualitySettings.renderPipeline = null;
            Application.targetFrameRate = -1;
            Program.Boot(data);
        }

        /// <summary>
        /// Reads the stored settings from config.json in the data folder with Unity's JsonUtility.
        /// </summary>
        Configuration.Config Stored() => JsonUtility.FromJson<Configuration.Config>(File.ReadAllText(Path.Combine(data, "config.json")));

        static float Mixer(string parameter)
        {
            // GetFloat returns false for a parameter the mixer does not expose. The assertion
            // turns that into a failure instead of a silent 0.
            Assert.True(Configuration.instance.masterMixer.GetFloat(parameter, out float db));
            return db;
        }

        [Fact]
        public void VolumesGoToTheMixerAndTheRadioAndAreKept()
        {
            // The four sliders are set to 0.5, 0.25, 0 and 1.
            Screen("click MainMenu/Settings", "slide Settings/Audio/Master 0.5", "slide Settings/Audio/Quad 0.25",
                "slide Settings/Audio/Ambient 0", "slide Settings/Audio/Music 1");
            Applied();
            Restart();
            // The same checks after the restart show that the stored levels are applied again on
            // boot.
            Applied();
            var audio = Stored().audio;
            Assert.Equal((0.5f, 0.25f, 0f, 1f), (audio.MasterVolume, audio.QuadVolume, audio.AmbientVolume, audio.MusicVolume));
            // The reopened settings show the stored quad level.
            Assert.Contains("Settings/Audio/Quad/Value: 0.25", Screen("click MainMenu/Settings"));
            Assert.Empty(errors);

            static void Applied()
            {
                // Levels map to -80 × 10^(-2 × level) dB: 0.5 gives -8, and 0.25 gives -80 ×
                // 10^-0.5 = -25.298.
                Assert.Equal(-8, Mixer("MasterVol"), 3);
                Assert.Equal(-25.298, Mixer("QuadVol"), 3);
                Assert.Equal(-80, Mixer("AmbientVol"), 3);
                Assert.Equal(-0.8, Mixer("MusicVol"), 3);
                // The radio player takes the music level, 1, directly.
                Assert.Equal(1f, WebRadioPlayer.instance.Volume);
            }
        }

        [Fact]
        public void RadioUrlIsAppliedOnceTypingStopsAndIsKept()
        {
            const string url = "https://radio.example/radio?program=2";
            // The address is typed into the field, then 0.5 s passes.
            Screen("click MainMenu/Settings", "type Settings/Audio/WebRadio " + url, "wait 0.5");
            // Half a second after typing, the player still holds another address.
            Assert.Equal("https://radio.example/radio", WebRadioPlayer.instance.Url);
            Host.Do("wait 1");
            // By 1.5 s the typed address is applied.
            Assert.Equal(url, WebRadioPlayer.instance.Url);
            // Waiting for the connection means the address has really been put to use before the
            // restart.
            Until(() => WebRadioPlayer.instance.connected);
            Restart();
            Assert.Equal(url, WebRadioPlayer.instance.Url);
            Assert.Equal(url, Stored().audio.WebRadioUrl);
            Assert.Empty(errors);
        }

        [Fact]
        public void GraphicsSettingsGoToScreenPipelineAndProfileAndAreKept()
        {
            // The defaults are the HIGH preset with the high render pipeline.
            Assert.Contains("Settings/Graphics/Preset/Label: HIGH", Screen("click MainMenu/Settings"));
            Assert.Same(Configuration.instance.renderingPipelineHigh, QualitySettings.renderPipeline);
            // Preset 0 is LOW.
            Screen("choose Settings/Graphics/Preset 0", "toggle Settings/Graphics/FullScreen on",
                "toggle Settings/Graphics/VSync on", "toggle Settings/Graphics/MotionBlur off");
            Applied();
            Restart();
            Applied();
            var graphics = Stored().graphics;
            Assert.Equal((Configuration.GraphicsPreset.LOW, true, true, false), (graphics.GfxPreset, graphics.FullScreen, graphics.VSync, graphics.MotionBlur));
            var screen = Screen("click MainMenu/Settings");
            Assert.Contains("Settings/Graphics/Preset/Label: LOW", screen);
            Assert.Contains("Settings/Graphics/MotionBlur/Value: off", screen);
            Assert.Empty(errors);

            static void Applied()
            {
                Assert.Same(Configuration.instance.renderingPipelineLow, QualitySettings.renderPipeline);
                // Full screen brings a 1920 × 1080 resolution, in place of the 640 × 480 window
                // that Restart sets.
                Assert.Equal((true, 1920, 1080), (UnityEngine.Screen.fullScreen, UnityEngine.Screen.width, UnityEngine.Screen.height));
                // VSync on gives a vSync count of 1 and a target of 60 fps, where Restart had set
                // 0 and -1.
                Assert.Equal((1, 60), (QualitySettings.vSyncCount, Application.targetFrameRate));
                // Motion blur off deactivates the MotionBlur component of the volume profile.
                Assert.False(Configuration.instance.volumeProfile.components.Single(c => c.name == "MotionBlur").active);
            }
        }

        [Fact]
        public void RadioPlaysTheStationAndTheSongPanelShowsEachNewSong()
        {
            // The station's songs as "artist|title", in the order it plays them.
            string[] songs = { "The Propwash Trio|Gate Run", "Low Battery|Sag", "Mira Kestel|Over the Start Line", "Nine Inch Props|Freestyle" };
            var panel = UnityEngine.Object.FindObjectsOfType<SongInfoPanel>().Single();
            string Shown() => panel.textArtist.text + "|" + panel.textTitle.text;

            // Waits for the panel to appear with the first song.
            Until(() => panel.show);
            string first = Shown();
            Assert.Contains(first, songs);
            // The panel's artist text is also on the host screen.
            Assert.Contains("SongInfo/Artist: " + panel.textArtist.text, Screen());
            // The station changes the song every 3 s.
            Until(() => Shown() != first);
            // The next song follows in list order, and the modulo wraps from the last song back to
            // the first.
            Assert.Equal(songs[(Array.IndexOf(songs, first) + 1) % songs.Length], Shown());
            Assert.True(panel.show);
            Host.Do("wait 11");
            // After 11 s of game time the panel has hidden again.
            Assert.False(panel.show);
            Assert.Empty(errors);
        }

        [Fact]
        public void SpokenTextMakesAClipWithSound()
        {
            TTS tts = TTS.instance;
            AudioSource source = tts.GetComponent<AudioSource>();
            // The voice loads with espeak-ng after the start; until then Play only says so.
            Until(() =>
            {
                // Play is repeated each round, because until the voice has loaded it makes no
                // clip.
                tts.Play("3, 2, 1, and GO!", true);
                return source.clip != null;
            });
            Assert.True(source.isPlaying);
            // The clip's private data field is read by reflection to see the raw samples.
            var samples = (float[])typeof(AudioClip).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source.clip);
            // The same array is counted again each round, so samples that fill in later are seen.
            // More than 1000 samples above 0.05 mean real sound, not silence.
            Until(() => samples.Count(s => Math.Abs(s) > 0.05f) > 1000);
            Assert.Empty(errors);
        }

        [Theory]
        [InlineData(1, -0.8)]
        [InlineData(0.5, -8)]
        [InlineData(0.25, -25.298)]
        [InlineData(0, -80)]
        public void LevelGoesToTheMixerAsMinus80TimesTenToTheMinusTwiceLevelDecibels(float level, double db)
        {
            // The level is set on the config directly, skipping the UI, and applied with
            // UpdateAudioConfig.
            Configuration.instance.config.audio.QuadVolume = level;
            Configuration.instance.UpdateAudioConfig();
            // The two ends of the curve: 1 gives -80 × 0.01 = -0.8, and 0 gives -80.
            Assert.Equal(db, Mixer("QuadVol"), 3);
        }

        // Each block follows 16 bytes of audio; "" is a block without metadata.
        [Theory]
        [InlineData(true, new[] { "StreamTitle='Gate Run - The Propwash Trio';StreamUrl='';" }, new[] { "The Propwash Trio|Gate Run" })]
        [InlineData(false, new[] { "StreamTitle='The Propwash Trio - Gate Run';" }, new[] { "The Propwash Trio|Gate Run" })]
        [InlineData(true, new[] { "StreamTitle='Station ID';" }, new[] { "|Station ID" })]
        [InlineData(true, new[] { "StreamTitle='Don't Stop - Mötley Crüe';" }, new[] { "Mötley Crüe|Don't Stop" })]
        [InlineData(true, new[] { "StreamTitle='Sag - Low Battery';", "", "StreamTitle='Sag - Low Battery';", "StreamTitle='Freestyle - Nine Inch Props';" },
            new[] { "Low Battery|Sag", "Nine Inch Props|Freestyle" })]
        public void RadioRaisesEachNewSongFromTheStreamTitle(bool inverted, string[] blocks, string[] songs)
        {
            // Port 0 lets the system choose a free port, which the radio's address then reads back
            // from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var heard = new List<string>();
            var radio = new Radio("http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/", inverted);
            // The handlers fire on the radio's side while the test reads the list, hence the
            // locks. The stream start adds the codec first, then each song adds "artist|title".
            radio.OnStreamStart += (_, e) => { lock (heard) heard.Add(e.Codec); };
            radio.OnCurrentSongChanged += (_, e) => { lock (heard) heard.Add(e.NewSong.Artist + "|" + e.NewSong.Title); };
            // AcceptTcpClient blocks until the radio started here connects.
            radio.Start();
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                var request = new StringBuilder();
                var buffer = new byte[1024];
                // Reads the request until the blank line that ends its headers.
                while (!request.ToString().Contains("\r\n\r\n"))
                    request.Append(Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer)));
                // The radio must ask for in-stream metadata.
                Assert.Contains("Icy-MetaData: 1\r\n", request.ToString());
                var body = new MemoryStream();
                // The reply sets icy-metaint to 16, so a metadata block follows every 16 audio
                // bytes.
                body.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: audio/mpeg\r\nicy-metaint: 16\r\nConnection: close\r\n\r\n"));
                foreach (string block in blocks)
                {
                    byte[] text = Encoding.UTF8.GetBytes(block);
                    body.Write(new byte[16]);
                    body.WriteByte((byte)((text.Length + 15) / 16));
                    body.Write(text);
                    body.Write(new byte[(16 - text.Length % 16) % 16]);
                }
                // One more run of 16 audio bytes follows the last block.
                body.Write(new byte[16]);
                // The whole reply goes out at once, and leaving the using blocks closes the
                // connection.
                stream.Write(body.ToArray());
            }
            var watch = Stopwatch.StartNew();
            // Waits up to 10 s for the codec plus one entry per expected song.
            while (heard.Count < songs.Length + 1 && watch.Elapsed.TotalSeconds < 10)
                Thread.Sleep(10);
            radio.Stop();
            listener.Stop();
            lock (heard)
                Assert.Equal(new[] { "audio/mpeg" }.Concat(songs), heard);
        }
    }
}
