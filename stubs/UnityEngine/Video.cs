// Plain stand-in for the video package: a player that finds its file, reports prepared or an error,
// and reaches its loop point after the video's length. Nothing is decoded or shown.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public VideoSource source;
        public string url = "";
        public VideoRenderMode renderMode;
        public Camera targetCamera;

        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;
        public event EventHandler loopPointReached;

        private bool preparing;
        private double playStarted = -1;

        private bool isPrepared;

        /// <summary>A blank placeholder file holds no frames, so its length is zero.</summary>
        public double length { get; private set; }

        private string FilePath => url.StartsWith("file://") ? url.Substring("file://".Length) : url;

        public void Prepare() => preparing = true;

        public void Play()
        {
            if (!isPrepared) Prepare();
            playStarted = Time.unscaledTimeAsDouble;
        }

        internal void Tick()
        {
            if (preparing)
            {
                preparing = false;
                if (!File.Exists(FilePath))
                {
                    playStarted = -1;
                    errorReceived?.Invoke(this, "Cannot read file " + url);
                    return;
                }
                length = 0;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (playStarted < 0) return;
            }
            if (isPrepared && playStarted >= 0 && Time.unscaledTimeAsDouble - playStarted >= length)
            {
                playStarted = -1;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
