// Stand-in for the Unity engine: ImageConversion. Nothing is drawn, so a PNG only gives the texture
// its size (from its IHDR header); other data is refused. A texture is encoded as a plain RGBA PNG.
namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] s_Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < s_Png.Length; i++) if (data[i] != s_Png[i]) return false;
            // Unity's LoadImage also decodes JPEG and loads the pixel data; here JPEG returns
            // false and only the width and height are read, big-endian at offsets 16 and 20.
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        /// <summary> Encodes the texture's pixels as an 8-bit RGBA PNG (rows top first, as PNG stores them). </summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var raw = new System.IO.MemoryStream();
            Color32[] p = tex.pixels32;
            for (int y = tex.height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < tex.width; x++) { Color32 c = p[y * tex.width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            byte[] data = raw.ToArray();
            var z = new System.IO.MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);
            using (var d = new System.IO.Compression.DeflateStream(z, System.IO.Compression.CompressionMode.Compress, true)) d.Write(data, 0, data.Length);
            uint a = 1, b = 0;
            foreach (byte v in data) { a = (a + v) % 65521; b = (b + a) % 65521; }
            WriteBE(z, (b << 16) | a);
            var png = new System.IO.MemoryStream();
            png.Write(s_Png, 0, s_Png.Length);
            var ihdr = new System.IO.MemoryStream();
            WriteBE(ihdr, (uint)tex.width); WriteBE(ihdr, (uint)tex.height);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray()); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(System.IO.Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            byte[] body = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte v in body) { crc ^= v; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            WriteBE(s, crc ^ 0xFFFFFFFF);
        }

        static int BigEndian(byte[] d, int o) { return d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]; }
    }
}
