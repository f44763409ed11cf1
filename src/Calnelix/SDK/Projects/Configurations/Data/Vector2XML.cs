/*
 * Serializable 2D vector whose x and y properties are XML attributes over private fields. Both
 * start at zero.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Wrapper complet autour des coordonnées 2D.
    /// </summary>
    [Serializable]
    public class Vector2XML
    {
        private float m_x;

        private float m_y;

        /// <summary>
        /// Constructuer vide.
        /// </summary>
        public Vector2XML()
        {
            m_x = 0.0F;
            m_y = 0.0F;
        }

        public Vector2XML(float iX, float iY)
        {
            m_x = iX;
            m_y = iY;
        }

        /// <summary>
        /// Adds component by component into a new object and leaves both operands unchanged; for
        /// example, (1, 2) + (3, 4) gives (4, 6). Neither operand may be null.
        /// </summary>
        public static Vector2XML operator +(Vector2XML iInput1, Vector2XML iInput2)
        {
            return new Vector2XML
            {
                x = iInput1.x + iInput2.x,
                y = iInput1.y + iInput2.y
            };
        }

        //---------------------------  Propriété publiques ----------------------------//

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
    }
}
