/*
 * Pose configuration tagged Tools\JobCards and poses.xml. It holds an add-pose flag, distance and
 * angle tolerances, and the pose groups; the lowercase member names become the element names.
 */
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations;
using System.Collections.Generic;
using System;

namespace Calnelix.SDK.Projects.Configurations.Data.Poses
{
    [Serializable]
    [RepositoryElement( @"Tools\JobCards" , "poses.xml")]
    public class PosesConfig : BaseConfigFile
    {
        public PosesConfig() {}

        public bool enableAddPose { get; set; }

        /// <summary>
        /// The defaults of 150 and 6 remain after a load when these elements are absent.
        /// </summary>
        public float distanceTolerance { get; set; } = 150;

        public float degresTolerance { get; set; } = 6;

        public List<PoseGroup> PosesGroup { get; set; } = new List<PoseGroup>();
    }
}
