/*
 * Defines the backend-neutral player API that both adapters implement, plus three parameterless
 * events. Subclasses raise Finished, Loaded and Unloaded through the public Invoke methods.
 * Unity's OnDestroy calls Deinitialize, so destroying the component also tears down its backend.
 */
using System;
using UnityEngine;

namespace VideoPlayerLibrary
{
    public abstract class VideoPlayerBase : MonoBehaviour
    {
        public delegate void EventHandler();

        /// <summary>
        /// Raised by subclasses at end of playback, when media is loaded, and on CloseMedia.
        /// </summary>
        public event EventHandler  Finished;
        public event EventHandler Loaded;
        public event EventHandler Unloaded;

        public abstract float Volume { get; set; }
        public abstract bool AudioMuted { get; set; }
        public abstract bool IsLooped { get; set; }
        public abstract bool IsPlaying { get; }
        public abstract bool IsPaused { get; }
        public abstract bool IsBuffering { get; }
        public abstract double Duration { get; }
        public abstract double CurrentTime { get; }
        public abstract bool MediaOpened { get; }
        public abstract float PlaybackRate { get; set; }
        public abstract uint VideoWidth { get; }
        public abstract uint VideoHeight { get; }
        public abstract bool CanPlay { get; }
        public abstract void SetPackingMode(StereoPackingMode mode);
        public abstract StereoPackingMode GetPackingMode();
        public abstract string OpenedPath { get; }
        public abstract bool IsSeeking { get; }

        /// <summary>
        /// Must be called before any other member; the adapters create their backend here.
        /// </summary>
        public abstract void Initialize(Renderer[] targetRenderers);
        public abstract void OpenMedia(string url, bool autostart);
        public abstract void Seek(double seekTime);
        public abstract void CloseMedia();
        public abstract void Play();
        public abstract void Pause();
        public abstract void Stop();
        protected abstract void Deinitialize();

        public void InvokeFinished()
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            Finished?.Invoke();
        }
        
        public void InvokeLoaded()
        {
            Loaded?.Invoke();
        }

        public void InvokeUnloaded()
        {
            Unloaded?.Invoke();
        }

        private void OnDestroy()
        {
            // Runs when this component or its GameObject is destroyed.
            Deinitialize();
        }
    }
}
