/*
 * Adapts an AVPro Video MediaPlayer to the VideoPlayerBase contract. Initialize adds the
 * MediaPlayer and one ApplyToMesh per renderer to this GameObject, and every later member forwards
 * to that player. Status getters go through the player's Control or Info and fall back to false or
 * zero while those are null, for example before media is opened. Player events arrive in
 * OnEvented, which turns first-frame and finished notifications into the base Loaded and Finished
 * events. A flag limits Finished to once per open or Play call. Initialize must run before any
 * other member, since the player field is null until then.
 */
using System;
using System.Collections.Generic;
using RenderHeads.Media.AVProVideo;
using RenderHeads.Media.AVProVideo.Android;
using UnityEngine;

namespace VideoPlayerLibrary
{
    public class AVProVideoPlayer : VideoPlayerBase
    {
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// Set after Finished is raised and cleared by OpenMedia and Play, so repeated finished
        /// events for the same run raise Finished only once.
        /// </summary>
        private bool _onCompleteInvoked;

        /// <summary>
        /// Every ApplyToMesh created by Initialize; SetPackingMode applies its override to each of
        /// them.
        /// </summary>
        private List<ApplyToMesh> _applyToMeshes;
        
        public override float Volume
        {
            get
            {
                return _mediaPlayer.AudioVolume;
            }
            set
            {
                _mediaPlayer.AudioVolume = value;
            }
        }

        public override bool AudioMuted
        {
            get
            {
                return _mediaPlayer.AudioMuted;
            }
            set
            {
                _mediaPlayer.AudioMuted = value;
            }
        }

        public override bool IsLooped {
            get {
                return _mediaPlayer.Loop;
            }

            set {
                _mediaPlayer.Loop = value;
            }
        }

        public override bool IsPlaying {
            get {
                // True only when a Control exists, reports playing and is not finished; e.g. a
                // Control still reporting playing after the end gives false.
                return !(_mediaPlayer.Control == null || !_mediaPlayer.Control.IsPlaying() || _mediaPlayer.Control.IsFinished());
            }
        }

        public override bool IsPaused {
            get {
                return _mediaPlayer.Control?.IsPaused() ?? false;
            }
        }

        public override bool IsBuffering {
            get {
                return _mediaPlayer.Control?.IsBuffering() ?? false;
            }
        }

        public override double Duration {
            get {
                return _mediaPlayer.Info?.GetDuration() ?? 0.0;
            }
        }

        public override double CurrentTime {
            get {
                return _mediaPlayer.Control?.GetCurrentTime() ?? 0.0;
            }
        }

        public override bool MediaOpened {
            get {
                return _mediaPlayer.MediaOpened;
            }
        }

        public override float PlaybackRate {
            get {
                return _mediaPlayer.Control?.GetPlaybackRate() ?? 0;
            }

            set {
                _mediaPlayer.Control?.SetPlaybackRate(value);
            }
        }

        public override uint VideoWidth {
            get {
                // Zero while the Info interface is not yet available.
                return (uint) (_mediaPlayer.Info?.GetVideoWidth() ?? 0);
            }
        }

        public override uint VideoHeight {
            get {
                return (uint) (_mediaPlayer.Info?.GetVideoHeight() ?? 0);
            }
        }

        public override bool CanPlay {
            get {
                return _mediaPlayer.Control?.CanPlay() ?? false;
            }
        }

        /// <summary>
        /// Last mode successfully set; starts as None, matching the override Initialize gives each
        /// mesh.
        /// </summary>
        private StereoPackingMode _stereoPackingMode;
        public override void SetPackingMode(StereoPackingMode mode)
        {
            // Maps None, Vertical and Horizontal to the None, TopBottom and LeftRight overrides;
            // the field is written only after the switch, so an out-of-range value throws and
            // keeps the previous mode.
            switch (mode)
            {
                case StereoPackingMode.None:
                    _applyToMeshes.ForEach(a => a.OverrideStereoPacking = StereoPacking.None);
                    break;
                case StereoPackingMode.Vertical:
                    _applyToMeshes.ForEach(a => a.OverrideStereoPacking = StereoPacking.TopBottom);
                    break;
                case StereoPackingMode.Horizontal:
                    _applyToMeshes.ForEach(a => a.OverrideStereoPacking = StereoPacking.LeftRight);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }

            _stereoPackingMode = mode;
        }

        public override StereoPackingMode GetPackingMode()
        {
            return _stereoPackingMode;
        }

        public override string OpenedPath {
            get {
                return _mediaPlayer.MediaReference.MediaPath?.Path;
            }
        }

        public override bool IsSeeking {
            get {
                return _mediaPlayer.Control?.IsSeeking() ?? false;
            }
        }

        public override void Initialize(Renderer[] targetRenderers)
        {
            _applyToMeshes = new List<ApplyToMesh>();

            // プレーヤーを作る
            _mediaPlayer = gameObject.AddComponent<MediaPlayer>();
            // AutoOpen and AutoStart are off so nothing loads or plays until OpenMedia is called;
            // Android decoding uses the platform MediaPlayer API with the fast OES path on, which
            // SetOESSupported can change later.
            _mediaPlayer.PlatformOptionsAndroid.videoApi = VideoApi.MediaPlayer;
            _mediaPlayer.AutoOpen = false;
            _mediaPlayer.AutoStart = false;
            _mediaPlayer.Events.AddListener(OnEvented);
            _mediaPlayer.PlatformOptionsAndroid.useFastOesPath = true;

            // レンダラーにメディアを設定する
            foreach (var targetRenderer in targetRenderers)
            {
                var applyToMesh = gameObject.AddComponent<ApplyToMesh>();
                applyToMesh.MeshRenderer = targetRenderer;
                applyToMesh.Player = _mediaPlayer;

                // Automatic stereo detection is off so packing is decided only by SetPackingMode.
                applyToMesh.AutomaticStereoPacking = false;
                applyToMesh.OverrideStereoPacking = StereoPacking.None;
                
                _applyToMeshes.Add(applyToMesh);
            }
        }

        /// <summary>
        /// Not part of VideoPlayerBase, so callers need this concrete type to reach it.
        /// </summary>
        public void SetOESSupported(bool active)
        {
            _mediaPlayer.PlatformOptionsAndroid.useFastOesPath = active;
        }

        private void OnEvented(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
        {
            if(eventType == MediaPlayerEvent.EventType.FinishedPlaying && !_onCompleteInvoked)
            {
                InvokeFinished();
                _onCompleteInvoked = true;
            }

            // Raised on each first-frame event, so every opened media produces its own Loaded.
            if(eventType == MediaPlayerEvent.EventType.FirstFrameReady)
            {
                InvokeLoaded();
            }
        }
        
        public override void OpenMedia(string url, bool autostart)
        {
            // The url is treated as an absolute path or URL; the finished flag is cleared so the
            // new media can raise Finished.
            _mediaPlayer.OpenMedia(MediaPathType.AbsolutePathOrURL, url, autostart);
            _onCompleteInvoked = false;
        }

        public override void Seek(double seekTime)
        {
            _mediaPlayer.Control?.Seek(seekTime);
        }
        
        public override void CloseMedia()
        {
            _mediaPlayer.CloseMedia();
            // Unloaded is raised whether or not media was open.
            InvokeUnloaded();
        }

        public override void Play()
        {
            // Cleared so that replaying after the end can raise Finished again.
            _onCompleteInvoked = false;
            _mediaPlayer.Control?.Play();
        }

        public override void Pause()
        {
            _mediaPlayer.Control?.Pause();
        }

        public override void Stop()
        {
            _mediaPlayer.Control?.Stop();
        }

        protected override void Deinitialize()
        {
            // Called from the base OnDestroy; removing the listener first stops OnEvented from
            // being called while the MediaPlayer component is destroyed.
            _mediaPlayer.Events.RemoveListener(OnEvented);
            Destroy(_mediaPlayer);
        }
    }
}
