// Stands in for the engine's Instantiate: copies an object tree and its serialized fields, remapping references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Clone
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_stubs = typeof(Object).Assembly;

        /// The fields the engine would serialize: public or [SerializeField], not static/readonly/[NonSerialized], inherited too.
        /// Stand-in engine types (this assembly) keep all their instance fields, as the native side would.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out var r)) return r;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool all = t.Assembly == s_stubs;
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (all || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            }
            return s_fields[type] = list.ToArray();
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion rot)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!Object.Alive(original)) throw new MissingReferenceException("The object of type '" + original.GetType().Name + "' has been destroyed but you are still trying to access it.");
            if (original is GameObject || original is Component)
            {
                var srcRoot = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var root = CopyTree(srcRoot, map);
                root.name = srcRoot.name + "(Clone)";
                Place(root, srcRoot, parent, worldSpace, pos, rot);
                return map[original];
            }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object> { [so] = copy });
                copy.name = so.name + "(Clone)";
                ScriptableObject.Created(copy);
                return copy;
            }
            var other = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, other, new Dictionary<Object, Object> { [original] = other });
            other.name = original.name + "(Clone)";
            return other;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, false, src.transform.GetType());
            dst.SetActiveRaw(src.activeSelf);
            dst.tag = src.tag; dst.layer = src.layer; dst.isStatic = src.isStatic;
            dst.transform.CopyFrom(src.transform);
            map[src] = dst; map[src.transform] = dst.transform;
            foreach (var c in src.m_components.Skip(1).Where(Object.Alive))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_go = dst;
                if (c is Behaviour b) ((Behaviour)cc).m_enabled = b.m_enabled;
                dst.m_components.Add(cc);
                Engine.Register(cc);
                map[c] = cc;
            }
            foreach (var ch in src.transform.m_children.Where(Object.Alive))
            {
                var cd = CopyTree(ch.gameObject, map);
                cd.transform.m_parent = dst.transform;
                dst.transform.m_children.Add(cd.transform);
            }
            if (src.transform.m_parent == null || !map.ContainsKey(src.transform.m_parent))
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component oc && !(oc is Transform)) CopyFields(oc, pair.Value, map);
            return dst;
        }

        static void Place(GameObject root, GameObject src, Transform parent, bool worldSpace, Vector3? pos, Quaternion rot)
        {
            var t = root.transform;
            var scene = parent != null ? parent.gameObject.m_scene : Engine.SceneForNewObjects();
            foreach (var g in root.Tree(true)) g.m_scene = scene;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            else scene?.roots.Add(root);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
            else if (worldSpace && parent != null)
            {
                t.position = src.transform.position; t.rotation = src.transform.rotation;
                var ps = parent.lossyScale; var ws = src.transform.lossyScale;
                t.localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            if (root.IsLiveActive) Lifecycle.RefreshTree(root);
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(src.GetType()))
                if (Serializable(f.FieldType, true)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth, f.GetValue(dst)));
        }

        /// What the engine's serializer does to a new component: null serialized strings, arrays, lists and [Serializable] classes get empty values.
        internal static void FillDefaults(object o, int depth = 0)
        {
            if (depth > 4) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(t) || !Serializable(t, true)) continue;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsClass && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var v = Activator.CreateInstance(t);
                    if (!(v is IList)) FillDefaults(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }

        static bool IsLibrary(Assembly a)
        {
            var n = a.GetName().Name;
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("Newtonsoft");
        }

        /// Whether the engine would serialize a field of this declared type.
        static bool Serializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object) || t.IsPointer) return false;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && Serializable(t.GetGenericArguments()[0], false);
            if (IsLibrary(t.Assembly)) return false;
            if (t.IsSerializable || (t.IsValueType && t.Assembly == s_stubs)) return true;
            for (var b = t.BaseType; b != null && b != typeof(object) && t.Assembly == s_stubs; b = b.BaseType) if (b.IsSerializable) return true;
            return false;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, object fresh)
        {
            switch (v)
            {
                // A null value stays null in the copy, while Unity's clone gives empty values to
                // null serialized strings, arrays, lists and [Serializable] class fields.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t == typeof(decimal)) return v;
            if (depth > 10) return fresh;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, null), i);
                return na;
            }
            if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in l) nl.Add(CopyValue(e, map, depth + 1, null));
                return nl;
            }
            if (t.IsValueType && t.Assembly == s_stubs) return v;
            object n;
            try { n = Activator.CreateInstance(t, true); } catch { return fresh; }
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
