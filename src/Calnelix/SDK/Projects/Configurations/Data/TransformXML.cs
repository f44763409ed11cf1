using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Wrapper du complet d'une transformation basé sur les wrapper de Vector3XML et QuaternionXML.
    /// </summary>
    public class TransformXML
    {
        /// <summary>
        /// The empty constructor leaves position and rotation null; callers must set both.
        /// </summary>
        public TransformXML()
        {

        }

        public TransformXML(Vector3XML iposition, QuaternionXML irotation)
        {
            position = iposition;
            rotation = irotation;
        }

        public Vector3XML position { get; set; }

        public QuaternionXML rotation { get; set; }
    }

    /// <summary>
    /// Wrapper du complet d'une transformation basé sur les wrapper de Vector3XML et QuaternionXML et Vector3XML.
    /// </summary>
    public class ScaleTransformXML
    {
        /// <summary>
        /// The empty constructor leaves all three parts null, including scale, which is not
        /// defaulted to one.
        /// </summary>
        public ScaleTransformXML()
        {

        }

        public ScaleTransformXML(Vector3XML iposition, QuaternionXML irotation, Vector3XML iscale)
        {
            position = iposition;
            rotation = irotation;
            scale = iscale;
        }
        
        public Vector3XML position { get; set; }
        
        public QuaternionXML rotation { get; set; }

        public Vector3XML scale { get; set; }

    }


}
