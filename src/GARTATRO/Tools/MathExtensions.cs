/*
 * Extension helpers for Unity value types: grow a Rect so it covers a point, lift a Vector2 to a
 * Vector3 with a given z, take the reciprocal of each component, and keep chosen components of a
 * Vector3 while zeroing the rest.
 */
using UnityEngine;

namespace GARTATRO.Tools
{
    public static class MathExtensions
    {
        /// <summary>
        /// Rect is a struct, so the caller's rect is left unchanged and the grown copy is returned.
        /// A point already inside returns the rect as it is. Example: rect (0,0,2,2) and point
        /// (-1,3) give x -1, width 3, height 3.
        /// </summary>
        public static Rect Encapsulate (this Rect p_self, Vector2 p_point)
        {
            if (!p_self.Contains (p_point))
            {
                if (p_point.x < p_self.x)
                {
                    p_self.width += p_self.x - p_point.x;
                    p_self.x = p_point.x;
                }
                // The right and top checks run after x or y may already have moved, so they
                // compare against the shifted edge.
                if (p_point.x > p_self.x + p_self.width)
                {
                    p_self.width = p_point.x - p_self.x;
                }
                if (p_point.y < p_self.y)
                {
                    p_self.height += p_self.y - p_point.y;
                    p_self.y = p_point.y;
                }
                if (p_point.y > p_self.y + p_self.height)
                {
                    p_self.height = p_point.y - p_self.y;
                }
            }
            return p_self;
        }

        public static Vector3 ToV3 (this Vector2 p_self, float p_z)
        {
            return new Vector3 (p_self.x, p_self.y, p_z);
        }


        public static Vector3 Inverse (this Vector3 p_self)
        {
            // This is float division, so a zero component gives infinity instead of throwing.
            return new Vector3 (1 / p_self.x, 1 / p_self.y, 1 / p_self.z);
        }

        /// <summary>
        /// Each of these helpers keeps the components it names and zeroes the others; for example,
        /// (1,2,3).xz() is (1,0,3).
        /// </summary>
        public static Vector3 x (this Vector3 p_self)
        {
            return new Vector3 (p_self.x, 0.0f, 0.0f);
        }

        public static Vector3 y (this Vector3 p_self)
        {
            return new Vector3 (0.0f, p_self.y, 0.0f);
        }

        public static Vector3 z (this Vector3 p_self)
        {
            return new Vector3 (0.0f, 0.0f, p_self.z);
        }

        public static Vector3 xy (this Vector3 p_self)
        {
            return new Vector3 (p_self.x, p_self.y, 0.0f);
        }

        public static Vector3 yz (this Vector3 p_self)
        {
            return new Vector3 (0.0f, p_self.y, p_self.z);
        }

        public static Vector3 xz (this Vector3 p_self)
        {
            return new Vector3 (p_self.x, 0.0f, p_self.z);
        }
    }
}
