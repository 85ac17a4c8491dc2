// Stand-in for the engine's UnityEngine.Video.VideoPlayer: the members that src/ calls, plus the
// per-track audio readers. It reports what TagLibSharp reads of the clip at url and moves only by
// engine frames; it decodes and renders nothing.
using System.Collections.Generic;
using Stubs;

namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        MaterialOverride
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        private string _url;
        private Clip _clip;
        private Clip _preparing;
        private bool _playWhenPrepared;
        private readonly Dictionary<ushort, float> _volumes = new Dictionary<ushort, float>();
        private readonly Dictionary<ushort, bool> _mutes = new Dictionary<ushort, bool>();

        /// <summary>
        /// Setting another url lets the current clip go.
        /// </summary>
        public string url
        {
            get
            {
                return _url;
            }
            set
            {
                Stop();
                _url = value;
            }
        }

        public Renderer targetMaterialRenderer { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public bool playOnAwake { get; set; }
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1;
        public bool isPrepared {
            get {
                return _clip != null;
            }
        }

        public bool isPlaying {
            get {
                return _clip?.Playing ?? false;
            }
        }

        public bool isPaused {
            get {
                return _clip?.Paused ?? false;
            }
        }

        public double length {
            get {
                return _clip?.Length ?? 0;
            }
        }

        public uint width {
            get {
                return (uint) (_clip?.Width ?? 0);
            }
        }

        public uint height {
            get {
                return (uint) (_clip?.Height ?? 0);
            }
        }

        public ushort audioTrackCount {
            get {
                return (ushort) (_clip?.AudioTracks ?? 0);
            }
        }

        /// <summary>
        /// Setting the time seeks.
        /// </summary>
        public double time
        {
            get
            {
                return _clip?.Time ?? 0;
            }
            set
            {
                if (_clip != null)
                {
                    _clip.Time = value;
                }
            }
        }

        /// <summary>
        /// Reads the clip; it is prepared on the next frame, or never where it can't be read.
        /// </summary>
        public void Prepare()
        {
            if (_clip == null)
            {
                // A url that can't be read leaves the stub silent: nothing is prepared and no
                // event is raised, unlike the engine, where a failure to open the url is reported
                // through errorReceived.
                _preparing = Clip.Read(_url);
            }
        }

        public void Play()
        {
            if (_clip == null)
            {
                _playWhenPrepared = true;
                Prepare();
            }
            else
            {
                _clip.Play();
            }
        }

        public void Pause()
        {
            _clip?.Pause();
        }

        /// <summary>
        /// Ends playback and lets the clip go.
        /// </summary>
        public void Stop()
        {
            _clip = null;
            _preparing = null;
            _playWhenPrepared = false;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            _volumes[trackIndex] = volume;
        }

        public float GetDirectAudioVolume(ushort trackIndex)
        {
            return _volumes.TryGetValue(trackIndex, out var volume) ? volume : 1;
        }

        public void SetDirectAudioMute(ushort trackIndex, bool mute)
        {
            _mutes[trackIndex] = mute;
        }

        public bool GetDirectAudioMute(ushort trackIndex)
        {
            return _mutes.TryGetValue(trackIndex, out var mute) && mute;
        }

        private void Update()
        {
            if (_preparing != null)
            {
                _clip = _preparing;
                _preparing = null;
                prepareCompleted?.Invoke(this);
                if (_playWhenPrepared)
                {
                    _clip?.Play();
                }
            }
            else if (_clip != null && _clip.Advance(playbackSpeed, isLooping))
            {
                loopPointReached?.Invoke(this);
            }
        }
    }
}
