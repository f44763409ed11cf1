using System.Runtime.InteropServices;

namespace almedor.serialization.msgpack
{
    /// <summary>
    /// The bytes of a float in host order (Byte0 is the lowest in memory). The (byte[], int)
    /// constructor reads the 4 bytes big-endian, as MessagePack stores them.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Float32Bits
    {
        [FieldOffset(0)] public float Value;
        [FieldOffset(0)] public byte Byte0;
        [FieldOffset(1)] public byte Byte1;
        [FieldOffset(2)] public byte Byte2;
        [FieldOffset(3)] public byte Byte3;

        public Float32Bits(float value) : this() { Value = value; }

        public Float32Bits(byte[] data, int offset) : this()
        {
            if (System.BitConverter.IsLittleEndian)
            {
                Byte3 = data[offset]; Byte2 = data[offset + 1]; Byte1 = data[offset + 2]; Byte0 = data[offset + 3];
            }
            else
            {
                Byte0 = data[offset]; Byte1 = data[offset + 1]; Byte2 = data[offset + 2]; Byte3 = data[offset + 3];
            }
        }
    }

    /// <summary>
    /// The bytes of a double in host order; the (byte[], int) constructor reads 8 bytes big-endian.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Float64Bits
    {
        [FieldOffset(0)] public double Value;
        [FieldOffset(0)] public byte Byte0;
        [FieldOffset(1)] public byte Byte1;
        [FieldOffset(2)] public byte Byte2;
        [FieldOffset(3)] public byte Byte3;
        [FieldOffset(4)] public byte Byte4;
        [FieldOffset(5)] public byte Byte5;
        [FieldOffset(6)] public byte Byte6;
        [FieldOffset(7)] public byte Byte7;

        public Float64Bits(double value) : this() { Value = value; }

        public Float64Bits(byte[] data, int offset) : this()
        {
            bool le = System.BitConverter.IsLittleEndian;
            Byte0 = data[offset + (le ? 7 : 0)]; Byte1 = data[offset + (le ? 6 : 1)];
            Byte2 = data[offset + (le ? 5 : 2)]; Byte3 = data[offset + (le ? 4 : 3)];
            Byte4 = data[offset + (le ? 3 : 4)]; Byte5 = data[offset + (le ? 2 : 5)];
            Byte6 = data[offset + (le ? 1 : 6)]; Byte7 = data[offset + (le ? 0 : 7)];
        }
    }
}
