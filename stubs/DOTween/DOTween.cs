// Stands in for DOTween: tweens and sequences stepped by the engine stand-in's frame loop, with eases, loops, delays and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// There are no Flash, InFlash, OutFlash or InOutFlash members, which DOTween's Ease has.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }
    public enum LoopType { Restart, Yoyo, Incremental }
    public delegate void TweenCallback();

    public static class DOTween
    {
        static readonly List<Tween> s_active = new List<Tween>();
        static bool s_hooked;

        public static Sequence Sequence() { var s = new Sequence(); Add(s); return s; }

        internal static void Add(Tween t)
        {
            if (!s_hooked)
            {
                s_hooked = true;
                Engine.FrameStarted += Update;
                Engine.Resetting += () => { foreach (var x in s_active) x.active = false; s_active.Clear(); };
            }
            s_active.Add(t);
        }
        internal static void Remove(Tween t) => s_active.Remove(t);

        static void Update()
        {
            foreach (var t in s_active.ToArray())
            {
                if (!t.active) continue;
                if (t.TargetDestroyed()) { t.Kill(); continue; }
                try { t.Advance(t.isUnscaled ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); t.Kill(); }
            }
        }
    }

    public abstract class Tween
    {
        internal bool active = true, playing = true, started, isComplete, autoKill = true, isUnscaled;
        internal float duration, delay, delayLeft, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal Sequence parent;
        internal TweenCallback onStart, onUpdate, onComplete, onKill;
        public object target { get; internal set; }

        internal float Total => parent != null && loops < 0 ? duration : loops < 0 ? float.PositiveInfinity : duration * loops;
        internal float FullDuration => delay + Total;

        internal virtual bool TargetDestroyed() => target is UnityEngine.Object o && !o;
        internal virtual void Startup() { }
        /// Applies the eased fraction of one loop (Incremental adds the loop count).
        internal abstract void ApplyEased(float e);

        internal void Goto(float p)
        {
            position = p;
            int loop; float u;
            if (duration <= 0f) { loop = Math.Max(0, loops - 1); u = 1f; }
            else if (p >= Total) { loop = loops < 0 ? 0 : loops - 1; u = 1f; }
            else { loop = (int)(p / duration); u = p / duration - loop; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) u = 1f - u;
            float e = curve != null ? curve.Evaluate(u) : Easing.Evaluate(ease, u);
            ApplyEased(loopType == LoopType.Incremental ? e + loop : e);
        }

        void StartIfNeeded() { if (started) return; started = true; Startup(); onStart?.Invoke(); }

        internal void Advance(float dt)
        {
            if (!playing || isComplete) return;
            if (delayLeft > 0f) { delayLeft -= dt; if (delayLeft > 0f) return; dt = -delayLeft; delayLeft = 0f; }
            StartIfNeeded();
            Goto(Math.Min(position + dt, Total));
            onUpdate?.Invoke();
            if (position >= Total) Finish();
        }

        /// Moves a tween nested in a sequence to local time t of that sequence.
        internal void GotoNested(float t)
        {
            float p = t - delay;
            if (p < 0f) { if (started) { Goto(0f); isComplete = false; } return; }
            StartIfNeeded();
            Goto(Math.Min(p, Total));
            onUpdate?.Invoke();
            if (p < Total) isComplete = false;
            else if (!isComplete) { isComplete = true; onComplete?.Invoke(); }
        }

        void Finish()
        {
            isComplete = true;
            playing = false;
            onComplete?.Invoke();
            if (autoKill) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !isComplete) { StartIfNeeded(); Goto(loops < 0 ? duration : Total); isComplete = true; onComplete?.Invoke(); }
            active = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }

        public void Complete()
        {
            if (!active || isComplete || parent != null) return;
            StartIfNeeded();
            Goto(loops < 0 ? duration : Total);
            Finish();
        }

        /// <summary>
        /// Play and Pause return nothing here, where DOTween's return the tween so calls can be
        /// chained.
        /// </summary>
        public void Play() { if (active) playing = true; }
        public void Pause() { if (active) playing = false; }
        public void Restart(bool includeDelay = true)
        {
            if (!active) return;
            if (started) Goto(0f);
            position = 0f;
            delayLeft = includeDelay ? delay : 0f;
            isComplete = false;
            playing = true;
        }
        public bool IsActive() => active;
        public bool IsComplete() => isComplete;
    }

    public abstract class Tweener : Tween { }

    /// A tween of one value of type T from the value it has at startup to an end value.
    public sealed class TweenerCore<T> : Tweener
    {
        readonly Func<T> m_get;
        readonly Action<T> m_set;
        readonly Func<T, T, float, T> m_lerp;
        readonly T m_end;
        T m_start;

        internal TweenerCore(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target; m_get = get; m_set = set; m_end = end; this.duration = duration; m_lerp = lerp;
        }
        internal override void Startup() => m_start = m_get();
        internal override void ApplyEased(float e) => m_set(m_lerp(m_start, m_end, e));
    }

    public sealed class Sequence : Tween
    {
        sealed class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> m_items = new List<Item>();
        float m_lastStart, m_time;

        internal Sequence() { ease = Ease.Linear; }

        internal override bool TargetDestroyed() => m_items.Exists(i => i.tween != null && i.tween.TargetDestroyed());

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(m_lastStart, t);
        /// <summary>
        /// Nothing stops an insert into a sequence that has started or is nested, or of a tween
        /// already in another sequence; DOTween refuses both with an error and leaves the sequence
        /// as it was.
        /// </summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Remove(t);
            t.parent = this;
            t.playing = false;
            m_items.Add(new Item { at = atPosition, tween = t });
            m_lastStart = atPosition;
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        internal override void ApplyEased(float e)
        {
            float t = e * duration, prev = m_time;
            m_time = t;
            if (t >= prev)
            {
                foreach (var i in m_items.ToArray())
                {
                    if (t < i.at || !active) continue;
                    if (i.callback != null) { if (!i.fired) { i.fired = true; i.callback(); } }
                    else if (!(i.tween.isComplete && prev >= i.at + i.tween.FullDuration)) i.tween.GotoNested(e >= 1f ? i.tween.FullDuration : t - i.at);
                }
            }
            else
            {
                for (int k = m_items.Count - 1; k >= 0; k--)
                {
                    var i = m_items[k];
                    if (i.callback != null) { if (t < i.at) i.fired = false; }
                    else if (i.tween.started && t < i.at + i.tween.FullDuration) i.tween.GotoNested(Math.Max(t - i.at, 0f));
                }
            }
        }
    }

    static class Easing
    {
        const float Back = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            const float PI = Mathf.PI;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Mathf.Pow(1f - t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return Mathf.Pow(t, 4);
                case Ease.OutQuart: return 1f - Mathf.Pow(1f - t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return Mathf.Pow(t, 5);
                case Ease.OutQuint: return 1f - Mathf.Pow(1f - t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo: return t <= 0f ? 0f : t >= 1f ? 1f : t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc: return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2)) + 1f) / 2f;
                case Ease.InElastic: return 1f - OutElastic(1f - t);
                case Ease.OutElastic: return OutElastic(t);
                case Ease.InOutElastic: return t < 0.5f ? (1f - OutElastic(1f - 2f * t)) / 2f : (1f + OutElastic(2f * t - 1f)) / 2f;
                case Ease.InBack: return t * t * ((Back + 1f) * t - Back);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((Back + 1f) * u + Back) + 1f; }
                // The plain 1.70158 overshoot is used on both halves; DOTween, following Penner's
                // equations, scales it by 1.525 for InOutBack, so this curve overshoots less.
                case Ease.InOutBack: return t < 0.5f ? Evaluate(Ease.InBack, 2f * t) / 2f : (1f + Evaluate(Ease.OutBack, 2f * t - 1f)) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        static float InOut(float t, int pow) => t < 0.5f ? Mathf.Pow(2f * t, pow) / 2f : 1f - Mathf.Pow(2f - 2f * t, pow) / 2f;

        static float OutElastic(float t)
        {
            if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
            const float period = 0.3f;
            return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - period / 4f) * (2f * Mathf.PI) / period) + 1f;
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
