// Stands in for UnityEngine.Input and KeyCode: key and mouse state set by Engine.SetKey; no touches.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27, Mouse0 = 323 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, bool> s_pending = new Dictionary<KeyCode, bool>();

        /// <summary>
        /// Has a public setter here, so code can place the mouse directly; in Unity, mousePosition
        /// is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static bool simulateMouseWithTouches { get; set; } = true;

        public static bool GetKeyDown(KeyCode k) => s_down.Contains(k);
        public static bool GetMouseButton(int b) => s_held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => s_up.Contains(KeyCode.Mouse0 + b);

        internal static void Set(KeyCode k, bool down) => s_pending[k] = down;
        internal static void BeginFrame()
        {
            s_down.Clear(); s_up.Clear();
            foreach (var p in s_pending)
            {
                if (p.Value && s_held.Add(p.Key)) s_down.Add(p.Key);
                else if (!p.Value && s_held.Remove(p.Key)) s_up.Add(p.Key);
            }
            s_pending.Clear();
        }
        internal static void Reset() { s_held.Clear(); s_down.Clear(); s_up.Clear(); s_pending.Clear(); mousePosition = Vector3.zero; }
    }
}
