// The library's start: a short example that does the host's part. It poses as a device, plays a
// clip through VideoPlayerHelper.InitializePlayer and steps engine frames until the clip ends.
// Usage: dotnet run --project example -- <clip path> [device model]
using System;
using UnityEngine;

namespace VideoPlayerLibrary.Example
{
    public static class Program
    {
        private const float FrameLength = 1 / 30f;

        public static void Main(string[] args)
        {
            if (args.Length > 1)
            {
                SystemInfo.deviceModel = args[1];
            }

            var screen = new GameObject("Screen");
            var player = VideoPlayerHelper.InitializePlayer(screen, new[] { screen.AddComponent<Renderer>() });
            var finished = false;
            player.Loaded += () => Report("Loaded", player);
            player.Finished += () =>
            {
                finished = true;
                Report("Finished", player);
            };
            player.Unloaded += () => Report("Unloaded", player);

            player.OpenMedia(args[0], true);
            // Bounded one second past the clip's length, which reads 0 while nothing is loaded.
            for (var time = 0f; !finished && time < player.Duration + 1; time += FrameLength)
            {
                Engine.Frame(FrameLength);
            }

            player.CloseMedia();
            UnityEngine.Object.Destroy(screen);
        }

        private static void Report(string what, VideoPlayerBase player)
        {
            Console.WriteLine($"{what}: {player.GetType().Name} {player.OpenedPath} duration {player.Duration:0.00} s, " +
                              $"{player.VideoWidth}x{player.VideoHeight}, at {player.CurrentTime:0.00} s");
        }
    }
}
