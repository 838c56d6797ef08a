/*
 * Event payload types for an online radio core: song identity, raw metadata changes, stream start
 * with a codec, chunks of stream data, stream end, volume changes, log messages and plugin lists.
 * Each type stores its constructor arguments in properties with private setters, so values cannot
 * change after construction through these properties, and nothing is validated, so nulls pass
 * through unchanged. WebRadioPlayer reads NewSong from CurrentSongEventArgs and subscribes to
 * stream start.
 */
using System;
using System.Collections.Generic;


namespace OnlineRadio.Core
{
    /// <summary>
    /// WebRadioPlayer copies Artist and Title from the new song into its own fields when a song
    /// change is raised.
    /// </summary>
    public class SongInfo
    {
        public string Artist { get; private set; }
        public string Title { get; private set; }

        public SongInfo(string Artist, string Title)
        {
            this.Artist = Artist;
            this.Title = Title;
        }
    }

    public class MetadataEventArgs : EventArgs
    {
        public string OldMetadata { get; private set; }
        public string NewMetadata { get; private set; }

        public MetadataEventArgs(string OldMetadata, string NewMetadata)
        {
            this.OldMetadata = OldMetadata;
            this.NewMetadata = NewMetadata;
        }
    }

    public class CurrentSongEventArgs : EventArgs
    {
        public SongInfo OldSong { get; private set; }
        public SongInfo NewSong { get; private set; }

        public CurrentSongEventArgs(SongInfo OldSong, SongInfo NewSong)
        {
            this.OldSong = OldSong;
            this.NewSong = NewSong;
        }
    }

    public class StreamStartEventArgs : EventArgs
    {
        public string Codec { get; private set; }

        public StreamStartEventArgs(string codec)
        {
            Codec = codec;
        }
    }

    public class StreamUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The array reference is stored as passed, without copying.
        /// </summary>
        public byte[] Data { get; private set; }

        public StreamUpdateEventArgs(byte[] Data)
        {
            this.Data = Data;
        }
    }

    public class StreamOverEventArgs : EventArgs
    {
        /// <summary>
        /// Carries no data; raising the event is itself the signal.
        /// </summary>
        public StreamOverEventArgs()
        {
        }
    }

    public class VolumeUpdateEventArgs : EventArgs
    {
        public float Volume { get; private set; }

        public VolumeUpdateEventArgs(float Volume)
        {
            this.Volume = Volume;
        }
    }

    public class MessageLogEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public MessageLogEventArgs(string Message)
        {
            this.Message = Message;
        }
    }

    public class PluginEventArgs : EventArgs
    {
        /// <summary>
        /// The list reference is stored as passed, without copying.
        /// </summary>
        public List<IPlugin> Plugins { get; private set; }
        public PluginEventArgs(List<IPlugin> Plugins)
        {
            this.Plugins = Plugins;
        }
    }
}
