namespace Calnelix.Serialization.Core
{
    /// <summary>
    /// Members without IsRequired are left out of the stream when they hold their default, such as
    /// a Radius of 0.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Circle
    {
        /// <summary>
        /// Center of the circle
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public TransformationQuaternionScale Center { get; set; }

        /// <summary>
        /// Radius of the circle
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public float Radius { get; set; }

        /// <summary>
        /// Style of the circle
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        public LineStyle Style { get; set; }
    }
}
