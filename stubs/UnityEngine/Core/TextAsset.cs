// Stands in for UnityEngine.TextAsset: text or bytes held by a bundle or Resources asset.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(string name, byte[] bytes) { this.name = name; m_bytes = bytes ?? new byte[0]; }
        public string text => Encoding.UTF8.GetString(m_bytes);
        public byte[] bytes => (byte[])m_bytes.Clone();
        public override string ToString() => text;
    }
}
