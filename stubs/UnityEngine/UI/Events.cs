// Stands in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime and persistent (editor-wired) listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A listener saved with the object (target and method name), copied and remapped by Instantiate.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public Object objectArgument;
        public string stringArgument;
        public int intArgument;
        public float floatArgument;
        public bool boolArgument;

        internal object Argument(Type t) =>
            t == typeof(string) ? stringArgument : t == typeof(int) ? intArgument : t == typeof(float) ? floatArgument : t == typeof(bool) ? boolArgument : (object)objectArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<Delegate> m_calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) m_calls.Add(d); }
        /// <summary>
        /// Only the last matching delegate is removed, so a listener added twice still runs once;
        /// Unity's RemoveListener removes every runtime listener with the same target and method.
        /// </summary>
        protected void Remove(Delegate d) { int i = m_calls.LastIndexOf(d); if (i >= 0) m_calls.RemoveAt(i); }

        /// <summary>Stand-in for the editor's wiring: call must be an instance method of a UnityEngine.Object.</summary>
        protected void AddPersistent(Delegate call, bool hasArgument, object argument)
        {
            if (!(call.Target is Object o)) throw new ArgumentException("A persistent listener must be a method of a UnityEngine.Object");
            var pc = new PersistentCall { target = o, methodName = call.Method.Name, hasArgument = hasArgument, objectArgument = argument as Object, stringArgument = argument as string };
            if (argument is int i) pc.intArgument = i;
            if (argument is float f) pc.floatArgument = f;
            if (argument is bool b) pc.boolArgument = b;
            m_PersistentCalls.Add(pc);
        }
        /// <summary>A persistent call with a fixed argument (string, int, float, bool or a UnityEngine.Object).</summary>
        public void AddPersistentListener<TArg>(UnityAction<TArg> call, TArg argument) => AddPersistent(call, true, argument);

        /// <summary>Runs the persistent calls (on live targets, by method name) and then the runtime listeners.</summary>
        protected void Fire(object[] args, Action<Delegate> runtime)
        {
            foreach (var pc in m_PersistentCalls.ToArray())
            {
                if (pc.target == null) continue;
                var ms = pc.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(x => x.Name == pc.methodName).ToList();
                int n = pc.hasArgument ? 1 : args.Length;
                var m = ms.FirstOrDefault(x => x.GetParameters().Length == n) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
                var a = m != null && pc.hasArgument && n == m.GetParameters().Length ? new[] { pc.Argument(m.GetParameters()[0].ParameterType) } : args;
                if (m == null) { Debug.LogError($"Missing method {pc.methodName} on {pc.target}"); continue; }
                try { m.Invoke(pc.target, m.GetParameters().Length == 0 ? null : a); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            foreach (var d in m_calls.ToArray()) runtime(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void AddPersistentListener(UnityAction call) => AddPersistent(call, false, null);
        public void Invoke() => Fire(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call, false, null);
        public void Invoke(T0 a) => Fire(new object[] { a }, d => ((UnityAction<T0>)d)(a));
    }
}
