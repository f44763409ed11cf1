/*
 * Packs a position and rotation into 8, 9 or 12 bytes and unpacks them. The bounding-box
 * constructor maps the position to [0,1] per axis and splits the quaternion into a half-angle in
 * [0,1] and an octahedron-encoded axis in [0,1]^2. Each compressN quantizes these six values with
 * to_unorm and packs them low byte first, and the matching uncompressN reads them back from an
 * offset with from_unorm. Expand needs the same box that was used to reduce.
 */
using UnityEngine;
using System;
using xde.unity.math;

namespace xde.types.compress
{
    /**

     A reduced reprensentation of a displacement (12 bytes at most).
     Space coordinates are reduced from 32bits to 16 bits.
     With all users at the exception of the user self, this precision is good enough.
     The rotation component is also reduced from 128 bits to 3 degrees of freedom.
     Furthermore the 2D sphere of rotations is stored using the octahedron projection whose precision/space
     and speed performance is very good enough for this case.

     This class is designed to compress position and orientation transfer in the network.
     The reduce rotation uses one angle quantized on 16 bits and one unit direction in the 2D sphere quantized on 32 bits.

     **/
    public struct ReducedDisplacement
    {
        /**
         General definition of a Displacement as a translation vector+angle+direction.
         The angle and the direction are deduced from a unit quaternion.
         **/
        private Vector3 translation; 
        private float angle; // angle stored in [0,1]x PI
        private Vector2 direction; // direction on 2D sphere stored in [0,1]^2

        private const UInt32 POW16 = (65536);  // 2^^16
        private const UInt32 POW12 = (4096);   // 2^^12
        private const UInt32 POW10 = (1024);   // 2^^10

        /// <summary>
        /// Largest code of each bit width (e.g. UB12 = 4095), used as the scale so that a value of
        /// 1 maps to the top code and back to exactly 1.
        /// </summary>
        private const UInt32 UB16 = (POW16 - 1);
        private const UInt32 UB12 = (POW12 - 1);
        private const UInt32 UB10 = (POW10 - 1);

        public Vector3 Translation
        {
            get{ return translation;}
        }
        public float Angle
        {
            get{ return angle;}
        }
        public Vector2 Direction
        {
            get{ return direction;}
        }

        public ReducedDisplacement(Vector3 tr, float angle, Vector2 dir)
        {
            this.translation= tr;
            this.angle= angle;
            this.direction= dir;
        }

        /// <summary>
        /// The position must lie inside the box for each component to land in [0,1], the range the
        /// quantizers expect, and the box needs nonzero extent on every axis.
        /// </summary>
        public ReducedDisplacement(Vector3 bb_max, Vector3 bb_min, Displacement d)
        {
            translation.x= (d.position.x-bb_min.x)/(bb_max.x-bb_min.x);
            translation.y= (d.position.y-bb_min.y)/(bb_max.y-bb_min.y);
            translation.z= (d.position.z-bb_min.z)/(bb_max.z-bb_min.z);

            var n= new Vector3();
            n.x=d.rotation.x;
            n.y=d.rotation.y;
            n.z=d.rotation.z;

            // For a unit quaternion, atan2 of the vector part's length and w is half the rotation
            // angle; the length is never negative, so the result is in [0, π], and dividing by π
            // gives [0,1]. E.g. a 90 degree turn has w = l = cos 45°, so angle = 0.25.
            var l= n.magnitude;
            angle= Mathf.Atan2(l, d.rotation.w)/(float)Math.PI;
            // Only the axis direction is kept, so the vector part's length is dropped here; Encode
            // yields [-1,1]^2, and the next two lines shift that into [0,1]^2 for unsigned
            // quantizing.
            direction= xde.types.compress.OctahedronProjection.Encode(n);
            direction.x= 0.5f*(direction.x+1);
            direction.y= 0.5f*(direction.y+1);
        }

        public Displacement Expand(Vector3 bb_max, Vector3 bb_min)
        {
            Displacement d= new Displacement();
            d.position.x= translation.x*(bb_max.x-bb_min.x)+bb_min.x;
            d.position.y= translation.y*(bb_max.y-bb_min.y)+bb_min.y;
            d.position.z= translation.z*(bb_max.z-bb_min.z)+bb_min.z;

            // Rebuilds w as the cosine of the half-angle and the vector part as its sine times the
            // unit axis, the inverse of the reduction.
            float a= angle*(float)Math.PI;
            // Undoes the [0,1] shift, then normalizes because Decode returns a point on the
            // octahedron rather than a unit vector.
            var s= xde.types.compress.OctahedronProjection.Decode(new Vector2(2*direction.x-1, 2*direction.y-1)).normalized;
            d.rotation.w= Mathf.Cos(a);
            var r = Mathf.Sin(a);
            d.rotation.x = r*s.x;
            d.rotation.y= r*s.y;
            d.rotation.z= r*s.z;
            d.rotation.Normalize();
            return d;
        }

        /// <summary>
        /// Quantizes a value in [0,1] to an integer in [0,B] by truncation; e.g. 0.5 with B = 65535
        /// gives 32767.
        /// </summary>
        public static UInt32 to_unorm(float value, UInt32 B)
        {
            return (UInt32)Mathf.Floor(value*B);
        }

        /// <summary>
        /// Inverse of to_unorm; because of the truncation a round trip loses up to 1/B, e.g. 32767
        /// gives about 0.499992.
        /// </summary>
        public static float from_unorm(UInt32 value, UInt32 B)
        {
            return (float)value/(1.0f*B);
        }

        /**
           16 bits per attribute, 12 bytes total for the displacement.
         **/
        public byte[] compress1()
        {
            var tmp_tx1= to_unorm(translation.x, UB16);
            var tmp_ty1= to_unorm(translation.y, UB16);
            var tmp_tz1= to_unorm(translation.z, UB16);
            var tmp_a1= to_unorm(angle, UB16);
            var tmp_dx1= to_unorm(direction.x, UB16);
            var tmp_dy1= to_unorm(direction.y, UB16);
            
            // Each 16-bit code is written low byte first, in the order translation x, y, z, angle,
            // direction x, direction y, and uncompress1 reads them back at the same positions.
            return new byte[]{(byte)(tmp_tx1%256), (byte)(tmp_tx1>>8), (byte)(tmp_ty1%256), (byte)(tmp_ty1>>8), (byte)(tmp_tz1%256), (byte)(tmp_tz1>>8),
                (byte)(tmp_a1%256), (byte)(tmp_a1>>8), (byte)(tmp_dx1%256), (byte)(tmp_dx1>>8), (byte)(tmp_dy1%256), (byte)(tmp_dy1>>8)};
        }

        public static ReducedDisplacement uncompress1(byte[] data, int offset)
        {
            // Reads twelve bytes starting at offset, rebuilding each pair low byte first, so data
            // must hold at least offset+12 bytes.
            UInt16 tmp_tx1= (UInt16)(data[offset+0]+256*data[offset+1]);
            UInt16 tmp_ty1= (UInt16)(data[offset+2]+256*data[offset+3]);
            UInt16 tmp_tz1= (UInt16)(data[offset+4]+256*data[offset+5]);
            UInt16 tmp_a1= (UInt16)(data[offset+6]+256*data[offset+7]);
            UInt16 tmp_dx1= (UInt16)(data[offset+8]+256*data[offset+9]);
            UInt16 tmp_dy1= (UInt16)(data[offset+10]+256*data[offset+11]);

            ReducedDisplacement d= new ReducedDisplacement();
            d.translation.x= from_unorm(tmp_tx1, UB16);
            d.translation.y= from_unorm(tmp_ty1, UB16);
            d.translation.z= from_unorm(tmp_tz1, UB16);
            d.angle= from_unorm(tmp_a1, UB16);
            d.direction.x= from_unorm(tmp_dx1, UB16);
            d.direction.y= from_unorm(tmp_dy1, UB16);
            return d;
        }
        /**
           Using 12 bits per attribute, 9 bytes total.
         **/
        public byte[] compress2()
        {
            var tmp_tx= to_unorm(translation.x, UB12);
            var tmp_ty= to_unorm(translation.y, UB12);
            var tmp_tz= to_unorm(translation.z, UB12);
            var tmp_a= to_unorm(angle, UB12);
            var tmp_dx= to_unorm(direction.x, UB12);
            var tmp_dy= to_unorm(direction.y, UB12);

            var data= new byte[9];
            // Two 12-bit codes fill 24 bits, with the first in the upper 12, and are written as
            // three bytes low byte first; e.g. codes 4095 and 0 give 0xFFF000, stored as 0x00,
            // 0xF0, 0xFF.
            var tmp= (tmp_tx << 12)+tmp_ty;
            data[0]= (byte)(tmp%256);
            data[1]=(byte)((tmp >> 8)%256);
            data[2]=(byte)((tmp >> 16)%256);

            tmp= (tmp_tz << 12)+tmp_a;
            data[3]=(byte)(tmp%256);
            data[4]=(byte)((tmp >> 8)%256);
            data[5]=(byte)((tmp >> 16)%256);

            tmp= (tmp_dx << 12)+tmp_dy;
            data[6]=(byte)(tmp%256);
            data[7]=(byte)((tmp >> 8)%256);
            data[8]=(byte)((tmp >> 16)%256);
            return data;
        }

        public static ReducedDisplacement uncompress2(byte[] d, int offset)
        {
            // Each three-byte group is rebuilt low byte first; shifting right by 12 recovers the
            // first code, and the remainder modulo 4096 gives the second. This needs offset+9
            // bytes.
            int tmp1= d[offset+0]+256*d[offset+1]+65536*d[offset+2];
            UInt16 tmp_tx1= (UInt16)((tmp1) >>12);
            UInt16 tmp_ty1= (UInt16)(((UInt32)tmp1)%POW12);

            int tmp2= d[offset+3]+256*d[offset+4]+65536*d[offset+5];
            UInt16 tmp_tz1= (UInt16)((tmp2) >>12);
            UInt16 tmp_a1= (UInt16)(((UInt32)tmp2)%POW12);

            int tmp3= d[offset+6]+256*d[offset+7]+65536*d[offset+8];
            UInt16 tmp_dx1= (UInt16)((tmp3) >>12);
            UInt16 tmp_dy1= (UInt16)(((UInt32)tmp3)%POW12);

            var t= new Vector3(from_unorm(tmp_tx1, UB12), from_unorm(tmp_ty1, UB12), from_unorm(tmp_tz1, UB12));
            var a= from_unorm(tmp_a1, UB12);
            var dir= new Vector2(from_unorm(tmp_dx1, UB12), from_unorm(tmp_dy1, UB12));
            return new ReducedDisplacement(t, a, dir);
        }

        /**
           Using 10 bits per translation attribute and for the angle, 12 bits per direction attribute. 8 bytes total.
         **/
        public byte[] compress3()
        {
            // These four codes are widened to 64 bits because together they take 40 bits, more
            // than the 32-bit result of to_unorm holds.
            var tmp_tx= (UInt64)to_unorm(translation.x, UB10);
            var tmp_ty= (UInt64)to_unorm(translation.y, UB10);
            var tmp_tz= (UInt64)to_unorm(translation.z, UB10);
            var tmp_a= (UInt64)to_unorm(angle, UB10);
            var tmp_dx= to_unorm(direction.x, UB12);
            var tmp_dy= to_unorm(direction.y, UB12);

            var data= new byte[8];
            // Translation x sits in bits 30 to 39, y in 20 to 29, z in 10 to 19 and the angle in 0
            // to 9; the five bytes below carry all 40 bits.
            var tmp= ((tmp_tx << 30)+(tmp_ty<<20)+(tmp_tz<<10)+tmp_a);
            data[0]= (byte)(tmp%256);
            data[1]=(byte)((tmp >> 8)%256);
            data[2]=(byte)((tmp >> 16)%256);
            data[3]=(byte)((tmp >> 24)%256);
            data[4]=(byte)((tmp >> 32)%256);

            var tmp2= (tmp_dx << 12)+tmp_dy;
            data[5]=(byte)(tmp2%256);
            data[6]=(byte)((tmp2 >> 8)%256);
            data[7]=(byte)((tmp2 >> 16)%256);
            return data;
        }
        public static ReducedDisplacement uncompress3(byte[] d, int offset)
        {
            // Rebuilds the 40-bit word from five bytes, low byte first, in UInt64 arithmetic so
            // the terms for bytes 3 and 4 cannot overflow 32 bits.
            UInt64 tmp1= (UInt64)d[offset+0]+(UInt64)256*d[offset+1]+(UInt64)65536*d[offset+2]+(UInt64)16777216*d[offset+3]+(UInt64)4294967296*d[offset+4];


            // Each code is shifted down to bit 0 and taken modulo 1024 to strip the fields above
            // it. This needs offset+8 bytes.
            UInt16 tmp_tx1= (UInt16)((tmp1 >> 30)%(POW10));
            UInt16 tmp_ty1= (UInt16)((tmp1 >> 20) % POW10);
            UInt16 tmp_tz1= (UInt16)((tmp1 >> 10) % POW10);
            UInt16 tmp_a1= (UInt16)(tmp1%POW10);

            int tmp2= d[offset+5]+256*d[offset+6]+65536*d[offset+7];
            UInt16 tmp_dx1= (UInt16)((tmp2) >>12);
            UInt16 tmp_dy1= (UInt16)(((UInt32)tmp2)%POW12);

            var t= new Vector3(from_unorm(tmp_tx1, UB10), from_unorm(tmp_ty1, UB10), from_unorm(tmp_tz1, UB10));
            var a= from_unorm(tmp_a1, UB10);
            var dir= new Vector2(from_unorm(tmp_dx1, UB12), from_unorm(tmp_dy1, UB12));
            return new ReducedDisplacement(t, a, dir);
        }
    }
}
