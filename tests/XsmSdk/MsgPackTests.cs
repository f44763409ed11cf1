/*
 * Tests the MessagePack serialization registry: values of each kind are written to a stream and
 * read back unchanged, and the stream form is compared with the buffer form. The tests also check
 * the error messages for wrong headers, reads from a stream that yields one byte per Read call,
 * extension values inside a map, and the widths of float values. A static constructor registers
 * the types once, before any test runs. RoundTrip and ReadFails are the shared helpers, and most
 * assertions go through them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;
using xde.unity.math;
using xde_types;
using Xunit;

namespace Tests.XsmSdk
{
    public class MsgPackTests
    {
        /// <summary>
        /// Runs once, before the first test, so every test finds the types registered and the hand
        /// plugin's factories loaded, including the one that round-trips hand parameters.
        /// </summary>
        static MsgPackTests()
        {
            TypeRegistry.RegisterTypes();
            new xde.client.hand.PluginFactory().loadFactories(new List<xde.client.IModuleFactory>());
        }

        /// <summary>
        /// Writes the value, rewinds the stream and reads into the registry's default value for T.
        /// The check that the reader stopped exactly at the end of the stream catches a reader that
        /// consumes too few bytes or too many.
        /// </summary>
        static T RoundTrip<T>(T value)
        {
            var s = new MemoryStream();
            Registry.Write(s, value);
            s.Position = 0;
            T back = Registry.DefaultValue<T>();
            Registry.Read(s, ref back);
            Assert.Equal(s.Length, s.Position);
            return back;
        }

        [Fact]
        public void ValuesComeBackThroughTheRegistry()
        {
            // The values straddle the MessagePack integer boundaries: 127/128 moves from positive
            // fixint to uint8, 255/256 to uint16 and 65535/65536 to uint32. On the negative side,
            // -32/-33 leaves negative fixint, -128/-129 leaves int8 and -32768/-32769 leaves
            // int16.
            foreach (int i in new[] { 0, 127, 128, 255, 256, 65535, 65536, int.MaxValue, -1, -32, -33, -128, -129, -32768, -32769, int.MinValue })
                Assert.Equal(i, RoundTrip(i));
            // 4294967295 is the largest uint32, and the shifted values need more than 32 bits, so
            // the 64-bit paths are covered too.
            foreach (long l in new[] { long.MaxValue, long.MinValue, 1L << 40, -(1L << 40), 4294967295L })
                Assert.Equal(l, RoundTrip(l));
            Assert.Equal(4000000000u, RoundTrip(4000000000u));
            Assert.Equal(1.5f, RoundTrip(1.5f));
            Assert.Equal(Math.PI, RoundTrip(Math.PI));
            Assert.False(RoundTrip(false));
            // Byte arrays of 300 and 70000 exceed the bin8 and bin16 limits of 255 and 65535. In
            // UTF-8 each 'é' takes two bytes, so the strings span 0 to 140000 bytes.
            foreach (int n in new[] { 0, 31, 32, 300, 70000 })
            {
                Assert.Equal(new string('é', n), RoundTrip(new string('é', n)));
                var bytes = new byte[n];
                // Seeding with n makes the random data the same on every run.
                new System.Random(n).NextBytes(bytes);
                Assert.Equal(bytes, RoundTrip(bytes));
            }
            Assert.Equal(new List<string> { "a", "bc" }, RoundTrip(new List<string> { "a", "bc" }));
            var map = RoundTrip(new Dictionary<string, List<int>> { { "x", new List<int> { 1, -2 } }, { "y", new List<int>() } });
            Assert.Equal(new[] { 1, -2 }, map["x"]);
            Assert.Empty(map["y"]);

            var pose = new Displacementd(1, -2, 3.25, 0, 0, Math.Sqrt(0.5), Math.Sqrt(0.5));
            Assert.Equal(pose, RoundTrip(pose));
            Assert.Equal(new Vector3(1, 2, 3), RoundTrip(new Vector3(1, 2, 3)));
            // Uses Equals because Unity's Quaternion == tolerates a small difference, while Equals
            // compares the components exactly.
            Assert.True(new Quaternion(0.5f, 0.5f, 0.5f, 0.5f).Equals(RoundTrip(new Quaternion(0.5f, 0.5f, 0.5f, 0.5f))));
            Assert.Equal(new Vector2d(0.1, 0.2), RoundTrip(new Vector2d(0.1, 0.2)));
            Assert.Equal(new Twist(1, 2, 3, 4, 5, 6), RoundTrip(new Twist(1, 2, 3, 4, 5, 6)));
            Assert.Equal(new Wrench(-1, 0, 1, 9, 8, 7), RoundTrip(new Wrench(-1, 0, 1, 9, 8, 7)));

            var data = new component_data { fullname = "scene/body", apiname = "core/RigidBody" };
            Assert.Equal(data, RoundTrip(data));

            var result = RoundTrip(new integration_result
            {
                scene_state = new byte[] { 0x80 }, compression_level = 2, bounding_box_min = new Vector3(-1, -1, -1),
                bounding_box_size = new Vector3(2, 2, 2), stats = new frame_stats { frame_size = 42, integrate_time = 0.5f }
            });
            Assert.Equal(new byte[] { 0x80 }, result.scene_state);
            Assert.Equal(2, result.compression_level);
            Assert.Equal(new Vector3(2, 2, 2), result.bounding_box_size);
            // Boxing both stats fields into one array checks the int and the float in a single
            // assertion.
            Assert.Equal(new object[] { 42, 0.5f }, new object[] { result.stats.frame_size, result.stats.integrate_time });

            var hand = xde_types.hand.xde_hand_parameters.random_value();
            var handBack = RoundTrip(hand);
            Assert.Equal(hand.H_palm_root, handBack.H_palm_root);
            // The test relies on random_value producing three fingers.
            Assert.Equal(3, handBack.fingers.Count);
            Assert.Equal(hand.fingers[2].finger_bones[0].mass, handBack.fingers[2].finger_bones[0].mass);
        }

        [Fact]
        public void PointListsThatComeBackEqualCompareEqual()
        {
            var points = new vector_vector3f { positions = new XSMList<Vector3> { new Vector3(1, 2, 3), new Vector3(-1, 0, 0.5f) } };
            var points3d = new vector_vector3d { positions = new XSMList<Vector3d> { new Vector3d(1, 2, 3) } };

            // Uses the types' == operator, so equal contents must compare equal after a round
            // trip.
            Assert.True(RoundTrip(points) == points);
            Assert.True(RoundTrip(points3d) == points3d);
        }

        [Fact]
        public void BufferFormMatchesStreamForm()
        {
            var value = xde_integration_result.random_value();
            var stream = new MemoryStream();
            Registry.Write(stream, value);
            int size = xde_integration_result.size(ref value);
            // Three spare bytes let serialize write at offset 3. This shows that it honours the
            // offset and returns the number of bytes it wrote, which must equal the stream form
            // byte for byte.
            var buffer = new byte[size + 3];
            Assert.Equal(size, xde_integration_result.serialize(buffer, value, 3));
            Assert.Equal(stream.ToArray(), new ArraySegment<byte>(buffer, 3, size));
            // GetSize reads the encoded object's total length from its header at the offset,
            // without decoding it.
            Assert.Equal((uint)size, MsgPackObject.GetSize(buffer, 3));
            var back = xde_integration_result.default_value();
            Assert.Equal(size, xde_integration_result.deserialize(buffer, ref back, 3));
            Assert.Equal(value.scene_state, back.scene_state);
            Assert.Equal(value.stats, back.stats);
        }

        /// <summary>
        /// Returns the exception thrown while reading the given bytes as a T, or null if the read
        /// succeeds.
        /// </summary>
        static Exception ReadFails<T>(params byte[] bytes)
        {
            T value = Registry.DefaultValue<T>();
            return Record.Exception(() => Registry.Read(new MemoryStream(bytes), ref value));
        }

        [Fact]
        public void WrongHeadersAreRefused()
        {
            // 0x05 is a positive fixint, and 0xa1 0x41 is a one-character fixstr. Each is given to
            // a reader that expects another kind.
            Assert.Equal("XMP : expected string header", ReadFails<string>(0x05).Message);
            Assert.Equal("expecting integer value", ReadFails<int>(0xa1, 0x41).Message);
            Assert.Equal("xsm : expecting a bin header", ReadFails<byte[]>(0xa1, 0x41).Message);
            // A bin8 header that announces five bytes is followed by only two, so the length check
            // must fail before the read.
            Assert.Equal("xsm : bin length exceeds stream", ReadFails<byte[]>(0xc4, 0x05, 1, 2).Message);
            // 0x80 is an empty map where an array is expected, and 0x90 is an empty array where a
            // map is expected.
            Assert.Equal("xsm : expecting a Array header", ReadFails<List<int>>(0x80).Message);
            Assert.Equal("xsm : expecting a Map header", ReadFails<Dictionary<string, int>>(0x90).Message);
            Assert.Equal("type System.Guid not registered", Record.Exception(() => Registry.getSerializer<Guid>()).Message);

            // the buffer form of an integer answers -1 for a foreign header instead of throwing
            int v = 0;
            Assert.Equal(1, xmp_integer.deserialize(new byte[] { 0xa1, 0x41 }, ref v, 0));
            Assert.Equal(-1, v);
        }

        /// <summary>A stream that hands out one byte per Read, as a socket stream may.</summary>
        class Trickle : MemoryStream
        {
            public Trickle(byte[] bytes) : base(bytes) { }
            /// <summary>
            /// Capping each read at one byte breaks any reader that assumes a single Read fills the
            /// requested count.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 1)); }
        }

        [Fact]
        public void ValuesAreReadWholeFromAStreamThatGivesFewBytesAtATime()
        {
            var s = new MemoryStream();
            Registry.Write(s, new byte[] { 1, 2, 3 });
            Registry.Write(s, -2.5);
            Registry.Write(s, 1.5f);
            Registry.Write(s, 7);
            var t = new Trickle(s.ToArray());
            byte[] bytes = Registry.DefaultValue<byte[]>();
            double d = 0;
            float f = 0;
            int i = 0;
            // The values are read in the order they were written, and each reader must keep
            // reading until its value is complete.
            Registry.Read(t, ref bytes);
            Registry.Read(t, ref d);
            Registry.Read(t, ref f);
            Registry.Read(t, ref i);
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
            Assert.Equal(-2.5, d);
            Assert.Equal(1.5f, f);
            Assert.Equal(7, i);
        }

        [Fact]
        public void ExtensionValuesInAMapAreCopiedWhole()
        {
            // {"t": a timestamp (fixext 4, type -1), "e": ext 8 of two bytes, "n": 5}
            var bytes = new byte[] { 0x83, 0xa1, (byte)'t', 0xd6, 0xff, 0, 0, 0, 1, 0xa1, (byte)'e', 0xc7, 0x02, 0x01, 0xaa, 0xbb, 0xa1, (byte)'n', 0x05 };
            var map = Registry.DefaultValue<HeterogeneousMap>();
            Registry.Read(new MemoryStream(bytes), ref map);
            // The timestamp entry copies to 6 bytes: the 0xd6 header, the type and four data
            // bytes. The ext 8 entry copies to 5: the 0xc7 header, the length, the type and two
            // data bytes.
            Assert.Equal(6, map.GetSerializedItem("t").Length);
            Assert.Equal(5, map.GetSerializedItem("e").Length);
            // Reading "n" correctly shows that the extension entries before it were skipped by
            // their exact lengths.
            Assert.Equal(5, map.GetItem<int>("n"));
        }

        [Fact]
        public void FloatsAreBigEndianAndAcceptEitherWidth()
        {
            var b = new byte[9];
            xmp_float.serialize(b, 1.0f, 0);
            // 0xca marks a float32, followed by 1.0f in big-endian IEEE form.
            Assert.Equal(new byte[] { 0xca, 0x3f, 0x80, 0, 0 }, new ArraySegment<byte>(b, 0, 5));
            double d = 0;
            // The double reader accepts the float32 encoding and reports all five bytes as
            // consumed.
            Assert.Equal(5, xmp_double.deserialize(b, ref d, 0));
            Assert.Equal(1.0, d);
            xmp_double.serialize(b, -2.5, 0);
            // 0xcb marks a float64. Its eight big-endian bytes fill the nine-byte buffer exactly.
            Assert.Equal(new byte[] { 0xcb, 0xc0, 0x04, 0, 0, 0, 0, 0, 0 }, b);
            float f = 0;
            // The float reader accepts the float64 encoding, consumes all nine bytes and narrows
            // -2.5 to a float.
            Assert.Equal(9, xmp_float.deserialize(b, ref f, 0));
            Assert.Equal(-2.5f, f);
        }
    }
}
