/*
 * Snapshot of one primitive creation, kept in the undo history: entity and parent as EntityMapping
 * ref indexes, the primitive type to rebuild on Redo, and the selection and attachment flags
 * passed back to the creation delegate.
 */
using System.IO;

namespace XRTwin.Data
{
    public class CreatePrimitiveRecord : IXRRecord
    {
        /// <summary>
        /// Shown after the base Undo or Redo menu label.
        /// </summary>
        public string Name => "create primitive";
        public int EntityInfoId { get; }
        public int ParentEntityInfoId { get; }
        public ModelManager.PrimitiveType PrimitiveType { get; }
        public bool ShouldBeSelected { get; }
        public bool ShouldBeAttached { get; }

        public CreatePrimitiveRecord(int p_entityRef, int p_parentEntityRef, ModelManager.PrimitiveType p_primitiveType, bool p_shouldBeSelected, bool p_shouldBeAttached)
        {
            EntityInfoId = p_entityRef;
            ParentEntityInfoId = p_parentEntityRef;
            PrimitiveType = p_primitiveType;
            ShouldBeAttached = p_shouldBeAttached;
            ShouldBeSelected = p_shouldBeSelected;
        }

        public void Serialize(Stream p_stream, BinaryWriter p_writer) { }

        public void Deserialize(Stream p_stream, BinaryReader p_reader) { }
    }
}
