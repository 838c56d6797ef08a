/*
 * Plugin contract made of a Name and five handlers, one each for song changes, stream start,
 * stream updates, stream end and volume updates, each given the sender and its event arguments.
 */
using UnityEngine;

namespace OnlineRadio.Core
{
    public interface IPlugin
    {
        string Name { get; }

        void OnCurrentSongChanged(object sender, CurrentSongEventArgs args);
        void OnStreamStart(object sender, StreamStartEventArgs args);
        void OnStreamUpdate(object sender, StreamUpdateEventArgs args);
        void OnStreamOver(object sender, StreamOverEventArgs args);
        void OnVolumeUpdate(object sender, VolumeUpdateEventArgs args);
    }
}
