/*
 * Checks the pose types and the functions that convert them. Near compares positions by distance,
 * and rotations by 1 - |dot|, which treats q and -q as the same rotation. The tests cover the size
 * and precision of each NormalizedDisplacement compression level, the ReducedDisplacement and
 * octahedron encodings, the axis converters, and pose composition, inversion and normalisation.
 */
using System;
using UnityEngine;
using xde.types.compress;
using xde.unity.math;
using xde_types;
using Xunit;

namespace Tests.XsmSdk
{
    public class PoseTests
    {
        /// <summary>
        /// (0, h, 0, h), with h = sqrt(0.5), is the quaternion of a 90-degree turn about y.
        /// </summary>
        static readonly float h = (float)Math.Sqrt(0.5);
        // a quarter turn about y, at a point of the unit box
        static readonly Displacement pose = new Displacement(0.25f, 0.5f, 0.75f, 0, h, 0, h);

        static void Near(Displacement expected, Displacement actual, float tolerance)
        {
            Assert.InRange(Vector3.Distance(expected.position, actual.position), 0, tolerance);
            Assert.InRange(1 - Math.Abs(Quaternion.Dot(expected.rotation, actual.rotation)), 0, tolerance);
        }

        [Fact]
        public void CompressionLevelsShrinkThePoseWithinTheirPrecision()
        {
            var sizes = new int[4];
            // Each level has its own tolerance, from 1e-6 at level 0 to 4e-3 at level 3.
            float[] tolerance = { 1e-6f, 1e-4f, 1e-3f, 4e-3f };
            for (int level = 0; level < 4; level++)
            {
                var value = new NormalizedDisplacement(pose) { compression_level = level };
                sizes[level] = xde_normalized_displacementf.size(ref value);
                var buffer = new byte[sizes[level]];
                Assert.Equal(sizes[level], xde_normalized_displacementf.serialize(buffer, value, 0));
                var back = new NormalizedDisplacement();
                Assert.Equal(sizes[level], xde_normalized_displacementf.deserialize(buffer, ref back, 0));
                Assert.Equal(level, back.compression_level);
                Near(pose, back.displacement, tolerance[level]);
            }
            // Level 0 takes 36 bytes, and each higher level fewer, down to 10 bytes at level 3.
            Assert.Equal(new[] { 36, 14, 11, 10 }, sizes);
            var bad = new NormalizedDisplacement(pose) { compression_level = 4 };
            Assert.Equal("invalid compression level", Record.Exception(() => xde_normalized_displacementf.size(ref bad)).Message);
        }

        [Fact]
        public void ReducedDisplacementKeepsAngleAndAxisOnTheOctahedron()
        {
            // Each coordinate is mapped into the bounds from -2 to 2, e.g. x = (0.25 + 2) / 4 =
            // 0.5625. An angle of 0.25 matches a quarter turn as a fraction of a full turn, and
            // (0.5, 1) is the encoded y axis.
            var reduced = new ReducedDisplacement(new Vector3(2, 2, 2), new Vector3(-2, -2, -2), pose);
            Assert.Equal(new Vector3(0.5625f, 0.625f, 0.6875f), reduced.Translation);
            Assert.Equal(0.25f, reduced.Angle, 5);
            Assert.Equal(new Vector2(0.5f, 1f), reduced.Direction);
            Assert.Equal(new Vector3(0, 1, 0), OctahedronProjection.Decode(OctahedronProjection.Encode(new Vector3(0, 1, 0))));
            Assert.Equal(new Vector3(0, 0, -1), OctahedronProjection.Decode(OctahedronProjection.Encode(new Vector3(0, 0, -1))));
            // compress1, then uncompress1 at offset 0, then Expand with the same bounds gets the
            // pose back within 2e-4.
            var back = ReducedDisplacement.uncompress1(reduced.compress1(), 0).Expand(new Vector3(2, 2, 2), new Vector3(-2, -2, -2));
            Near(pose, back, 2e-4f);
        }

        [Fact]
        public void AxisConvertersMirrorTheFrame()
        {
            var d = new Displacement(1, 2, 3, 0.1f, 0.2f, 0.3f, 0.4f);
            var y = YUpDirectToYUpIndirect.Convert(d);
            // The y-up converter negates z in the position, and z and w in the rotation.
            Assert.Equal(new Vector3(1, 2, -3), y.position);
            Assert.Equal(new[] { 0.1f, 0.2f, -0.3f, -0.4f }, new[] { y.rotation.x, y.rotation.y, y.rotation.z, y.rotation.w });
            var z = ZUpDirectToYUpIndirect.Convert(d);
            // The z-up converter swaps y and z, and negates w in the rotation.
            Assert.Equal(new Vector3(1, 3, 2), z.position);
            Assert.Equal(new[] { 0.1f, 0.3f, 0.2f, -0.4f }, new[] { z.rotation.x, z.rotation.y, z.rotation.z, z.rotation.w });
            var t = YUpDirectToYUpIndirect.Convert(new Twist(1, 2, 3, 4, 5, 6));
            Assert.Equal(new Twist(-1, -2, 3, 4, 5, -6), t);
        }

        [Fact]
        public void PosesComposeAndInvert()
        {
            var a = new Displacementd(1, 0, 0, 0, 0, Math.Sqrt(0.5), Math.Sqrt(0.5));
            var b = new Displacementd(0, 2, 0, 0, 0, 0, 1);
            // a turns a quarter about z at (1, 0, 0). It turns b's offset (0, 2, 0) to (-2, 0, 0),
            // and adding (1, 0, 0) gives x = -1.
            var ab = a * b;
            Assert.Equal(-1, ab.position.x, 12);
            Assert.Equal(0, ab.position.y, 12);
            var identity = ab.inverse * ab;
            Assert.Equal(0, identity.position.x, 12);
            Assert.Equal(1, Math.Abs(identity.rotation.w), 12);
            // A w of 2 normalises to 1, which is the identity rotation.
            Displacement single = Displacementd.CastAndNormalize(new Displacementd(0, 0, 0, 0, 0, 0, 2));
            Assert.True(Quaternion.identity.Equals(single.rotation));
        }
    }
}
