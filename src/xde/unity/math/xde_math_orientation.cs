/*
 * Converts poses and velocities between axis conventions by mirroring: YUpDirectToYUpIndirect
 * flips the z axis, and ZUpDirectToYUpIndirect swaps y and z. Positions and linear velocities are
 * mirrored directly. A quaternion's vector part is mirrored and negated, and then the whole
 * quaternion is negated, which flips the sign of w but gives the same rotation.
 */
using UnityEngine;

using xde.unity.math;

namespace xde.unity.math
{
    public class YUpDirectToYUpIndirect
    {
        public static Displacement Convert(Displacement input)
        {
            var r = new Displacement();
            r.position.x = input.position.x;
            r.position.y = input.position.y;
            r.position.z = (-input.position.z);
            r.rotation.w = (-input.rotation.w);
            r.rotation.x = input.rotation.x;
            r.rotation.y = input.rotation.y;
            r.rotation.z = (-input.rotation.z);
            return r;
        }
        public static Twist Convert(Twist input)
        {
            var r = new Twist();
            // Angular velocity is an axial vector, so under the z mirror its x and y components
            // flip and z stays.
            r.angularVelocity.x = (-input.angularVelocity.x);
            r.angularVelocity.y = (-input.angularVelocity.y);
            r.angularVelocity.z = input.angularVelocity.z;
            r.linearVelocity.x= input.linearVelocity.x;
            r.linearVelocity.y= input.linearVelocity.y;
            r.linearVelocity.z= (-input.linearVelocity.z);
            return r;
        }
    }
    public class ZUpDirectToYUpIndirect
    {
        public  static Displacement Convert(Displacement input)
       {        
            var r = new Displacement();
            r.position.x= input.position.x ;
            r.position.y= input.position.z ;
            r.position.z= input.position.y ;
            r.rotation.w=  (-input.rotation.w);
            r.rotation.x= input.rotation.x;
            r.rotation.y= input.rotation.z;

            r.rotation.z= input.rotation.y;
            return r;
        }
    }
}
