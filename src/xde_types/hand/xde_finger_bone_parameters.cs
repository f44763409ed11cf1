/*
 * Encodes and decodes finger_bone_parameters as a three-element msgpack array holding length,
 * radius and mass in that order. The static byte-array methods thread a running offset through
 * each field, so every field starts where the previous one ended, and each returns the total bytes
 * written or read. size sums the header and field sizes in the same order that serialize writes
 * them. The stream-based Write and Read send each field through Registry with the same header and
 * field order.
 */
using System.IO;

using xde;
using xde.unity.math;

using almedor.serialization.msgpack;

namespace xde_types.hand {
	public class xde_finger_bone_parameters : ISerializer<finger_bone_parameters> 
	{
		// -----------------------------------------------------
		// simple version. 
		// -----------------------------------------------------
		public static int size(ref finger_bone_parameters _value) {
			int size=0;
			
			// The header count of 3 must match the number of fields written by serialize and Write
			// and read by deserialize and Read.
			size+=almedor.serialization.msgpack.xsm_headers.headerSize3(3);
			size += xde_double.size(ref _value.length); 
			size += xde_double.size(ref _value.radius); 
			size += xde_double.size(ref _value.mass); 
			return size;
		}

		public static int serialize(byte[] dest, finger_bone_parameters value, int offset) {
			int size=0;
			

			size+=almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset+size);
			size += xde_double.serialize(dest, value.length, offset+size); 
			size += xde_double.serialize(dest, value.radius, offset+size); 
			size += xde_double.serialize(dest, value.mass, offset+size); 

			return size;
		}

		/// <summary>
		/// Fills _value in place and returns the number of bytes consumed from offset.
		/// </summary>
		public static int deserialize(byte[] src, ref finger_bone_parameters _value, int offset) {
			int size=0;
			int temp=0;
			
			// The decoded element count goes into temp, and the three fields are then read in
			// fixed order after it.
			size+=almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+size, ref temp);
			size += xde_double.deserialize(src, ref _value.length, offset+size); 
			size += xde_double.deserialize(src, ref _value.radius, offset+size); 
			size += xde_double.deserialize(src, ref _value.mass, offset+size); 
			return size;
		}

		/// <summary>
		/// The struct is fixed size only when every field's encoding is, which here reduces to
		/// xde_double.fixedSize.
		/// </summary>
		public static bool fixedSize {
			get {
				if (!xde_double.fixedSize ) { return false; }
				if (!xde_double.fixedSize ) { return false; }
				if (!xde_double.fixedSize ) { return false; }
				return true;
			}
		}

		public static finger_bone_parameters default_value() { return new finger_bone_parameters(){
length=xde_double.default_value(), 
radius=xde_double.default_value(), 
mass=xde_double.default_value() }; }


		public static finger_bone_parameters random_value() { return new finger_bone_parameters(){length=xde_double.random_value(), radius=xde_double.random_value(), mass=xde_double.random_value()}; }


		// -----------------------------------------------------
		// ISerializer interface version.
		// -----------------------------------------------------

		public void Write(Stream dest, finger_bone_parameters value) {
		
			// Field order must match Read and the byte-array methods, or a value written one way
			// will decode with its fields swapped.
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3, dest);
			Registry.Write(dest, value.length);

			Registry.Write(dest, value.radius);

			Registry.Write(dest, value.mass);

		}
		
		public void Read(Stream src, ref finger_bone_parameters value) {
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			Registry.Read(src, ref value.length);

			Registry.Read(src, ref value.radius);

			Registry.Read(src, ref value.mass);

		}	
		 public finger_bone_parameters DefaultValue() {
		  return default_value();
		  }
	 } // class


} //xde.types ns
