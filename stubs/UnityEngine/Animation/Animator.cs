// Stands in for UnityEngine.Animator: records parameters, triggers, speed and the current state; state time runs with the frame clock (no clips are played, no events fire).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal string m_name;
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => name == m_name || (m_name != null && name.EndsWith("." + m_name));
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // Parameters are kept outside the fields, so a copy made by Instantiate starts with its own (as the engine rebinds copies).
        static readonly ConditionalWeakTable<Animator, Dictionary<string, object>> s_params = new ConditionalWeakTable<Animator, Dictionary<string, object>>();
        Dictionary<string, object> m_params => s_params.GetValue(this, _ => new Dictionary<string, object>());
        RuntimeAnimatorController m_controller;
        string m_state;
        float m_stateTime, m_lastSample = float.NaN, m_speed = 1f;

        public bool applyRootMotion;
        public AnimatorUpdateMode updateMode;

        public RuntimeAnimatorController runtimeAnimatorController { get => m_controller; set { m_controller = value; Rebind(); } }

        public float speed { get { Sample(); return m_speed; } set { Sample(); m_speed = value; } }

        // Brings the state time up to now: it advances by elapsed time times speed while the animator is enabled and active.
        void Sample()
        {
            float now = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;
            if (!float.IsNaN(m_lastSample) && enabled && gameObject != null && gameObject.activeInHierarchy) m_stateTime += (now - m_lastSample) * m_speed;
            m_lastSample = now;
        }

        /// Advances the current state by deltaTime (times speed), as a manual update does.
        public void Update(float deltaTime) { Sample(); m_stateTime += deltaTime * m_speed; }

        public void Rebind() { m_params.Clear(); m_state = null; m_stateTime = 0f; m_lastSample = float.NaN; }

        AnimationClip[] Clips => m_controller != null ? m_controller.animationClips : new AnimationClip[0];
        string StateName => m_state ?? Clips.FirstOrDefault()?.name ?? "";
        AnimationClip StateClip => Clips.FirstOrDefault(c => c != null && c.name == StateName);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Sample();
            bool same = stateName == StateName;
            m_state = stateName;
            if (!float.IsNegativeInfinity(normalizedTime)) m_stateTime = normalizedTime * (StateClip?.length ?? 1f);
            else if (!same) m_stateTime = 0f;
        }

        // Without a controller the engine reports an empty (all-zero) state; a state without a clip lasts 1 s.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sample();
            if (m_controller == null) return default;
            var clip = StateClip;
            float len = clip != null ? clip.length : 1f;
            return new AnimatorStateInfo { m_name = StateName, length = len, normalizedTime = len > 0f ? m_stateTime / len : 0f };
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = StateClip;
            return clip != null ? new[] { new AnimatorClipInfo { clip = clip, weight = 1f } } : new AnimatorClipInfo[0];
        }

        T Get<T>(string name) => m_params.TryGetValue(name, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => m_params[name] = value;
        public bool GetBool(string name) => Get<bool>(name);
        /// Triggers stay set until ResetTrigger (there is no state graph to consume them); GetBool reads them.
        public void SetTrigger(string name) => m_params[name] = true;
        public void ResetTrigger(string name) => m_params[name] = false;
        public void SetInteger(string name, int value) => m_params[name] = value;
        public void SetFloat(string name, float value) => m_params[name] = value;
        public float GetFloat(string name) => Get<float>(name);
    }
}
