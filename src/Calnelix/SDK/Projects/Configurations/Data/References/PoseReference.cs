/*
 * A reference to a pose; it adds nothing to the base.
 */
using System;

namespace Calnelix.SDK.Projects.Configurations.Data.References
{
    [Serializable]
    public class PoseReference : ItemReference
    {
        public PoseReference(){}
    }
}
