/*
 * Maps a 3D direction to a point in the square [-1,1]^2 and back through the octahedron
 * |x|+|y|+|z|=1. Encode scales the vector to unit L1 length and folds the z < 0 half into the
 * square's corners, and Decode rebuilds z and unfolds it. Decode returns a point on the octahedron
 * rather than a unit vector, so callers normalize it.
 */
using UnityEngine;
using System;
namespace xde.types.compress
{
    public class OctahedronProjection
    {
        static private float signNotZero(float v)
        {
            if (v < 0)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
        static public Vector3 Decode(Vector2 projected)
        {
            Vector3 vec = default(Vector3);            
            vec[0] = projected[0];
            vec[1] = projected[1];	
            vec[2]=1f-(Math.Abs(vec[0])+Math.Abs(vec[1]));
            if (vec[2] < 0)
            {
                // x is saved because the next line overwrites it before y is computed; e.g. (1,1)
                // gives z = -1 and unfolds to (0,0,-1).
                var oldX = vec[0];
                vec[0] = (1.0f - Math.Abs(vec[1])) * signNotZero(oldX);
                vec[1] = (1.0f - Math.Abs(oldX)) * signNotZero(vec[1]);
            }
            return vec;
        }	
        static public Vector2 Encode(Vector3 vec)
        {
            Vector2 projected = default(Vector2);               
            var inverseL1Norm=1.0f/(Math.Abs(vec[0])+Math.Abs(vec[1])+Math.Abs(vec[2]));
           if (vec[2] < 0)
           {
               projected[0] = (1.0f - Math.Abs(vec[1] * inverseL1Norm)) * signNotZero(vec[0]);
               projected[1] = (1.0f - Math.Abs(vec[0] * inverseL1Norm)) * signNotZero(vec[1]);

           }
           else
           {
               projected[0] = vec[0] * inverseL1Norm;
               projected[1] = vec[1] * inverseL1Norm;         
           }
            return projected;          
         }
    };
}
