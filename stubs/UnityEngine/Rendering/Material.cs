// Stands in for UnityEngine.Material: holds its shader and named properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // A list of stand-in structs (not a dictionary) so that Instantiate copies it.
        struct Prop { public string name; public object value; }
        List<Prop> props = new List<Prop>();

        public Shader shader;

        Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            props = new List<Prop>(source.props);
        }

        int Find(string n) => props.FindIndex(p => p.name == n);
        T Get<T>(string n, T def) { int i = Find(n); return i >= 0 && props[i].value is T t ? t : def; }
        void Set(string n, object v) { int i = Find(n); if (i >= 0) props.RemoveAt(i); props.Add(new Prop { name = n, value = v }); }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string n, float v) => Set(n, v);
        public void SetFloat(int id, float v) => SetFloat(Shader.IDToName(id), v);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.IDToName(id));
        public void SetColor(string n, Color v) => Set(n, v);
        public void SetColor(int id, Color v) => SetColor(Shader.IDToName(id), v);
        public Color GetColor(string n) => Get(n, new Color(1f, 1f, 1f, 1f));
        public Color GetColor(int id) => GetColor(Shader.IDToName(id));
        public void SetTexture(string n, Texture v) => Set(n, v);
        public void SetTexture(int id, Texture v) => SetTexture(Shader.IDToName(id), v);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(Shader.IDToName(id));
        /// <summary>
        /// Stored under a name that no getter reads. In Unity the offset and scale go into the
        /// texture's tiling vector, which GetTextureOffset and GetTextureScale read back.
        /// </summary>
        public void SetTextureOffset(string n, Vector2 v) => Set(n + "_ST.offset", v);
        public void SetTextureScale(string n, Vector2 v) => Set(n + "_ST.scale", v);
    }
}
