// Stand-in for the Unity engine: Texture2D (rendering: a plain object of a size and format). LoadImage reads the size of a PNG.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

        public void Apply() { }

        // Pixels kept as data, row by row from the bottom.
        Color32[] m_Pixels;
        internal Color32[] pixels32 => m_Pixels ?? (m_Pixels = new Color32[width * height]);
        public Color GetPixel(int x, int y) { return pixels32.Length == 0 ? Color.clear : (Color)pixels32[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixels(Color[] colors) { m_Pixels = System.Array.ConvertAll(colors, c => (Color32)c); }

        /// <summary> Copies the active render target, which the stand-in renders blank (opaque black). </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    if (x + destX < width && y + destY < height) pixels32[(y + destY) * width + x + destX] = new Color32(0, 0, 0, 255);
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }
}
