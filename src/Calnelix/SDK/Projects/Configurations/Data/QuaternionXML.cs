/*
 * Serializable quaternion whose x, y, z and w properties are written as XML attributes over
 * private fields. The parameterless constructor and identity both give (0, 0, 0, 1), so a
 * quaternion element that lacks some attributes takes the identity values for those components.
 * ToQuaternion3D maps each component to the Quaternion3D member of the same name.
 */
using Calnelix.SDK.Maths;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Wrapper complet autour du Calnelix.Maths.Quaternion3D <see cref = "Quaternion3D">
    /// </summary>
    public class QuaternionXML
    {
        private float m_x;

        private float m_y;

        private float m_z;

        private float m_w;

        /// <summary>
        /// Constructeur vide.
        /// </summary>
        public QuaternionXML()
        {
            m_x = 0.0F;
            m_y = 0.0F;
            m_z = 0.0F;
            // w starts at 1 rather than 0, so an unset wrapper is the identity rotation and not a
            // zero quaternion.
            m_w = 1.0F;
        }

        public QuaternionXML(float iX, float iY, float iZ, float iW)
        {
            m_x = iX;
            m_y = iY;
            m_z = iZ;
            m_w = iW;
        }

        public static QuaternionXML identity
        {
            get
            {
                // A new instance is built on each read, so a caller that changes the returned
                // object does not alter later identity values.
                return new QuaternionXML(0.0F, 0.0F, 0.0F, 1.0F);
            }
        }

        [XmlAttribute]
        public float x
        {
            get
            {
                return m_x;
            }
            set
            {
                m_x = value;
            }
        }

        [XmlAttribute]
        public float y
        {
            get
            {
                return m_y;
            }
            set
            {
                m_y = value;
            }
        }

        [XmlAttribute]
        public float z
        {
            get
            {
                return m_z;
            }
            set
            {
                m_z = value;
            }
        }

        [XmlAttribute]
        public float w
        {
            get
            {
                return m_w;
            }
            set
            {
                m_w = value;
            }
        }

        public Quaternion3D ToQuaternion3D()
        {
            return new Quaternion3D
            {
                W = m_w,
                X = m_x,
                Y = m_y,
                Z = m_z
            };
        }
    }
}
