// Stands in for UnityEngine.MonoBehaviour: coroutines, Invoke, and the reflective message calls of the lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started, m_enableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!CanRun()) return null;
            return Coroutines.Start(this, routine);
        }
        bool CanRun()
        {
            if (m_go != null && m_go.IsLiveActive) return true;
            Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
            return false;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(this, c => c == routine); }

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
    }

    internal static class Lifecycle
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_cache.TryGetValue(key, out var found)) return found;
            MethodInfo best = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object) && best == null; t = t.BaseType)
            {
                var ms = t.GetMethods(Flags).Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1).ToArray();
                best = ms.FirstOrDefault(m => m.GetParameters().Length == argCount) ?? ms.FirstOrDefault();
            }
            return s_cache[key] = best;
        }

        /// Calls the named message on the target if its type declares it; false if there is no such method.
        internal static bool Call(object target, string name, object arg = null, bool hasArg = false)
        {
            var m = Find(target.GetType(), name, hasArg && arg != null ? 1 : 0);
            if (m == null) return false;
            try
            {
                var ps = m.GetParameters();
                var r = m.Invoke(target, ps.Length == 1 ? new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) } : null);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.m_go != null && mb.m_go.IsLiveActive) Coroutines.Start(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (Exception ex) { Debug.LogException(ex); }
            return true;
        }

        internal static void Refresh(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed || mb.m_go == null) return;
            var go = mb.m_go;
            if (!go.IsLiveActive)
            {
                if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
                if (mb.m_awoken) { Coroutines.Stop(mb, _ => true); }
                return;
            }
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
                if (mb.m_destroyed || !go.IsLiveActive) return;
            }
            if (mb.m_enabled && !mb.m_enableCalled) { mb.m_enableCalled = true; Call(mb, "OnEnable"); }
            else if (!mb.m_enabled && mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (var o in g.Tree(true).ToArray())
                foreach (var c in o.m_components.ToArray()) Refresh(c);
        }
    }
}
