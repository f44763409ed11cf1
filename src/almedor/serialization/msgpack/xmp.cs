namespace almedor.serialization.msgpack
{
    /// <summary>
    /// MessagePack format bytes used by the xmp_* serializers. defined151 (0x97) is the header of
    /// a fixed array of 7, written before the seven values of a displacement.
    /// </summary>
    public enum xmp : byte
    {
        defined151 = 0x97,
        nil = 0xc0,
        @false = 0xc2,
        @true = 0xc3,
        bin_8 = 0xc4,
        bin_16 = 0xc5,
        bin_32 = 0xc6,
        float32 = 0xca,
        float64 = 0xcb,
        uint8 = 0xcc,
        uint16 = 0xcd,
        uint32 = 0xce,
        uint64 = 0xcf,
        int8 = 0xd0,
        int16 = 0xd1,
        int32 = 0xd2,
        int64 = 0xd3,
    }
}
