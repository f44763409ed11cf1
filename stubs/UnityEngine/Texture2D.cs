// Stand-in for the Unity engine: Texture2D (rendering: a plain object). LoadImage reads the size of a PNG.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }
}
