/*
 * Implements VideoPlayerBase over Unity's built-in VideoPlayer, drawing frames into the first
 * target renderer's material. Volume and mute live in fields because they are applied per audio
 * track, and a clip's tracks are only known once it is prepared. OnPrepared reapplies both and
 * then raises Loaded. Reaching the end of the clip raises Finished through loopPointReached, and
 * CloseMedia raises Unloaded. Several state getters derive from isPrepared alone, and Initialize
 * must run before other members use the player.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

namespace VideoPlayerLibrary
{
    public class UnityVideoPlayer : VideoPlayerBase
    {
        private VideoPlayer _videoPlayer;

        /// <summary>
        /// Cached values returned by the getters and reapplied to every track after each prepare;
        /// defaults are full volume, unmuted.
        /// </summary>
        private float _volume = 1.0f;
        private bool _mute = false;
        
        public override float Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                SetVolume(value);
            }
        }

        public override bool AudioMuted
        {
            get
            {
                return _mute;
            }
            set
            {
                SetMute(value);
            }
        }

        public override bool IsLooped {
            get {
                return _videoPlayer.isLooping;
            }

            set {
                _videoPlayer.isLooping = value;
            }
        }

        public override bool IsPlaying {
            get {
                return _videoPlayer.isPlaying;
            }
        }

        public override bool IsPaused {
            get {
                return _videoPlayer.isPaused;
            }
        }

        public override bool IsBuffering {
            get {
                // Reports buffering whenever the clip is not prepared, including before any url is
                // set.
                return !_videoPlayer.isPrepared;
            }
        }

        public override double Duration {
            get {
                return _videoPlayer.length;
            }
        }

        public override double CurrentTime {
            get {
                return _videoPlayer.time;
            }
        }

        public override bool MediaOpened {
            get {
                return _videoPlayer.isPrepared;
            }
        }

        public override float PlaybackRate {
            get {
                return _videoPlayer.playbackSpeed;
            }

            set {
                _videoPlayer.playbackSpeed = value;
            }
        }

        public override uint VideoWidth {
            get {
                return _videoPlayer.width;
            }
        }

        public override uint VideoHeight {
            get {
                return _videoPlayer.height;
            }
        }

        public override bool CanPlay {
            get {
                return _videoPlayer.isPrepared;
            }
        }

        private StereoPackingMode _stereoPackingMode;
        
        public override void SetPackingMode(StereoPackingMode mode)
        {
            _stereoPackingMode = mode;
            
            switch (mode)
            {
                case StereoPackingMode.None:
                    // Reading .material gives the renderer its own material instance; at most one
                    // of the two stereo keywords is left enabled, and None turns both off.
                    _videoPlayer.targetMaterialRenderer.material.DisableKeyword("STEREO_TOP_BOTTOM");
                    _videoPlayer.targetMaterialRenderer.material.DisableKeyword("STEREO_LEFT_RIGHT");
                    break;
                case StereoPackingMode.Vertical:
                    _videoPlayer.targetMaterialRenderer.material.EnableKeyword("STEREO_TOP_BOTTOM");
                    _videoPlayer.targetMaterialRenderer.material.DisableKeyword("STEREO_LEFT_RIGHT");
                    break;
                case StereoPackingMode.Horizontal:
                    _videoPlayer.targetMaterialRenderer.material.DisableKeyword("STEREO_TOP_BOTTOM");
                    _videoPlayer.targetMaterialRenderer.material.EnableKeyword("STEREO_LEFT_RIGHT");
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        public override StereoPackingMode GetPackingMode()
        {
            return _stereoPackingMode;
        }

        public override string OpenedPath {
            get {
                return _videoPlayer.url;
            }
        }

        public override bool IsSeeking {
            get {
                return !_videoPlayer.isPrepared;
            }
        }

        public override void Initialize(Renderer[] targetRenderers)
        {
            _videoPlayer = gameObject.AddComponent<VideoPlayer>();
            // Only the first renderer is used; any others are ignored, and an empty array throws
            // an index exception.
            _videoPlayer.targetMaterialRenderer = targetRenderers[0];
            // Both keywords start disabled to match the default None packing mode.
            targetRenderers[0].material.DisableKeyword("STEREO_TOP_BOTTOM");
            targetRenderers[0].material.DisableKeyword("STEREO_LEFT_RIGHT");
            // MaterialOverride writes each frame into the renderer's material texture rather than
            // a render texture or camera.
            _videoPlayer.renderMode = VideoRenderMode.MaterialOverride;

            _videoPlayer.playbackSpeed = 1.0f;
            _videoPlayer.prepareCompleted += OnPrepared;
            _videoPlayer.loopPointReached += OnLoopPointReached;
            // Off so playback starts only through OpenMedia or Play.
            _videoPlayer.playOnAwake = false;
        }

        private void OnLoopPointReached(VideoPlayer source)
        {
            // There is no once-only guard here, unlike the AVPro adapter, so Finished follows
            // every loopPointReached event, including each pass of a looping clip.
            InvokeFinished();
        }

        private void OnPrepared(VideoPlayer source)
        {
            // Tracks now exist, so the cached volume and mute reach them before listeners hear
            // Loaded.
            SetVolume(_volume);
            SetMute(_mute);
            InvokeLoaded();
        }
        
        public override void OpenMedia(string url, bool autostart)
        {
            _videoPlayer.url = url;
            // Play prepares the clip itself when needed; without autostart, Prepare loads it
            // without starting playback.
            if(autostart)
            {
                _videoPlayer.Play();
            }
            else
            {
                _videoPlayer.Prepare();
            }
        }

        public override void Seek(double seekTime)
        {
            // Assigning time performs the seek directly; unlike the AVPro adapter there is no
            // Control to null-check once Initialize has run.
            _videoPlayer.time = seekTime;
        }

        public override void CloseMedia()
        {
            // The url is kept, so OpenedPath still returns it after closing; Unloaded is raised
            // whether or not anything was loaded.
            _videoPlayer.Stop();
            InvokeUnloaded();
        }

        public override void Play()
        {
            _videoPlayer.Play();
        }

        public override void Pause()
        {
            _videoPlayer.Pause();
        }

        public override void Stop()
        {
            _videoPlayer.Stop();
        }

        protected override void Deinitialize()
        {
            // Destroys the whole GameObject this component lives on, since Initialize added the
            // VideoPlayer to that same object.
            Destroy(_videoPlayer.gameObject);
        }

        private void SetVolume(float value)
        {
            _volume = value;

            // Only tracks known now get the value; OnPrepared applies it again to the tracks of a
            // newly prepared clip.
            for (ushort i = 0; i < _videoPlayer.audioTrackCount; ++i )
            {
                _videoPlayer.SetDirectAudioVolume(i, _volume);
            }
        }

        private void SetMute(bool value)
        {
            _mute = value;

            // Like SetVolume, this reaches only tracks known now; OnPrepared repeats it for a
            // newly prepared clip.
            for (ushort i = 0; i < _videoPlayer.audioTrackCount; ++i )
            {
                _videoPlayer.SetDirectAudioMute(i, value);
            }
        }
    }
}
