// Stands in for UnityEngine's coroutine scheduler and yield instructions (Coroutine, WaitFor*, CustomYieldInstruction, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Coroutines.Wait wait;
        internal int readyFrame;
        internal float resumeTime;
        internal object current;
        internal Coroutine child;
        internal bool done;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1f;
        readonly float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.unscaledTime + waitTime;
                bool w = Time.unscaledTime < m_until;
                if (!w) m_until = -1f;
                return w;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_p;
        public WaitUntil(Func<bool> predicate) { m_p = predicate; }
        public override bool keepWaiting => !m_p();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_done;
        Action<AsyncOperation> m_completed;
        public virtual bool isDone => m_done;
        /// <summary>
        /// Jumps straight from 0 to 1, while Unity reports gradual progress and holds scene loads
        /// at 0.9 while activation is not allowed.
        /// </summary>
        public virtual float progress => m_done ? 1f : 0f;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
        /// Marks the operation finished and raises completed.
        protected internal void SetDone()
        {
            if (m_done) return;
            m_done = true;
            var c = m_completed; m_completed = null;
            try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal static class Coroutines
    {
        internal enum Wait { NextFrame, Time, EndOfFrame, Fixed, Async, Routine }
        internal static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            s_all.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_all.ToArray())
                if (c.owner == (object)owner && !c.done && which(c)) Kill(c);
        }
        static void Kill(Coroutine c)
        {
            c.done = true;
            s_all.Remove(c);
            if (c.child != null && !c.child.done) Kill(c.child);
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                bool moved;
                try { moved = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; }
                if (co.done) return;
                if (!moved) { Finish(co); return; }
                var y = co.routine.Current;
                co.current = y;
                co.child = null;
                co.readyFrame = Time.frameCount + 1;
                switch (y)
                {
                    case WaitForSeconds ws: co.wait = Wait.Time; co.resumeTime = Time.time + ws.m_Seconds; return;
                    case WaitForEndOfFrame _: co.wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: co.wait = Wait.Fixed; return;
                    case AsyncOperation _: co.wait = Wait.Async; return;
                    case Coroutine c:
                        if (c.done) { co.wait = Wait.NextFrame; return; }
                        co.wait = Wait.Routine; c.waiters.Add(co); return;
                    case IEnumerator e:
                        var ch = new Coroutine { owner = co.owner, routine = e };
                        s_all.Add(ch);
                        co.child = ch;
                        co.wait = Wait.Routine;
                        ch.waiters.Add(co);
                        Advance(ch);
                        return;
                    default: co.wait = Wait.NextFrame; return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            s_all.Remove(co);
            foreach (var w in co.waiters.ToArray())
                if (!w.done && w.wait == Wait.Routine && (w.child == co || w.current == co)) Advance(w);
        }

        /// Resumes the coroutines waiting on the given kind of point in the frame.
        internal static void Resume(Wait phase)
        {
            foreach (var co in s_all.ToArray())
            {
                if (co.done || !Object.Alive(co.owner)) continue;
                bool go;
                switch (co.wait)
                {
                    case Wait.NextFrame: go = phase == Wait.NextFrame && Time.frameCount >= co.readyFrame; break;
                    case Wait.Time: go = phase == Wait.NextFrame && Time.frameCount >= co.readyFrame && Time.time >= co.resumeTime; break;
                    case Wait.Async: go = phase == Wait.NextFrame && Time.frameCount >= co.readyFrame && ((AsyncOperation)co.current).isDone; break;
                    case Wait.EndOfFrame: go = phase == Wait.EndOfFrame; break;
                    case Wait.Fixed: go = phase == Wait.Fixed; break;
                    default: go = false; break;
                }
                if (go) Advance(co);
            }
        }
    }
}
