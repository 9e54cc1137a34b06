// Stands in for UnityEngine.GameObject: components, activation, lookups, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Engine.SceneData m_scene;
        internal bool m_asset;
        bool m_activeSelf = true;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Array.Empty<Type>()) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_components.Add(new Transform { m_go = this });
            var s = Engine.SceneForNewObjects();
            if (s != null) s.roots.Add(this);
            m_scene = s;
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset, Type transformType)
        {
            this.name = name;
            m_asset = asset;
            var t = (Transform)Activator.CreateInstance(transformType, true);
            t.m_go = this;
            m_components.Add(t);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)m_components[0];
        /// <summary>
        /// Plain stored values here: any int is kept as the layer, while Unity accepts only layers
        /// 0 to 31 and reports an error for others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, and null or empty becomes "Untagged"; Unity
        /// accepts only tags defined in the Tag Manager and reports an error otherwise, also in
        /// CompareTag.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string t) => m_tag == t;
        public Scene scene => m_scene != null ? new Scene(m_scene.handle) : default;

        public bool activeSelf => m_activeSelf;
        internal void SetActiveRaw(bool v) => m_activeSelf = v;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsLive => m_scene != null && !m_destroyed;
        internal bool IsLiveActive => IsLive && m_scene.isLoaded && activeInHierarchy;
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = IsLiveActive;
            m_activeSelf = value;
            if (was != IsLiveActive) Lifecycle.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent asking for invalid type '{type}'");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) { transform.ReplaceWith(new RectTransform()); return transform; }
                return null;
            }
            // Only RequireComponent is honoured here; DisallowMultipleComponent is not checked,
            // whereas Unity refuses to add a second instance of such a component.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            if (!(c is Transform) && type.Assembly != typeof(Object).Assembly) Clone.FillDefaults(c);
            c.m_go = this;
            m_components.Add(c);
            Engine.Register(c);
            if (IsLiveActive) Lifecycle.Refresh(c);
            return c;
        }

        internal static bool Matches(Component c, Type t) => Alive(c) && t.IsInstanceOfType(c);
        public T GetComponent<T>() { foreach (var c in m_components) if (c is T t && Alive(c)) return t; return default; }
        public Component GetComponent(Type t) => m_components.FirstOrDefault(c => Matches(c, t));
        public Component GetComponent(string type) => m_components.FirstOrDefault(c => Alive(c) && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() => m_components.Where(Alive).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> r) { r.Clear(); r.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type t) => m_components.Where(c => Matches(c, t)).ToArray();

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in transform.m_children.ToArray())
                foreach (var g in ch.gameObject.Tree(includeInactive)) yield return g;
        }
        internal IEnumerable<GameObject> Ancestry(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
        public Component GetComponentInChildren(Type t) => GetComponentInChildren(t, false);
        public Component GetComponentInChildren(Type t, bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents(t)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> r) => GetComponentsInChildren(false, r);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> r) { r.Clear(); r.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => Ancestry(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
        public Component GetComponentInParent(Type t) => Ancestry(false).SelectMany(g => g.GetComponents(t)).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestry(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> r) { r.Clear(); r.AddRange(GetComponentsInParent<T>(includeInactive)); }
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) => Ancestry(includeInactive).SelectMany(g => g.GetComponents(t)).ToArray();

        public static GameObject Find(string name)
        {
            foreach (var root in Engine.LoadedRoots())
            {
                if (!root.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    var path = name.TrimStart('/');
                    int i = path.IndexOf('/');
                    if (root.name != (i < 0 ? path : path.Substring(0, i))) continue;
                    if (i < 0) return root;
                    var t = root.transform.Find(path.Substring(i + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                else foreach (var g in root.Tree(false)) if (g.name == name) return g;
            }
            return null;
        }

        public void SendMessage(string m) => SendMessage(m, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string m, object v) => SendMessage(m, v, SendMessageOptions.RequireReceiver);
        public void SendMessage(string m, SendMessageOptions o) => SendMessage(m, null, o);
        public void SendMessage(string m, object v, SendMessageOptions o) => Deliver(new[] { this }, m, v, o);
        public void BroadcastMessage(string m) => BroadcastMessage(m, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string m, object v) => BroadcastMessage(m, v, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string m, SendMessageOptions o) => BroadcastMessage(m, null, o);
        public void BroadcastMessage(string m, object v, SendMessageOptions o) => Deliver(Tree(false).ToArray(), m, v, o);
        public void SendMessageUpwards(string m) => SendMessageUpwards(m, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string m, object v) => SendMessageUpwards(m, v, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string m, SendMessageOptions o) => SendMessageUpwards(m, null, o);
        public void SendMessageUpwards(string m, object v, SendMessageOptions o) => Deliver(Ancestry(false).ToArray(), m, v, o);

        void Deliver(GameObject[] targets, string m, object v, SendMessageOptions o)
        {
            bool any = false;
            foreach (var g in targets)
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && Alive(mb) && Lifecycle.Call(mb, m, v, true)) any = true;
            }
            if (!any && o == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {m} has no receiver!");
        }
    }
}
