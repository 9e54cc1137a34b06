// Stands in for UnityEngine.Video.VideoPlayer: playback time runs with the frame clock (unscaled); at the end of the video it stops (or loops) and raises loopPointReached. Nothing is decoded.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        /// Stand-in: the length in seconds of any video played from a url (there is no file to read it from).
        public static double urlVideoLength = 2.0;

        VideoClip m_clip;
        string m_url;
        readonly Dictionary<ushort, bool> m_trackEnabled = new Dictionary<ushort, bool>(), m_directMute = new Dictionary<ushort, bool>();
        readonly Dictionary<ushort, AudioSource> m_targets = new Dictionary<ushort, AudioSource>();

        public VideoSource source;
        public bool playOnAwake = true;
        public bool isLooping;
        public float playbackSpeed = 1f;

        public event EventHandler loopPointReached, prepareCompleted, started;

        public VideoClip clip { get => m_clip; set { m_clip = value; source = VideoSource.VideoClip; isPrepared = false; } }
        public string url { get => m_url; set { m_url = value; source = VideoSource.Url; isPrepared = false; } }

        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public double time { get; set; }
        public double length => source == VideoSource.VideoClip ? (m_clip != null ? m_clip.length : 0.0) : urlVideoLength;
        public float frameRate => source == VideoSource.VideoClip && m_clip != null ? (float)m_clip.frameRate : 30f;
        public ulong frameCount => (ulong)(length * frameRate);

        public void Prepare()
        {
            if (isPrepared) return;
            // Preparation finishes at once and prepareCompleted is raised inside this call, while
            // Unity prepares in the background and raises it on a later frame.
            isPrepared = true;
            Raise(prepareCompleted);
        }
        public void Play()
        {
            s_awoken.AddOrUpdate(this, null);
            Prepare();
            if (isPlaying) return;
            bool fresh = !isPaused;
            isPlaying = true; isPaused = false;
            if (fresh) Raise(started);
        }
        public void Pause() { if (isPlaying || isPrepared) { isPlaying = false; isPaused = true; } }
        public void Stop() { s_awoken.AddOrUpdate(this, null); isPlaying = isPaused = isPrepared = false; time = 0; }

        /// <summary>
        /// These three calls only store the settings; no audio is played.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) => m_trackEnabled[trackIndex] = enabled;
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_directMute[trackIndex] = mute;
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_targets[trackIndex] = source;

        void Raise(EventHandler h)
        {
            try { h?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Each frame: live players not yet seen start if playOnAwake; playing ones advance and finish at the end of the video.
        static readonly ConditionalWeakTable<VideoPlayer, object> s_awoken = new ConditionalWeakTable<VideoPlayer, object>();
        static VideoPlayer() { Engine.FrameStarted += Tick; }
        static void Tick()
        {
            foreach (var v in Object.FindObjectsOfType<VideoPlayer>())
            {
                if (!s_awoken.TryGetValue(v, out _)) { s_awoken.AddOrUpdate(v, null); if (v.playOnAwake && v.enabled) v.Play(); }
                if (!v.isPlaying || !v.enabled) continue;
                v.time += Time.unscaledDeltaTime * v.playbackSpeed;
                if (v.time < v.length) continue;
                if (v.isLooping) v.time = v.length > 0 ? v.time % v.length : 0;
                else { v.isPlaying = false; v.time = v.length; }
                v.Raise(v.loopPointReached);
            }
        }
    }
}
