// Stand-in for the Unity engine: ImageConversion. Nothing is drawn, so a PNG only gives the texture
// its size (from its IHDR header); other data is refused.
namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] s_Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < s_Png.Length; i++) if (data[i] != s_Png[i]) return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] d, int o) { return d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]; }
    }
}
