// Replacement for the OnlineRadio plug-in's Radio: reads an ICY stream and its StreamTitle metadata; the audio goes to the stand-in output (nothing is heard).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace OnlineRadio.Core
{
    public class Radio
    {
        private static readonly HttpClient client = new HttpClient();

        public event EventHandler<CurrentSongEventArgs> OnCurrentSongChanged;
        public event EventHandler<StreamStartEventArgs> OnStreamStart;

        public string Url { get; private set; }
        public float Volume { get; set; } = 1f;

        private readonly bool artistTitleOrderInverted;
        private CancellationTokenSource cancel;
        private SongInfo currentSong;

        public Radio(string url, bool artistTitleOrderInverted)
        {
            Url = url;
            this.artistTitleOrderInverted = artistTitleOrderInverted;
        }

        // The events are raised on the reader's background thread, as the plug-in does.
        public void Start()
        {
            Stop();
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            Task.Run(() => Read(token));
        }

        public void Stop()
        {
            cancel?.Cancel();
            cancel = null;
        }

        private async Task Read(CancellationToken token)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Url);
                request.Headers.Add("Icy-MetaData", "1");
                using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                int metaInt = response.Headers.TryGetValues("icy-metaint", out var values) ? int.Parse(values.First()) : 0;
                using Stream stream = await response.Content.ReadAsStreamAsync(token);

                if (token.IsCancellationRequested)
                {
                    return;
                }
                OnStreamStart?.Invoke(this, new StreamStartEventArgs(response.Content.Headers.ContentType?.MediaType));

                byte[] audio = new byte[metaInt > 0 ? metaInt : 8192];
                while (!token.IsCancellationRequested)
                {
                    // The audio block goes to the stand-in output: it is read and dropped.
                    await stream.ReadExactlyAsync(audio, token);
                    if (metaInt == 0)
                    {
                        continue;
                    }
                    byte[] length = new byte[1];
                    await stream.ReadExactlyAsync(length, token);
                    if (length[0] == 0)
                    {
                        continue;
                    }
                    byte[] metadata = new byte[length[0] * 16];
                    await stream.ReadExactlyAsync(metadata, token);
                    OnMetadata(Encoding.UTF8.GetString(metadata).TrimEnd('\0'), token);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                if (!token.IsCancellationRequested)
                {
                    Debug.Log("Radio stream " + Url + " ended: " + e.Message);
                }
            }
        }

        // Metadata reads "StreamTitle='Artist - Title';" (title first when the order is inverted).
        private void OnMetadata(string metadata, CancellationToken token)
        {
            const string key = "StreamTitle='";
            int start = metadata.IndexOf(key, StringComparison.Ordinal);
            if (start < 0)
            {
                return;
            }
            start += key.Length;
            int end = metadata.IndexOf("';", start, StringComparison.Ordinal);
            string streamTitle = end < 0 ? metadata.Substring(start) : metadata.Substring(start, end - start);

            string[] parts = streamTitle.Split(" - ", 2);
            string first = parts[0].Trim();
            string second = parts.Length > 1 ? parts[1].Trim() : "";
            SongInfo song = artistTitleOrderInverted ? new SongInfo(second, first) : new SongInfo(first, second);
            if (currentSong != null && currentSong.Artist == song.Artist && currentSong.Title == song.Title)
            {
                return;
            }
            SongInfo old = currentSong;
            currentSong = song;
            if (!token.IsCancellationRequested)
            {
                OnCurrentSongChanged?.Invoke(this, new CurrentSongEventArgs(old, song));
            }
        }
    }
}
