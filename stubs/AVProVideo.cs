// Stand-in for the AVPro Video plug-in: the members that src/ calls, plus MediaPlayerEvent.Invoke
// to raise an event. MediaPlayer reports what TagLibSharp reads of the clip it opens and moves only
// by engine frames; it decodes and renders nothing.
using System;
using Stubs;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo.Android
{
    public enum VideoApi
    {
        MediaPlayer
    }
}

namespace RenderHeads.Media.AVProVideo
{
    using Android;

    public enum StereoPacking
    {
        None,
        TopBottom,
        LeftRight
    }

    public enum ErrorCode
    {
        None,
        LoadFailed
    }

    public enum MediaPathType
    {
        AbsolutePathOrURL
    }

    public class MediaPlayerEvent
    {
        public enum EventType
        {
            FirstFrameReady,
            FinishedPlaying,
            Error
        }

        private Action<MediaPlayer, EventType, ErrorCode> _listeners;

        public void AddListener(Action<MediaPlayer, EventType, ErrorCode> listener)
        {
            _listeners += listener;
        }

        public void RemoveListener(Action<MediaPlayer, EventType, ErrorCode> listener)
        {
            _listeners -= listener;
        }

        public void Invoke(MediaPlayer player, EventType eventType, ErrorCode errorCode)
        {
            _listeners?.Invoke(player, eventType, errorCode);
        }
    }

    public class MediaPath
    {
        public string Path { get; }

        public MediaPath(string path)
        {
            Path = path;
        }
    }

    public class MediaReference
    {
        public MediaPath MediaPath { get; internal set; }
    }

    public class OptionsAndroid
    {
        public VideoApi videoApi;
        public bool useFastOesPath;
    }

    /// <summary>
    /// In this stub, ApplyToMesh only stores these values and changes nothing on the renderer,
    /// unlike AVPro Video, whose ApplyToMesh puts the player's video texture on the mesh's
    /// material.
    /// </summary>
    public class ApplyToMesh : MonoBehaviour
    {
        public Renderer MeshRenderer { get; set; }
        public MediaPlayer Player { get; set; }
        public bool AutomaticStereoPacking { get; set; } = true;
        public StereoPacking OverrideStereoPacking { get; set; }
    }

    public class MediaInfo
    {
        private readonly Clip _clip;

        internal MediaInfo(Clip clip)
        {
            _clip = clip;
        }

        public double GetDuration()
        {
            return _clip.Length;
        }

        public int GetVideoWidth()
        {
            return _clip.Width;
        }

        public int GetVideoHeight()
        {
            return _clip.Height;
        }
    }

    public class MediaControl
    {
        private float _playbackRate = 1;
        internal Clip Clip;
        /// <summary>
        /// A seek lands on the next frame.
        /// </summary>
        internal double? SeekTarget;
        /// <summary>
        /// An opened clip buffers until its first frame is ready on the next engine frame.
        /// </summary>
        internal bool FirstFramePending;

        public bool CanPlay()
        {
            return Clip != null;
        }

        public bool IsPlaying()
        {
            return Clip?.Playing ?? false;
        }

        public bool IsPaused()
        {
            return Clip?.Paused ?? false;
        }

        public bool IsFinished()
        {
            return Clip != null && Clip.Time >= Clip.Length;
        }

        public bool IsBuffering()
        {
            return FirstFramePending;
        }

        public bool IsSeeking()
        {
            return SeekTarget.HasValue;
        }

        public double GetCurrentTime()
        {
            return Clip?.Time ?? 0;
        }

        public float GetPlaybackRate()
        {
            return _playbackRate;
        }

        public void SetPlaybackRate(float rate)
        {
            _playbackRate = rate;
        }

        public void Seek(double time)
        {
            if (Clip != null)
            {
                SeekTarget = time;
            }
        }

        public void Play()
        {
            Clip?.Play();
        }

        public void Pause()
        {
            Clip?.Pause();
        }

        public void Stop()
        {
            Clip?.Stop();
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        private bool _autoPlay;

        public MediaControl Control { get; } = new MediaControl();
        public MediaInfo Info {
            get {
                return MediaOpened ? new MediaInfo(Control.Clip) : null;
            }
        }

        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();
        public MediaReference MediaReference { get; } = new MediaReference();
        public OptionsAndroid PlatformOptionsAndroid { get; } = new OptionsAndroid();
        public float AudioVolume { get; set; } = 1;
        public bool AudioMuted { get; set; }
        public bool Loop { get; set; }
        public bool AutoOpen { get; set; }
        public bool AutoStart { get; set; }
        public bool MediaOpened {
            get {
                return Control.Clip != null;
            }
        }

        /// <summary>
        /// Reads the clip; the first frame is ready on the next engine frame. A path that can't be
        /// read raises Error and leaves the media closed.
        /// </summary>
        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay)
        {
            CloseMedia();
            MediaReference.MediaPath = new MediaPath(path);
            Control.Clip = Clip.Read(path);
            if (Control.Clip == null)
            {
                Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                return false;
            }

            Control.FirstFramePending = true;
            _autoPlay = autoPlay;
            return true;
        }

        public void CloseMedia()
        {
            Control.Clip = null;
            Control.SeekTarget = null;
            Control.FirstFramePending = false;
        }

        private void Update()
        {
            var clip = Control.Clip;
            if (clip == null)
            {
                return;
            }

            if (Control.FirstFramePending)
            {
                Control.FirstFramePending = false;
                Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                if (_autoPlay)
                {
                    Control.Play();
                }
            }
            else if (Control.SeekTarget.HasValue)
            {
                clip.Time = Control.SeekTarget.Value;
                Control.SeekTarget = null;
            }
            else if (clip.Advance(Control.GetPlaybackRate(), Loop) && !Loop)
            {
                Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }
        }
    }
}
