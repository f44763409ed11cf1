/*
 * Converts Maths types into their XML wrappers, and Matrix3x3XML converts back.
 * Matrix4DToMatrix3x3XML and ToMatrix4D copy only the nine entries m00 to m22, so a Matrix4D taken
 * through both keeps those nine and nothing else it held. Vector and quaternion components pass
 * through by name. Matrix3x3XML writes each entry as an XML attribute.
 */
using Calnelix.SDK.Maths;
using System;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Collection de convertisseur entre les objets de SDK.Maths et de Sdk.Projects
    /// </summary>
    public class MathsToXML : IDisposable
    {
        public Matrix3x3XML Matrix4DToMatrix3x3XML(Matrix4D mat)
        {

            // Only rows and columns 0 to 2 are read, and any other entry of mat is dropped.
            return new Matrix3x3XML()
            {
                m00 = mat.m00,
                m01 = mat.m01,
                m02 = mat.m02,
                m10 = mat.m10,
                m11 = mat.m11,
                m12 = mat.m12,
                m20 = mat.m20,
                m21 = mat.m21,
                m22 = mat.m22
            };

        }

        public Vector3XML Vector3DToVector3DXml(Vector3D u)
        {
            return new Vector3XML(
                        u.X,
                        u.Y,
                        u.Z
                    );
        }

        public QuaternionXML Quaternion3DToQuaternion3DXml(Quaternion3D q)
        {
            // Components are passed in X, Y, Z, W order to match the QuaternionXML constructor
            // parameters, so W is not taken as the first value.
            return new QuaternionXML(
                        q.X,
                        q.Y,
                        q.Z,
                        q.W
                    );
        }

        /// <summary>
        /// There is nothing to release, so the body is empty.
        /// </summary>
        public void Dispose()
        {

        }
    }

    /// <summary>
    /// Objet représentant un matrice pour la serialisation.
    /// Utilise pour wrapper l'objet de Calnelix.Maths.Matrix4D <see cref="Matrix4D">.
    /// </summary>
    public class Matrix3x3XML
    {
        [System.Xml.Serialization.XmlAttribute]
        public float m00 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m01 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m02 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m10 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m11 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m12 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m20 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m21 { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public float m22 { get; set; }

        /// <summary>
        /// Convertisseur vers le matrix Calnelix.Maths.Matrix4D <see cref="Matrix4D">
        /// </summary>
        /// <returns></returns>
        public Matrix4D ToMatrix4D()
        {
            // Only the nine 3x3 entries are assigned. Every other member of the new Matrix4D keeps
            // whatever value its own constructor gives it.
            return new Matrix4D()
            {
                m00 = this.m00,
                m01 = this.m01,
                m02 = this.m02,
                m10 = this.m10,
                m11 = this.m11,
                m12 = this.m12,
                m20 = this.m20,
                m21 = this.m21,
                m22 = this.m22
            };
        }
    }

}
