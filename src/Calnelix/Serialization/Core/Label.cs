/*
 * Protobuf contract for a text label, keyed by a Guid, with a position, text, two RGB colors, a
 * text height and a list of Anchor entries.
 */
using System;
using System.Collections.Generic;

namespace Calnelix.Serialization.Core
{
    [ProtoBuf.ProtoContract]
    public class Label 
    {
        /// <summary>
        /// Each new instance gets a fresh Guid. A deserialized field 1 replaces it.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public Guid LabelId { get; set; } = Guid.NewGuid();

        [ProtoBuf.ProtoMember(2)]
        public TransformationQuaternionScale TextPosition { get; set; }

        [ProtoBuf.ProtoMember(3)]
        public string Text { get; set; }

        [ProtoBuf.ProtoMember(4)]
        public ColorRGB TextColor { get; set; }

        [ProtoBuf.ProtoMember(5)]
        public ColorRGB  BackgroundColor { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new label has a non-null Anchors. Deserialized items are
        /// added to it.
        /// </summary>
        [ProtoBuf.ProtoMember(6)]
        public List<Anchor> Anchors { get; set; } = new List<Anchor>();
        
        [ProtoBuf.ProtoMember(7)]
        public float TextHeight { get; set; }

        
    }

}
