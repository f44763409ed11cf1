/*
 * Encodes and decodes finger_parameters as a two-element msgpack array: the finger-to-palm
 * displacement, then a nested array of finger bone parameters. The byte-array methods thread a
 * running offset through each element serializer and return the total bytes. deserialize reuses
 * any existing finger_bones list, grows its capacity when needed and fills new slots with default
 * values, then decodes each bone in place through the list's Data array. The stream Write and Read
 * pass both fields to Registry.
 */
using System;
using System.IO;

using xde;
using xde.unity.math;

using almedor.serialization.msgpack;

namespace xde_types.hand {

	public class xde_finger_parameters : ISerializer<finger_parameters> 
	{
		// -----------------------------------------------------
		// simple version. 
		// -----------------------------------------------------
		public static int size(ref finger_parameters _value) {
			int size=0;
			
			size+=almedor.serialization.msgpack.xsm_headers.headerSize3(2);
			 size += xde_displacementd.size(ref _value.H_finger_palm); 
			{ 
				// A null bone list adds nothing to the computed size.
				if (_value.finger_bones!=null)
				{
					size+=almedor.serialization.msgpack.xsm_headers.headerSize3(_value.finger_bones.Count);
					if (_value.finger_bones.Count>0)
					{							
						// When every bone encodes to the same length, one sample times Count gives
						// the total; for example, 3 bones of s bytes each add 3*s.
						if (xde_finger_bone_parameters.fixedSize)
						{		
							var v =_value.finger_bones[0]; 
							size+= _value.finger_bones.Count*xde_finger_bone_parameters.size(ref v);
						}
						else
						{
							// Otherwise each bone is sized on its own, because their encodings may
							// differ in length.
							for(int i=0;i<_value.finger_bones.Count;i++) {
var v=_value.finger_bones[i]; 
size+=xde_finger_bone_parameters.size(ref v);
							}
						}
					} 
				}
			}
			return size;
		}

		public static int serialize(byte[] dest, finger_parameters value, int offset) {
			int size=0;
			

			size+=almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset+size);
			 size += xde_displacementd.serialize(dest, value.H_finger_palm, offset+size); 
			{
				{
					// This nested header carries the bone count, which deserialize reads back as
					// numEnts.
					size+=almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.finger_bones.Count, offset+size);
					for(int i=0;i<value.finger_bones.Count;i++) {
size+=xde_finger_bone_parameters.serialize(dest, value.finger_bones[i], offset+size);
					}
				}
			}

			return size;
		}

		public static int deserialize(byte[] src, ref finger_parameters _value, int offset) {
			int size=0;
			int temp=0;
			
			size+=almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+size, ref temp);
			 size += xde_displacementd.deserialize(src, ref _value.H_finger_palm, offset+size); 
			
			{
				int numEnts=0;
				size+=almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset+size, ref numEnts);
				// With no list yet, a list sized for numEnts is created and its first numEnts
				// slots are set to default values.
				if (_value.finger_bones==null) 
				{
					_value.finger_bones=new global::XSMList<finger_bone_parameters>(numEnts);
					// we need to init them. 
					for(int i=0;i<numEnts;i++)
					{
						_value.finger_bones[i]=xde_finger_bone_parameters.default_value();
					}
				}
				else
				{
					// An existing list grows only when its capacity is below numEnts, and only the
					// slots from the old capacity up to numEnts are defaulted; for example,
					// capacity 2 and numEnts 5 defaults slots 2, 3 and 4.
					if (_value.finger_bones.Capacity<numEnts)
					{
						int oldCount=_value.finger_bones.Capacity;
						_value.finger_bones.Capacity=numEnts;
						// we need to init them. 
						for(int i=oldCount;i<numEnts;i++)
						{
							_value.finger_bones[i]=xde_finger_bone_parameters.default_value();
						}
					}
				}
				
				// Count is set to numEnts whether the list shrank or grew, and each bone is
				// decoded by reference straight into its Data slot.
				_value.finger_bones.Count=numEnts;
				for(int i=0;i<numEnts;i++) {
size += xde_finger_bone_parameters.deserialize(src, ref _value.finger_bones.Data[i], offset+size);
				}
			}

			return size;
		}

		public static bool fixedSize {
			get {
				// The bone list has a variable length, so this type is never fixed size.
				return false;
			}
		}

		public static finger_parameters default_value() { return new finger_parameters(){
H_finger_palm=xde_displacementd.default_value(), 
finger_bones=new global::XSMList<finger_bone_parameters>() }; }


		public static finger_parameters random_value() { 
			finger_parameters _value=new finger_parameters();
			_value.H_finger_palm= xde_displacementd.random_value(); 
			// Random values always hold exactly three bones.
			var n= 3;
			_value.finger_bones=new global::XSMList<finger_bone_parameters>(n);
			for(int i=0;i<n;i++) {
				_value.finger_bones.Add(xde_finger_bone_parameters.random_value());
			} 
			return _value;
		}


		// -----------------------------------------------------
		// ISerializer interface version.
		// -----------------------------------------------------

		public void Write(Stream dest, finger_parameters value) {
		
			almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
			Registry.Write(dest, value.H_finger_palm);

			Registry.Write(dest, value.finger_bones);

		}
		
		public void Read(Stream src, ref finger_parameters value) {
			almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
			Registry.Read(src, ref value.H_finger_palm);

			Registry.Read(src, ref value.finger_bones);

		}	
		 public finger_parameters DefaultValue() {
		  return default_value();
		  }
	 } // class


} //xde.types ns
