/*
 * Creates a child GameObject under the target, attaches the backend suited to the current device,
 * and initializes it with the given renderers so the returned player is ready for OpenMedia.
 */
using System;
using System.Linq;
using UnityEngine;

namespace VideoPlayerLibrary
{
    public static class VideoPlayerHelper
    {
        public static bool IsSupportAVProVideo()
        {
            // Exact, case-sensitive match of SystemInfo.deviceModel against the list; listed
            // models get Unity's VideoPlayer instead of AVPro.
            return !_notSupportedAVProVideo.Contains(SystemInfo.deviceModel);
        }

        private static string[] _notSupportedAVProVideo = new[]
        {
            "HTC Vive Focus"
        };

        public static VideoPlayerBase InitializePlayer(GameObject targetGameObject, Renderer[] targetRenderers)
        {
            var go = new GameObject("MediaPlayer");
            go.transform.parent = targetGameObject.transform;

            VideoPlayerBase resultPlayer;

            // HTC Viveの場合はAVProVideoがうまく動かないので
            if (!IsSupportAVProVideo())
            {
                resultPlayer = go.AddComponent<UnityVideoPlayer>();
            }
            else
            {
                resultPlayer = go.AddComponent<AVProVideoPlayer>();
            }
            
            resultPlayer.Initialize(targetRenderers);
            return resultPlayer;
        }
    }
}
