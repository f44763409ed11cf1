/*
 * Data classes for the shape analysis result. A ShapeData holds the faces plus, for each mesh
 * triangle, the id of the face it belongs to. Each Face lists its Shapes with type, center, axis,
 * outline points and radius, and members carry BinaryField indices numbered from 0 within each
 * class.
 */
using System.Collections.Generic;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin
{
    [System.Serializable]
    public class Face
    {
        [BinaryField(0)] [SerializeField] public int id;
        [BinaryField(1)] [SerializeField] public Shape[] shapes;
    }

    [System.Serializable]
    public class Shape
    {
        [System.Serializable]
        public enum Type
        {
            UNKNOWN,
            PLANE,
            CIRCLE,
            AXIS
        };

        [BinaryField(0)] public int id;
        [BinaryField(1)] public Type type = Type.UNKNOWN;
        [BinaryField(2)] public Vector3 center;
        [BinaryField(3)] public Vector3 axis;
        [BinaryField(4)] public Vector3[] lines;
        [BinaryField(5)] public float radius;
    }

    public class ShapeData
    {
        [BinaryField(0)] public int[]       triangleFaceIds;
        [BinaryField(1)] public List<Face>  faces;

        /// <summary>
        /// The default constructor gives an empty list and an empty array, never null.
        /// </summary>
        public ShapeData()  { faces = new List<Face>();     triangleFaceIds = new int[0];   }
        public ShapeData(List<Face> p_faces, int[] p_triangleFaceIds)
        {
            // Both arguments are stored by reference, with no copy.
            faces = p_faces;
            triangleFaceIds = p_triangleFaceIds;
        }
    }
}
