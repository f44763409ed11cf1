using UnityEngine;

namespace XdeGeometry
{
    public class Shape
    {
        public int id;

        /// <summary>
        /// UNKNOWN is the zero value, so a new Shape starts as UNKNOWN.
        /// </summary>
        public enum Type
        {
            UNKNOWN,
            PLANE,
            CIRCLE,
            AXIS
        };

        public Type type;

        public Vector3 center;
        public Vector3 axis;
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public Vector3[] lines;
        public float radius;
        /*
         * a shape is a point, line, or circle in 3D space
         * There is:
         * - center: in case of line, it is the starting point
         * - axis and lines are related to a circle
         * - radius is defined for a circle
         */
    };

    public class Face
    {
        public int id;
        public Shape[] shapes;
        /*
         * A face is a 2D object in 3D space
         */
    };
};
