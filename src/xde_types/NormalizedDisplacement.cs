/*
 * Packs a Displacement into a byte array or stream at one of four compression levels, and rebuilds
 * it while working out which level was used. Level 0 hands the whole displacement to
 * xde_displacementf. Levels 1–3 pass it through ReducedDisplacement's compress1/2/3 and store the
 * result with xde_bin. Reading tells the forms apart by the first byte: 196 means compressed, and
 * the length byte after it picks the level. The Vector3.one/Vector3.zero pair given to
 * ReducedDisplacement on write is the same pair given to Expand on read.
 */
#pragma warning disable 108

using System;
using System.IO;
using System.Collections.Generic;
using ArrayList = System.Collections.Generic.List<object>;
using xde.unity.math;
using almedor.serialization.msgpack;

using xde.types.compress;

namespace xde_types
{
/// <summary>
/// A displacement paired with the compression level the serializers should use for it; after a read
/// the level says which form was found.
/// </summary>
public struct NormalizedDisplacement {
	/// <summary>
	/// Level 0 means the displacement is written in full, not run through ReducedDisplacement.
	/// </summary>
	public NormalizedDisplacement(Displacement d) {
		compression_level = 0;
		displacement = d;
	}
	public int compression_level;
	public Displacement displacement;
	/// <summary>
	/// Two values are equal only if both the level and the displacement match, so one pose held at
	/// level 0 and at level 1 compares unequal.
	/// </summary>
	public override bool Equals(object d)
	{
		return d is NormalizedDisplacement && compression_level.Equals(((NormalizedDisplacement)d).compression_level) && displacement.Equals(((NormalizedDisplacement)d).displacement);
	}
	public override int GetHashCode()
	{
		// Combines the same two fields Equals compares, so equal values give equal hashes.
		return 0 ^ compression_level.GetHashCode() ^ displacement.GetHashCode();
	}
	public static bool operator ==(NormalizedDisplacement l, NormalizedDisplacement r)
	{
		if (System.Object.ReferenceEquals(l, null))
		{
			return System.Object.ReferenceEquals(r, null);
		}
		if (System.Object.ReferenceEquals(r, null))
		{
			return false;
		}
		// Field-by-field comparison matching Equals: level first, then displacement.
		return (
			true
		&&	l.compression_level == r.compression_level
		&&	l.displacement == r.displacement
		);
	}
	public static bool operator !=(NormalizedDisplacement l, NormalizedDisplacement r) { return !(l==r); }
	}
	public class xde_normalized_displacementf : ISerializer<NormalizedDisplacement> {
		public static bool fixedSize => false;
		/// <summary>
		/// Levels 1, 2 and 3 give 14, 11 and 10 bytes: the two header bytes that deserialize
		/// checks, plus payloads of 12, 9 and 8. Any other level, negative ones included, throws.
		/// </summary>
		public static int size(ref NormalizedDisplacement value) {
		  if (value.compression_level == 0)
		   return xde_displacementf.size(ref value.displacement);
		  if (value.compression_level == 1)
		   return 14;
		  if (value.compression_level == 2)
		   return 11;
		  if (value.compression_level == 3)
		   return 10;
		  else
		   throw new Exception("invalid compression level");
		}
		/// <summary>
		/// Chooses the encoding from compression_level; levels above 0 are compressed first and
		/// then written as a length-prefixed binary blob by xde_bin.
		/// </summary>
		public static int serialize(byte[] dest, NormalizedDisplacement value, int offset) {
		    switch (value.compression_level)
		    {
		      case 0:
		        return xde_displacementf.serialize(dest, value.displacement, offset);
		      case 1:
		        // The same one/zero pair is passed to Expand when reading, so the parameters match
		        // on both ends.
		        var rc1 = new ReducedDisplacement(UnityEngine.Vector3.one,UnityEngine.Vector3.zero,value.displacement);
		        return xde_bin.serialize(dest,rc1.compress1(),offset);
		      case 2:
		        var rc2 = new ReducedDisplacement(UnityEngine.Vector3.one,UnityEngine.Vector3.zero,value.displacement);
		        return xde_bin.serialize(dest,rc2.compress2(),offset);
		      case 3:
		        var rc3 = new ReducedDisplacement(UnityEngine.Vector3.one,UnityEngine.Vector3.zero,value.displacement);
		        return xde_bin.serialize(dest,rc3.compress3(),offset);
		      default:
		        throw new Exception("compression level outside range");
		    }
		}
		/// <summary>
		/// The stream counterpart of serialize. It uses the same level switch but writes through
		/// the msgpack Registry, and it throws for levels outside 0–3.
		/// </summary>
		public void Write(Stream dest, NormalizedDisplacement value) {
		    switch (value.compression_level)
		    {
		      case 0:
		        almedor.serialization.msgpack.Registry.Write(dest, value.displacement);
		        break;
		      case 1:
		        {
		          var rc1 = new ReducedDisplacement(UnityEngine.Vector3.one,UnityEngine.Vector3.zero,value.displacement);
		          almedor.serialization.msgpack.Registry.Write(dest, rc1.compress1());
		        }
		        break;
		      case 2:
		        {
		          var rc2 = new ReducedDisplacement(UnityEngine.Vector3.one,UnityEngine.Vector3.zero,value.displacement);
		          almedor.serialization.msgpack.Registry.Write(dest, rc2.compress2());
		        }
		        break;
		      case 3:
		        {
		          var rc3 = new ReducedDisplacement(UnityEngine.Vector3.one,UnityEngine.Vector3.zero,value.displacement);
		          almedor.serialization.msgpack.Registry.Write(dest, rc3.compress3());
		        }
		        break;
		      default:
		        throw new Exception("compression level outside range");
		    }
		}
		/// <summary>
		/// Returns 14, 11 or 10 for compressed data, matching size for that level; level-0 data
		/// returns whatever xde_displacementf.deserialize returns.
		/// </summary>
		public static int deserialize(byte[] src, ref NormalizedDisplacement value, int offset) {
		    // Any first byte other than 196 is taken as a full level-0 displacement.
		    if (src[offset] == 196)
		    {
		      var rd = new ReducedDisplacement();
		      // The second byte is the payload length, and only 12, 9 or 8 are accepted. For
		      // example, 9 selects level 2, uncompress2 reads from offset+2, and the result is 2 +
		      // 9 = 11.
		      int length = src[offset+1];
		      int return_offset;
		      switch (length)
		      {
		        case 12:
		          {
		            value.compression_level = 1;
		            rd = ReducedDisplacement.uncompress1(src,offset+2);
		            return_offset = 14;
		          }
		          break;
		        case 9:
		          {
		            value.compression_level = 2;
		            rd = ReducedDisplacement.uncompress2(src,offset+2);
		            return_offset = 11;
		          }
		          break;
		        case 8:
		          {
		            value.compression_level = 3;
		            rd = ReducedDisplacement.uncompress3(src,offset+2);
		            return_offset = 10;
		          }
		          break;
		        default:
		          throw new Exception("unexpected length for compressed displacement");
		      }
		      // The level is restored from the length, so a round trip keeps the level the writer
		      // chose.
		      value.displacement = rd.Expand(UnityEngine.Vector3.one, UnityEngine.Vector3.zero);
		      return return_offset;
		    }
		    else
		    {
		      value.compression_level = 0;
		      return xde_displacementf.deserialize(src, ref value.displacement, offset);
		    }
		}
		public void Read(Stream src, ref NormalizedDisplacement value) {
		    // Reads one byte to choose the branch, as deserialize does with src[offset].
		    if (src.ReadByte() == 196)
		    {
		      var rd = new ReducedDisplacement();
		      int length = src.ReadByte();
		      // The whole payload is buffered first so the uncompress methods can read it from
		      // index 0.
		      var buff = new byte[length];
		      src.Read(buff,0,length);
		      switch (length)
		      {
		        case 12:
		          {
		            value.compression_level = 1;
		            rd = ReducedDisplacement.uncompress1(buff,0);
		          }
		          break;
		        case 9:
		          {
		            value.compression_level = 2;
		            rd = ReducedDisplacement.uncompress2(buff,0);
		          }
		          break;
		        case 8:
		          {
		            value.compression_level = 3;
		            rd = ReducedDisplacement.uncompress3(buff,0);
		          }
		          break;
		        default:
		          throw new Exception("unexpected length for compressed displacement");
		      }
		      value.displacement = rd.Expand(UnityEngine.Vector3.one, UnityEngine.Vector3.zero);
		    }
		    else
		    {
		      // Reads seven floats one at a time: rotation x, y, z, w, then position x, y, z.
		      value.compression_level = 0;
		      {
		        value.displacement = new xde.unity.math.Displacement();
		        float val = 0f;
		        almedor.serialization.msgpack.Registry.Read(src, ref val);
		        value.displacement.rotation.x = val;
		        almedor.serialization.msgpack.Registry.Read(src, ref val);
		        value.displacement.rotation.y = val;
		        almedor.serialization.msgpack.Registry.Read(src, ref val);
		        value.displacement.rotation.z = val;
		        almedor.serialization.msgpack.Registry.Read(src, ref val);
		        value.displacement.rotation.w = val;
		        almedor.serialization.msgpack.Registry.Read(src, ref val);
		        value.displacement.position.x = val;
		        almedor.serialization.msgpack.Registry.Read(src, ref val);
		        value.displacement.position.y = val;
		        almedor.serialization.msgpack.Registry.Read(src, ref val);
		        value.displacement.position.z = val;
		      }
		    }
		}
		public NormalizedDisplacement DefaultValue() { return default_value(); }
		/// <summary>
		/// The default is the identity displacement at level 0, which is written uncompressed.
		/// </summary>
		public static NormalizedDisplacement default_value() {
			NormalizedDisplacement v = new NormalizedDisplacement() { compression_level = 0, displacement = xde.unity.math.Displacement.identity,  };
			return v;
		}
		public static NormalizedDisplacement random_value() {
			// Uses level 1, so a round trip of this value runs through compress1 and uncompress1.
			NormalizedDisplacement v = new NormalizedDisplacement() { compression_level = 1, displacement = xde_displacementf.random_value(),  };
			return v;
		}
	}
}
