// Stand-in for the Unity engine: Texture2D, a texture of a size and format holding its pixels (nothing is drawn).
// LoadImage reads the size of a PNG; SetPixels and SetPixelData (raw pixels of the byte formats) set pixels, GetPixel reads one back.
using Unity.Collections;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        static Texture2D s_White;
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null) { s_White = new Texture2D(4, 4) { name = "UnityWhite" }; for (int i = 0; i < 16; i++) s_White.pixels32[i] = Color.white; }
                return s_White;
            }
        }

        public void Apply() { }

        // Pixels kept as data, row by row from the bottom.
        Color32[] m_Pixels;
        internal Color32[] pixels32 => m_Pixels ?? (m_Pixels = new Color32[width * height]);
        public Color GetPixel(int x, int y) { return pixels32.Length == 0 ? Color.clear : (Color)pixels32[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public Color[] GetPixels() { return System.Array.ConvertAll(pixels32, c => (Color)c); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }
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
            m_Pixels = null;
            return true;
        }

        /// <summary>Raw rows of pixels, bottom row first, in the texture's format (R8, RG16, RGB24, RGBA32, ARGB32).</summary>
        public void SetPixelData(NativeArray<byte> data, int mipLevel, int sourceDataStartIndex = 0)
        {
            int size = format == TextureFormat.R8 || format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RG16 ? 2 : format == TextureFormat.RGB24 ? 3 : 4;
            m_Pixels = new Color32[width * height];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = sourceDataStartIndex + i * size;
                float C(int k) { return k < size ? data[o + k] / 255f : 0f; }
                m_Pixels[i] = format == TextureFormat.Alpha8 ? new Color(0, 0, 0, C(0)) : format == TextureFormat.ARGB32 ? new Color(C(1), C(2), C(3), C(0)) : new Color(C(0), C(1), C(2), size == 4 ? C(3) : 1f);
            }
        }
    }
}
