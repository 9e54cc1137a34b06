// Stands in for UnityEngine.Texture and Texture2D: size and sampling settings; PNG data only sets the size.
namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {

        Texture2D() { }
        public Texture2D(int width, int height) { m_width = width; m_height = height; }

        // Reads the size from PNG data, as the engine would on decoding; other data is refused.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            m_width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            m_height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
        public void Apply() { }
    }
}
