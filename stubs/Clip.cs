// Stand-in piece shared by the VideoPlayer and MediaPlayer stand-ins: a clip read with
// TagLibSharp and its playback clock, moved by engine frames. No pixels are decoded.
using System;
using System.Linq;

namespace Stubs
{
    internal class Clip
    {
        public double Length { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int AudioTracks { get; private set; }
        public double Time { get; set; }
        public bool Playing { get; private set; }
        public bool Paused { get; private set; }

        /// <summary>
        /// Reads the clip at path; null where it can't be read.
        /// </summary>
        public static Clip Read(string path)
        {
            try
            {
                using (var file = TagLib.File.Create(path))
                {
                    var properties = file.Properties;
                    return new Clip
                    {
                        Length = properties.Duration.TotalSeconds,
                        Width = properties.VideoWidth,
                        Height = properties.VideoHeight,
                        AudioTracks = properties.Codecs.OfType<TagLib.IAudioCodec>().Count()
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Plays on from the current time, or from 0 at the end.
        /// </summary>
        public void Play()
        {
            if (Time >= Length)
            {
                Time = 0;
            }

            Playing = true;
            Paused = false;
        }

        public void Pause()
        {
            Playing = false;
            Paused = true;
        }

        public void Stop()
        {
            Playing = false;
            Paused = false;
        }

        /// <summary>
        /// Moves the clock by one engine frame at the rate; true where it reaches the end, where it
        /// wraps to 0 when looping and stops otherwise.
        /// </summary>
        public bool Advance(float rate, bool loop)
        {
            if (!Playing)
            {
                return false;
            }

            Time += UnityEngine.Time.deltaTime * rate;
            if (Time < Length)
            {
                return false;
            }

            Time = loop ? 0 : Length;
            Playing = loop;
            return true;
        }
    }
}
