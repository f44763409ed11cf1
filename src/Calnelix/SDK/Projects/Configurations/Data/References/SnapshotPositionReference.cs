/*
 * A snapshot reference that adds a 2D position, written as a Position child element.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.References
{
    [Serializable]
    public class SnapshotPositionReference : SnapshotReference
    {
        public SnapshotPositionReference() : base() { }
        public Vector2XML Position { get; set; }
    }
}
