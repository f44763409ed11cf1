/*
 * A pose made of a GUID, a position and a rotation.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace Calnelix.SDK.Projects.Configurations.Data.Poses
{    
    [Serializable]
    public class PoseXML
    {
        [XmlAttribute]
        public Guid Id { get; set; }
        public Vector3XML Position { get; set; }
        public QuaternionXML Rotation { get; set; }
        /// <summary>
        /// Leaves Id as the default Guid; XmlSerializer needs this parameterless constructor.
        /// </summary>
        public PoseXML() { }

        /// <summary>
        /// Gives every pose built this way a new random Id.
        /// </summary>
        public PoseXML(Vector3XML position, QuaternionXML rotation)
        {
            Id = Guid.NewGuid();
            Position = position;
            Rotation = rotation;
        }
    }       
}
