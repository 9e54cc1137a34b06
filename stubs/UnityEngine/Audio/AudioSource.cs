// Stands in for UnityEngine.AudioSource: records what it would play; a clip counts as playing for its length (pitch-scaled, unscaled time) unless looped.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;
        public int priority = 128;

        bool m_playing, m_paused;
        float m_start, m_pausedAt, m_oneShotEnd = float.NegativeInfinity;

        // Kept outside the fields so that a copy made by Instantiate starts its own record.
        static readonly ConditionalWeakTable<AudioSource, List<AudioClip>> s_played = new ConditionalWeakTable<AudioSource, List<AudioClip>>();
        /// Stand-in record: every clip this source started (Play and PlayOneShot), oldest first.
        public List<AudioClip> playedClips => s_played.GetValue(this, _ => new List<AudioClip>());

        static float Now => Time.unscaledTime;
        float Duration => clip == null ? 0f : clip.length / System.Math.Max(System.Math.Abs(pitch), 1e-6f);
        float Elapsed => m_paused ? m_pausedAt : Now - m_start;

        public bool isPlaying => (m_playing && !m_paused && (loop || Elapsed < Duration)) || Now < m_oneShotEnd;

        public float time
        {
            get { if (!m_playing || clip == null) return 0f; float e = Elapsed * System.Math.Abs(pitch); return loop && clip.length > 0f ? e % clip.length : System.Math.Min(e, clip.length); }
            set { float e = value / System.Math.Max(System.Math.Abs(pitch), 1e-6f); if (m_paused) m_pausedAt = e; else m_start = Now - e; }
        }

        public void Play()
        {
            s_awoken.AddOrUpdate(this, null);
            if (clip == null) return;
            playedClips.Add(clip);
            m_playing = true; m_paused = false; m_start = Now;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            playedClips.Add(clip);
            m_oneShotEnd = System.Math.Max(m_oneShotEnd, Now + clip.length / System.Math.Max(System.Math.Abs(pitch), 1e-6f));
        }
        public void Stop() { s_awoken.AddOrUpdate(this, null); m_playing = m_paused = false; m_oneShotEnd = float.NegativeInfinity; }
        public void Pause() { if (m_playing && !m_paused) { m_pausedAt = Elapsed; m_paused = true; } }
        public void UnPause() { if (m_paused) { m_paused = false; m_start = Now - m_pausedAt; } }

        // Play on awake: each live source not yet seen plays its clip at the next frame start if playOnAwake.
        static readonly ConditionalWeakTable<AudioSource, object> s_awoken = new ConditionalWeakTable<AudioSource, object>();
        static AudioSource()
        {
            Engine.FrameStarted += () =>
            {
                foreach (var s in Object.FindObjectsOfType<AudioSource>())
                    if (s.enabled && !s_awoken.TryGetValue(s, out _)) { s_awoken.AddOrUpdate(s, null); s.Stop(); if (s.playOnAwake) s.Play(); }
            };
            Engine.Resetting += () => { AudioListener.volume = 1f; AudioListener.pause = false; };
        }

    }
}
