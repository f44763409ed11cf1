/*
 * A reference to a snapshot; it is also the base of the positioned variant.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.References
{
    [Serializable]
    public class SnapshotReference : ItemReference
    {
        public SnapshotReference() {}
    }
}
