/*
 * Serializable 3D vector whose x, y and z properties are XML attributes over private fields, with
 * zero as the default. It adds by components, returns zero and one as new instances on each read,
 * and converts to Vector3D in x, y, z order.
 */
using Calnelix.SDK.Maths;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Wrapper complet autour des coordonnées 3D.
    /// </summary>
    public class Vector3XML
    {
        private float m_x;

        private float m_y;

        private float m_z;

        public Vector3XML()
        {
            m_x = 0.0F;
            m_y = 0.0F;
            m_z = 0.0F;
        }

        public Vector3XML(float iX, float iY, float iZ)
        {
            m_x = iX;
            m_y = iY;
            m_z = iZ;
        }

        /// <summary>
        /// Each component is summed into a new instance; for example, (1, 2, 3) + (0.5, 0, -1)
        /// gives (1.5, 2, 2). The operands are not modified and must not be null.
        /// </summary>
        public static Vector3XML operator +(Vector3XML iInput1, Vector3XML iInput2)
        {
            return new Vector3XML
            {
                x = iInput1.x + iInput2.x,
                y = iInput1.y + iInput2.y,
                z = iInput1.z + iInput2.z
            };
        }

        /// <summary>
        /// Returns a new object on each read, so changing it never affects a later zero. The same
        /// holds for one.
        /// </summary>
        public static Vector3XML zero
        {
            get
            {
                return new Vector3XML(0F, 0F, 0F);
            }
        }

        public static Vector3XML one
        {
            get
            {
                return new Vector3XML(1F, 1F, 1F);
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

        public Vector3D ToVector3D()
        {
            return new Vector3D(x, y, z);
        }
    }
}
