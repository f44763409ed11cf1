// Stand-in for the Unity engine: VertexAttributeDescriptor, one attribute of a vertex buffer layout and its size in bytes.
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
    }
}
