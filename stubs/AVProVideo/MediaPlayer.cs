// Stand-in for AVPro Video (RenderHeads.Media.AVProVideo): a media player that only keeps its URL and
// state. Nothing is decoded: ReadyToPlay is raised a frame after opening, FinishedPlaying when the host
// says the video reached its end (ReachEnd). Plain stand-in.
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None, LoadFailed, DecodeFailed }

    /// <summary>The player's event: (player, event type, error code).</summary>
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error, Stalled, Unstalled }
    }

    /// <summary>The playback controls (the real player's IMediaControl).</summary>
    public interface IMediaControl
    {
        void MuteAudio(bool mute);
        void SetLooping(bool looping);
        void Play();
        void Pause();
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPersistentDataFolder }

        public class OptionsIOS { public bool useYpCbCr420Textures = true; }

        public FileLocation m_VideoLocation = FileLocation.AbsolutePathOrURL;
        public string m_VideoPath;
        public bool m_AutoStart = true;
        public bool m_Loop;
        public bool m_Muted;
        public OptionsIOS PlatformOptionsIOS = new OptionsIOS();

        /// <summary>True once ReadyToPlay was raised for the open video.</summary>
        [System.NonSerialized] public bool m_EventFired_ReadyToPlay;

        readonly MediaPlayerEvent _events = new MediaPlayerEvent();
        PlayerControl _control;
        bool _playing, _finished;
        bool? _requested; // Play / Pause asked for before the video was ready
        int _opens;

        public MediaPlayerEvent Events => _events;
        public IMediaControl Control => _control ??= new PlayerControl(this);

        /// <summary>For the host: the opened URL (or path), or null.</summary>
        public string Url => m_VideoPath;

        /// <summary>For the host: "opening" until ready, then "playing", "paused" or "finished"; ", muted" and ", looping" appended.</summary>
        public string State =>
            (string.IsNullOrEmpty(m_VideoPath) ? "closed" : !m_EventFired_ReadyToPlay ? "opening" : _finished ? "finished" : _playing ? "playing" : "paused")
            + (m_Muted ? ", muted" : "") + (m_Loop ? ", looping" : "");

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            m_VideoLocation = location;
            m_VideoPath = path;
            m_AutoStart = autoPlay;
            m_EventFired_ReadyToPlay = false;
            _playing = _finished = false;
            _requested = null;
            int open = ++_opens;
            HeadlessHost.Post(() =>
            {
                if (this == null || open != _opens) return; // destroyed or reopened meanwhile
                m_EventFired_ReadyToPlay = true;
                _playing = _requested ?? m_AutoStart;
                _events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
            });
            return true;
        }

        public void Play()
        {
            if (!m_EventFired_ReadyToPlay) { _requested = true; return; }
            _playing = true;
            _finished = false;
        }

        public void Pause()
        {
            if (!m_EventFired_ReadyToPlay) { _requested = false; return; }
            _playing = false;
        }

        /// <summary>For the host: the video reached its end. A non-looping video stops and raises
        /// FinishedPlaying; a looping one starts over without an event. Ignored before ReadyToPlay.</summary>
        public void ReachEnd()
        {
            if (!m_EventFired_ReadyToPlay || m_Loop) return;
            _playing = false;
            _finished = true;
            _events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }

        class PlayerControl : IMediaControl
        {
            readonly MediaPlayer _p;
            public PlayerControl(MediaPlayer p) { _p = p; }
            public void MuteAudio(bool mute) => _p.m_Muted = mute;
            public void SetLooping(bool looping) => _p.m_Loop = looping;
            public void Play() => _p.Play();
            public void Pause() => _p.Pause();
        }
    }

    /// <summary>Puts the player's frames on a material (nothing is drawn headless).</summary>
    public class ApplyToMaterial : MonoBehaviour
    {
        public MediaPlayer Player;
        public Material Material;
    }

    /// <summary>The uGUI graphic (material inherited) that shows a player's frames (nothing is drawn headless).</summary>
    public class DisplayUGUI : UnityEngine.UI.MaskableGraphic
    {
        public MediaPlayer CurrentMediaPlayer;
    }
}
