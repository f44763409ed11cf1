// Stand-in for the Unity engine: VertexAttributeDescriptor, one attribute of a vertex buffer layout, its size in bytes, and how a
// component of it is read and written.
namespace UnityEngine.Rendering
{
    public struct VertexAttributeDescriptor
    {
        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute; this.format = format; this.dimension = dimension; this.stream = stream;
        }

        public VertexAttribute attribute { get; set; }
        public VertexAttributeFormat format { get; set; }
        public int dimension { get; set; }
        public int stream { get; set; }

        internal int FormatSize
        {
            get
            {
                switch (format)
                {
                    case VertexAttributeFormat.Float32: case VertexAttributeFormat.UInt32: case VertexAttributeFormat.SInt32: return 4;
                    case VertexAttributeFormat.UNorm8: case VertexAttributeFormat.SNorm8: case VertexAttributeFormat.UInt8: case VertexAttributeFormat.SInt8: return 1;
                    default: return 2;
                }
            }
        }

        /// <summary>One component read from a vertex buffer, as Unity turns it into a float.</summary>
        internal unsafe float Read(byte* p)
        {
            switch (format)
            {
                case VertexAttributeFormat.Float32: return *(float*)p;
                // Half-precision data throws in this stub, unlike Unity's mesh API, which converts
                // Float16 attributes to and from floats.
                case VertexAttributeFormat.Float16: throw new System.NotSupportedException("Float16 vertex data is not read by the stand-in");
                case VertexAttributeFormat.UNorm8: return *p / 255f;
                case VertexAttributeFormat.SNorm8: return System.Math.Max(*(sbyte*)p / 127f, -1f);
                case VertexAttributeFormat.UNorm16: return *(ushort*)p / 65535f;
                case VertexAttributeFormat.SNorm16: return System.Math.Max(*(short*)p / 32767f, -1f);
                case VertexAttributeFormat.UInt8: return *p;
                case VertexAttributeFormat.SInt8: return *(sbyte*)p;
                case VertexAttributeFormat.UInt16: return *(ushort*)p;
                case VertexAttributeFormat.SInt16: return *(short*)p;
                case VertexAttributeFormat.UInt32: return *(uint*)p;
                default: return *(int*)p;
            }
        }

        /// <summary>One component written into a vertex buffer, the other way round.</summary>
        internal unsafe void Write(byte* p, float v)
        {
            switch (format)
            {
                case VertexAttributeFormat.Float32: *(float*)p = v; break;
                // Writing Float16 data throws here too.
                case VertexAttributeFormat.Float16: throw new System.NotSupportedException("Float16 vertex data is not written by the stand-in");
                case VertexAttributeFormat.UNorm8: *p = (byte)System.Math.Round(System.Math.Min(System.Math.Max(v, 0f), 1f) * 255f); break;
                case VertexAttributeFormat.SNorm8: *(sbyte*)p = (sbyte)System.Math.Round(System.Math.Min(System.Math.Max(v, -1f), 1f) * 127f); break;
                case VertexAttributeFormat.UNorm16: *(ushort*)p = (ushort)System.Math.Round(System.Math.Min(System.Math.Max(v, 0f), 1f) * 65535f); break;
                case VertexAttributeFormat.SNorm16: *(short*)p = (short)System.Math.Round(System.Math.Min(System.Math.Max(v, -1f), 1f) * 32767f); break;
                case VertexAttributeFormat.UInt8: *p = (byte)v; break;
                case VertexAttributeFormat.SInt8: *(sbyte*)p = (sbyte)v; break;
                case VertexAttributeFormat.UInt16: *(ushort*)p = (ushort)v; break;
                case VertexAttributeFormat.SInt16: *(short*)p = (short)v; break;
                case VertexAttributeFormat.UInt32: *(uint*)p = (uint)v; break;
                default: *(int*)p = (int)v; break;
            }
        }
    }
}
