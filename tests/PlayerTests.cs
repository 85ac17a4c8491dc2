/*
 * Drives each player the library builds through the stub engine, one 0.1 s frame at a time, and
 * checks what a caller sees against the committed two-second, 32x16 clip. Each test gets a fresh
 * Screen object with two renderers. Create sets the static device model and then builds a player,
 * whose object the first test expects to be parented under Screen, and counts its Loaded, Finished
 * and Unloaded events. Open adds one frame so the clip is loaded. Dispose destroys Screen, and
 * with it the player objects under it, so no live object is left to receive the next test's
 * frames.
 */
using System;
using System.IO;
using System.Linq;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

// The engine's frames and device model are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoPlayerLibrary.Tests
{
    /// <summary>
    /// One test a job of the library, each player made as a caller makes it, on the committed clip.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// The model picks the engine: this one gives an AVProVideoPlayer and ViveFocus gives the
        /// UnityVideoPlayer fallback, as the first test asserts.
        /// </summary>
        private const string AnyDevice = "Pixel 8";
        private const string ViveFocus = "HTC Vive Focus";
        /// <summary>
        /// Made absolute because OpenedPath is compared with it, and the test expects the path back
        /// exactly as it was passed.
        /// </summary>
        private static readonly string ClipPath = Path.GetFullPath("clip.mp4");

        private readonly GameObject _target = new GameObject("Screen");
        private readonly Renderer[] _renderers;
        private int _loaded, _finished, _unloaded;

        public PlayerTests()
        {
            // Two renderers, so that per-renderer wiring is checked on more than one mesh.
            _renderers = new[] { _target.AddComponent<Renderer>(), _target.AddComponent<Renderer>() };
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_target);
        }

        private VideoPlayerBase Create(string deviceModel)
        {
            // Set before InitializePlayer, because the engine is chosen while the player is being
            // built.
            SystemInfo.deviceModel = deviceModel;
            var player = VideoPlayerHelper.InitializePlayer(_target, _renderers);
            player.Loaded += () => _loaded++;
            player.Finished += () => _finished++;
            player.Unloaded += () => _unloaded++;
            return player;
        }

        private VideoPlayerBase Open(string deviceModel, bool autostart = true)
        {
            var player = Create(deviceModel);
            player.OpenMedia(ClipPath, autostart);
            // The stubs finish opening only on an engine frame. With autostart, playback begins on
            // that frame but the clock does not move yet, so CurrentTime is still 0 afterwards.
            Frames(1);
            return player;
        }

        private static void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                // At 0.1 s a frame, 20 frames run the clip to its end.
                Engine.Frame(0.1f);
            }
        }

        private static MediaPlayer MediaPlayerOf(VideoPlayerBase player)
        {
            // Single also checks that exactly one MediaPlayer was added.
            return player.gameObject.GetComponents<MediaPlayer>().Single();
        }

        [Fact]
        public void PicksTheEngineByDeviceModelAndSetsItUp()
        {
            var avPro = Create(AnyDevice);
            Assert.IsType<AVProVideoPlayer>(avPro);
            Assert.Equal("MediaPlayer", avPro.gameObject.name);
            Assert.Same(_target.transform, avPro.transform.parent);
            var meshes = avPro.gameObject.GetComponents<ApplyToMesh>();
            Assert.Equal(_renderers, meshes.Select(m => m.MeshRenderer));
            Assert.All(meshes, m => Assert.Same(MediaPlayerOf(avPro), m.Player));
            Assert.All(meshes, m => Assert.False(m.AutomaticStereoPacking));
            Assert.All(meshes, m => Assert.Equal(StereoPacking.None, m.OverrideStereoPacking));

            // Enabled beforehand so that the assertions below show the fallback clears both
            // keywords when it is created.
            _renderers[0].material.EnableKeyword("STEREO_TOP_BOTTOM");
            _renderers[0].material.EnableKeyword("STEREO_LEFT_RIGHT");
            var fallback = Create(ViveFocus);
            Assert.IsType<UnityVideoPlayer>(fallback);
            Assert.Same(_renderers[0], fallback.gameObject.GetComponents<VideoPlayer>().Single().targetMaterialRenderer);
            Assert.False(_renderers[0].material.IsKeywordEnabled("STEREO_TOP_BOTTOM"));
            Assert.False(_renderers[0].material.IsKeywordEnabled("STEREO_LEFT_RIGHT"));
        }

        [Theory]
        [InlineData(AnyDevice)]
        [InlineData(ViveFocus)]
        public void OpensAClipWithoutPlayingItAndFailsOnAMissingPath(string deviceModel)
        {
            var player = Create(deviceModel);
            player.OpenMedia(ClipPath, false);
            // Nothing is raised before the first frame, since the stubs load only in Update.
            Assert.Equal(0, _loaded);
            // Three frames, yet Loaded is raised once, not once a frame.
            Frames(3);
            Assert.Equal(1, _loaded);
            Assert.True(player.MediaOpened);
            Assert.True(player.CanPlay);
            Assert.Equal(ClipPath, player.OpenedPath);
            // Precision 1 allows 1.95 to 2.05 s.
            Assert.Equal(2.0, player.Duration, 1);
            Assert.Equal((32u, 16u), (player.VideoWidth, player.VideoHeight));
            Assert.False(player.IsPlaying);
            Assert.Equal(0.0, player.CurrentTime);

            // A path that can't be read raises no further Loaded and leaves the player closed,
            // even though a clip was open before.
            player.OpenMedia(Path.GetFullPath("missing.mp4"), true);
            Frames(3);
            Assert.Equal(1, _loaded);
            Assert.False(player.MediaOpened);
        }

        [Theory]
        [InlineData(AnyDevice)]
        [InlineData(ViveFocus)]
        public void PlayPauseSeekRateAndStopMoveThePlayback(string deviceModel)
        {
            var player = Open(deviceModel);
            Frames(5);
            Assert.True(player.IsPlaying);
            // After Open the clock is at 0, and 5 frames × 0.1 s give 0.5.
            Assert.Equal(0.5, player.CurrentTime, 3);

            player.Pause();
            // Seeking while paused: the AVPro stub applies the seek on the next frame, and a
            // paused clock does not advance, so it stays at 1.0.
            player.Seek(1.0);
            Frames(2);
            Assert.True(player.IsPaused);
            Assert.False(player.IsPlaying);
            Assert.Equal(1.0, player.CurrentTime, 3);

            player.PlaybackRate = 2;
            player.Play();
            Frames(1);
            Assert.False(player.IsPaused);
            // At rate 2, one frame moves the clock 0.1 × 2 = 0.2 s, from 1.0 to 1.2.
            Assert.Equal(1.2, player.CurrentTime, 3);

            player.Stop();
            Assert.False(player.IsPlaying);
            Assert.False(player.IsPaused);
        }

        [Theory]
        [InlineData(AnyDevice)]
        [InlineData(ViveFocus)]
        public void FinishesAtTheEndAgainAfterPlayAndLoopsWhenLooped(string deviceModel)
        {
            var player = Open(deviceModel);
            // 25 frames are 2.5 s, which passes the 2 s end, so playback finishes once and stops
            // at the end.
            Frames(25);
            Assert.Equal(1, _finished);
            Assert.False(player.IsPlaying);

            // Play from the end starts again at 0, so another 25 frames finish a second time.
            player.Play();
            Frames(25);
            Assert.Equal(2, _finished);

            player.IsLooped = true;
            player.Play();
            // Starting again from 0, the clock wraps to 0 after about 20 frames and then runs
            // about 5 more, ending near 0.5 and still playing.
            Frames(25);
            Assert.True(player.IsPlaying);
            Assert.InRange(player.CurrentTime, 0.0, 1.0);
        }

        [Fact]
        public void AVProRaisesFinishedOncePerOpenOrPlay()
        {
            var player = Open(AnyDevice);
            var mediaPlayer = MediaPlayerOf(player);
            Frames(25);
            // A second FinishedPlaying after the clip has already ended is not passed on, so the
            // count stays at 1.
            mediaPlayer.Events.Invoke(mediaPlayer, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            Assert.Equal(1, _finished);

            player.Play();
            // Play re-arms Finished, so the next FinishedPlaying counts.
            mediaPlayer.Events.Invoke(mediaPlayer, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            Assert.Equal(2, _finished);

            // Opening media again re-arms Finished as well.
            player.OpenMedia(ClipPath, false);
            mediaPlayer.Events.Invoke(mediaPlayer, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            Assert.Equal(3, _finished);
        }

        [Fact]
        public void VolumeAndMuteReachTheEngine()
        {
            var avPro = Create(AnyDevice);
            avPro.Volume = 0.5f;
            avPro.AudioMuted = true;
            Assert.Equal(0.5f, MediaPlayerOf(avPro).AudioVolume);
            Assert.True(MediaPlayerOf(avPro).AudioMuted);

            var fallback = Create(ViveFocus);
            var videoPlayer = fallback.gameObject.GetComponents<VideoPlayer>().Single();
            fallback.Volume = 0.75f;
            fallback.AudioMuted = true;
            // Volume and mute are set before any clip is loaded; after the load frame, the test
            // expects audio track 0 to carry them.
            fallback.OpenMedia(ClipPath, true);
            Frames(1);
            Assert.Equal(0.75f, videoPlayer.GetDirectAudioVolume(0));
            Assert.True(videoPlayer.GetDirectAudioMute(0));

            // Once loaded, each change reaches track 0 at once, with no frame in between.
            fallback.AudioMuted = false;
            Assert.False(videoPlayer.GetDirectAudioMute(0));
            fallback.Volume = 0.25f;
            fallback.AudioMuted = true;
            Assert.Equal(0.25f, videoPlayer.GetDirectAudioVolume(0));
            Assert.True(videoPlayer.GetDirectAudioMute(0));
        }

        [Fact]
        public void AVProPackingDrivesEveryMeshAndKeepsItsModeOnABadOne()
        {
            var player = Create(AnyDevice);
            var meshes = player.gameObject.GetComponents<ApplyToMesh>();
            player.SetPackingMode(StereoPackingMode.Vertical);
            Assert.All(meshes, m => Assert.Equal(StereoPacking.TopBottom, m.OverrideStereoPacking));
            player.SetPackingMode(StereoPackingMode.Horizontal);
            Assert.All(meshes, m => Assert.Equal(StereoPacking.LeftRight, m.OverrideStereoPacking));

            // For AVPro, an out-of-range mode throws and the mode set before is kept.
            Assert.Throws<ArgumentOutOfRangeException>(() => player.SetPackingMode((StereoPackingMode) 7));
            Assert.Equal(StereoPackingMode.Horizontal, player.GetPackingMode());
        }

        [Fact]
        public void FallbackPackingSetsTheKeywordsAndKeepsABadMode()
        {
            var player = Create(ViveFocus);
            var material = _renderers[0].material;
            player.SetPackingMode(StereoPackingMode.Vertical);
            Assert.True(material.IsKeywordEnabled("STEREO_TOP_BOTTOM"));
            Assert.False(material.IsKeywordEnabled("STEREO_LEFT_RIGHT"));
            player.SetPackingMode(StereoPackingMode.Horizontal);
            Assert.False(material.IsKeywordEnabled("STEREO_TOP_BOTTOM"));
            Assert.True(material.IsKeywordEnabled("STEREO_LEFT_RIGHT"));
            // None clears the left-right keyword that Horizontal had set.
            player.SetPackingMode(StereoPackingMode.None);
            Assert.False(material.IsKeywordEnabled("STEREO_LEFT_RIGHT"));
            Assert.Equal(StereoPackingMode.None, player.GetPackingMode());

            Assert.Throws<ArgumentOutOfRangeException>(() => player.SetPackingMode((StereoPackingMode) 7));
            // Unlike AVPro, the fallback reports the out-of-range mode after throwing, and the
            // test expects this.
            Assert.Equal((StereoPackingMode) 7, player.GetPackingMode());
        }

        [Theory]
        [InlineData(AnyDevice)]
        [InlineData(ViveFocus)]
        public void CloseMediaUnloads(string deviceModel)
        {
            var player = Open(deviceModel);
            // Unloaded is raised within CloseMedia itself, with no frame needed.
            player.CloseMedia();
            Assert.Equal(1, _unloaded);
            Assert.False(player.MediaOpened);
        }

        [Fact]
        public void DestroyingThePlayerTearsItsEngineDown()
        {
            var avPro = Create(AnyDevice);
            var mediaPlayer = MediaPlayerOf(avPro);
            // Destroying the player component removes its MediaPlayer too. A FinishedPlaying
            // raised by hand afterwards must not reach Finished.
            UnityEngine.Object.Destroy(avPro);
            Assert.False(mediaPlayer);
            mediaPlayer.Events.Invoke(mediaPlayer, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            Assert.Equal(0, _finished);

            var fallback = Create(ViveFocus);
            UnityEngine.Object.Destroy(fallback);
            // Only the player's own object is destroyed, and the Screen object it sits under stays
            // alive.
            Assert.False(fallback.gameObject);
            Assert.True(_target);
        }

        [Fact]
        public void SetOESSupportedSwitchesTheAndroidFastPath()
        {
            var player = (AVProVideoPlayer) Create(AnyDevice);
            var options = MediaPlayerOf(player).PlatformOptionsAndroid;
            // The Android fast OES path starts on for a new AVPro player.
            Assert.True(options.useFastOesPath);
            player.SetOESSupported(false);
            Assert.False(options.useFastOesPath);
        }
    }
}
