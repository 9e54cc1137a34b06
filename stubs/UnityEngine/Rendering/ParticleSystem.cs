// Stands in for UnityEngine.ParticleSystem: records play state and module settings; a played system is alive for main.duration (unless looping), then stops. No particles are simulated.
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax;
            public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = constant = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public MinMaxGradient(Color color) { this.color = colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = color = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // The module structs write straight through to their system, as the engine's do.
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.m_duration; set => ps.m_duration = value; }
            public bool loop { get => ps.m_loop; set => ps.m_loop = value; }
            public bool playOnAwake { get => ps.m_playOnAwake; set => ps.m_playOnAwake = value; }
            public MinMaxGradient startColor { get => ps.m_startColor; set => ps.m_startColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_emission; set => ps.m_emission = value; }
        }

        float m_duration = 5f, m_simulationSpeed = 1f;
        bool m_loop = true, m_playOnAwake = true, m_unscaled, m_emission = true;
        int m_maxParticles = 1000;
        MinMaxGradient m_startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        MinMaxCurve m_startLifetime = 5f, m_startSpeed = 5f, m_startSize = 1f, m_startDelay = 0f, m_rate = 10f;

        bool m_playing, m_paused;
        float m_start, m_pausedAt;

        public MainModule main => new MainModule(this);

        float Now => m_unscaled ? Time.unscaledTime : Time.time;
        float Elapsed => (m_paused ? m_pausedAt : Now - m_start) * m_simulationSpeed;
        /// <summary>
        /// A non-looping system stops running once its duration plus the start delay has passed.
        /// Unity keeps it alive until the last particle's lifetime has also ended.
        /// </summary>
        bool Running => Wake() && m_playing && (m_loop || Elapsed < m_duration + m_startDelay.constant);

        public bool isPlaying => Running && !m_paused;
        public bool isPaused => Running && m_paused;
        public float time => Running ? (m_loop && m_duration > 0f ? Elapsed % m_duration : Elapsed) : 0f;
        public bool IsAlive(bool withChildren = true) => Systems(withChildren).Any(p => p.Running);

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren))
            {
                s_awoken.AddOrUpdate(p, null);
                if (p.m_paused && p.Running) { p.m_paused = false; p.m_start = p.Now - p.m_pausedAt; }
                else if (!p.Running) { p.m_playing = true; p.m_paused = false; p.m_start = p.Now; }
            }
        }
        /// <summary>
        /// stopBehavior is ignored, and every system stops at once. In Unity, StopEmitting leaves
        /// existing particles alive, so IsAlive stays true until they die.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Systems(withChildren)) { s_awoken.AddOrUpdate(p, null); p.m_playing = p.m_paused = false; }
        }
        public void Pause(bool withChildren = true)
        {
            foreach (var p in Systems(withChildren)) if (p.Running && !p.m_paused) { p.m_pausedAt = p.Now - p.m_start; p.m_paused = true; }
        }
        public void Clear(bool withChildren = true) { }

        // Play on awake: each live system not yet seen starts playing at the next frame start (or first query) if main.playOnAwake.
        static readonly ConditionalWeakTable<ParticleSystem, object> s_awoken = new ConditionalWeakTable<ParticleSystem, object>();
        static ParticleSystem() { Engine.FrameStarted += AwakeNew; }
        static void AwakeNew() { foreach (var p in Object.FindObjectsOfType<ParticleSystem>()) p.Wake(); }
        // Also runs on any state query, so a system made live this frame already counts as playing.
        bool Wake()
        {
            if (!s_awoken.TryGetValue(this, out _) && gameObject != null && gameObject.scene.isLoaded && gameObject.activeInHierarchy)
            {
                s_awoken.AddOrUpdate(this, null);
                m_playing = m_paused = false;
                if (m_playOnAwake) Play(false);
            }
            return true;
        }
    }
}
