// Stands in for UnityEngine.Shader: named shaders and property ids (nothing is compiled or drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly List<string> propertyNames = new List<string>();

        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
        internal static string IDToName(int id) => propertyNames[id];
        public static void WarmupAllShaders() { }
    }
}
