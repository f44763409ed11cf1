/*
 * Groups poses under a single item reference; both members are null on a new instance.
 */
using Calnelix.SDK.Projects.Configurations.Data.References;
using System;
using System.Collections.Generic;

namespace Calnelix.SDK.Projects.Configurations.Data.Poses
{
    [Serializable]
    public class PoseGroup
    {
        public PoseGroup() { }

        public ItemReference Reference { get; set; }

        public List<PoseXML> Poses { get; set; }
    }
}
