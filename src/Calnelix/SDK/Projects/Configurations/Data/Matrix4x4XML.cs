/*
 * Serializable 4x4 matrix whose sixteen entries are public float properties. XmlSerializer writes
 * them as child elements because none is marked as an attribute. The Matrix3x3XML constructor
 * places the 3x3 block in the upper left and fills the rest as a homogeneous matrix with no
 * translation.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Objet représentant une matrice 4x4 pour la serialisation.
    /// </summary>
    public class Matrix4x4XML
    {

        /// <summary>
        /// Constructeur vide.
        /// </summary>
        public Matrix4x4XML() { }

        /// <summary>
        /// Convertisseur depuis l'objet Matrix3x3
        /// </summary>
        public Matrix4x4XML(Matrix3x3XML iMatrix)
        {
            // For example, a 3x3 identity gives the 4x4 identity, because the added column and row
            // are 0 and m33 is 1.
            this.m00 = iMatrix.m00;
            this.m01 = iMatrix.m01;
            this.m02 = iMatrix.m02;
            this.m03 = 0.0F;
            this.m10 = iMatrix.m10;
            this.m11 = iMatrix.m11;
            this.m12 = iMatrix.m12;
            this.m13 = 0.0F;
            this.m20 = iMatrix.m20;
            this.m21 = iMatrix.m21;
            this.m22 = iMatrix.m22;
            this.m23 = 0.0F;
            this.m30 = 0.0F;
            this.m31 = 0.0F;
            this.m32 = 0.0F;
            // Setting m33 to 1 rather than 0 makes the bottom row read 0, 0, 0, 1.
            this.m33 = 1.0F;
        }

        public float m00 { get; set; }

        public float m01 { get; set; }

        public float m02 { get; set; }

        public float m03 { get; set; }

        public float m10 { get; set; }

        public float m11 { get; set; }

        public float m12 { get; set; }

        public float m13 { get; set; }

        public float m20 { get; set; }

        public float m21 { get; set; }

        public float m22 { get; set; }

        public float m23 { get; set; }

        public float m30 { get; set; }

        public float m31 { get; set; }

        public float m32 { get; set; }

        public float m33 { get; set; }
    }
}
