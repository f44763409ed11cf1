/*
 * Holds what is needed to undo or redo a node creation: ref indexes into EntityMapping rather than
 * entity Ids, so the record still resolves after Redo rebuilds the entity with a new Id.
 */
using System.IO;

namespace XRTwin.Data
{
    public class CreateNodeRecord : IXRRecord
    {
        /// <summary>
        /// Appended to the Edit menu's Undo or Redo label, giving for example "Undo create node".
        /// </summary>
        public string Name => "create node";
        public int EntityInfoId { get; }
        public int ParentEntityInfoId { get; }
        public bool ShouldBeSelected { get; }
        public bool ShouldBeAttached { get; }

        public CreateNodeRecord(int p_entityRef, int p_parentEntityRef, bool p_shouldBeSelected, bool p_shouldBeAttached)
        {
            EntityInfoId = p_entityRef;
            ParentEntityInfoId = p_parentEntityRef;
            ShouldBeSelected = p_shouldBeSelected;
            ShouldBeAttached = p_shouldBeAttached;
        }

        public void Serialize(Stream p_stream, BinaryWriter p_writer) { }

        public void Deserialize(Stream p_stream, BinaryReader p_reader){ }
    }
}
