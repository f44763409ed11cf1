/*
 * Encodes and decodes leap_hand_data as an array of nine values, in this order: hand id, left
 * flag, confidence, palm, wrist and elbow displacements, palm and arm widths, then the finger
 * list. size, serialize and deserialize work on a byte array at an offset and each return the
 * bytes they cover. xde_leap_frame adds these counts to place hands back to back. Write and Read
 * carry the same layout through Registry on a Stream. The encoding holds values only, with no
 * field names, so every path must visit the fields in one order.
 */
using xde.unity.math;
using System;
using System.Linq;
using System.IO;
using almedor.serialization.msgpack;


namespace xde_types {
    public class xde_leap_hand_data : ISerializer< leap_hand_data >{

		public static int size( ref leap_hand_data _value ){
            int data = 0;
            // The header declares nine elements: eight single fields plus the finger list,
            // matching the values serialize writes.
            data += xsm_headers.headerSize3(9);
            data += xde_int.size( ref _value.hand_id );
            data += xde_bool.size( ref _value.is_left );
            data += xde_float.size( ref _value.confidence );
            data += xde_displacementf.size( ref _value.palm_position );
            data += xde_displacementf.size( ref _value.wrist_position );
            data += xde_displacementf.size( ref _value.elbow_position );
            data += xde_float.size( ref _value.palm_width );
            data += xde_float.size( ref _value.arm_width );
            // A null finger list contributes nothing. For three fingers, the total gains
            // headerSize3(3) plus the three finger sizes.
            if(_value.fingers != null) {
                data += xsm_headers.headerSize3(_value.fingers.Count);
                if(_value.fingers.Count > 0) {
                    // When finger records report a fixed size, Count times the first finger's size
                    // replaces the loop. For example, 5 fingers of 40 bytes would add 200 bytes.
                    if (xde_leap_finger_data.fixedSize){
                        leap_finger_data first = _value.fingers[0];
                        data += _value.fingers.Count * xde_leap_finger_data.size( ref first );
                    } else {
                        for(int i = 0; i < _value.fingers.Count; i++){
                            leap_finger_data d = _value.fingers[i];
                            data += xde_leap_finger_data.size( ref d );
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// dest needs size(ref value) free bytes from offset, since every field is written at
        /// offset plus the running total. The return value is that total.
        /// </summary>
        public static int serialize( byte[] dest , leap_hand_data value , int offset ){
            int data = 0;
            data += xsm_headers.serializeArrayHeader( dest , 9 , offset + data );
            data += xde_int.serialize( dest , value.hand_id , offset + data );
            data += xde_bool.serialize( dest , value.is_left , offset + data );
            data += xde_float.serialize( dest , value.confidence , offset + data );
            data += xde_displacementf.serialize( dest , value.palm_position , offset + data );
            data += xde_displacementf.serialize( dest , value.wrist_position , offset + data );
            data += xde_displacementf.serialize( dest , value.elbow_position , offset + data );
            data += xde_float.serialize( dest , value.palm_width , offset + data );
            data += xde_float.serialize( dest , value.arm_width , offset + data );
            // fingers must be non-null here, because its Count is read directly.
            data += xsm_headers.serializeArrayHeader(dest,value.fingers.Count,offset + data);
            for (int indexfingers=0; indexfingers < value.fingers.Count; indexfingers++) {
                data += xde_leap_finger_data.serialize(dest,value.fingers[indexfingers],offset + data);
            }
            return data;
        }

        /// <summary>
        /// _value must already be an instance, because every field is assigned into it.
        /// xde_leap_frame meets this by filling its list slots with default_value before calling
        /// here.
        /// </summary>
        public static int deserialize( byte[] src , ref leap_hand_data _value , int offset ){
            int data = 0;
            int arraySize1=0;
            // Reading the header advances data, so hand_id is read just after it.
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize1);
            data += xde_int.deserialize( src , ref _value.hand_id , offset + data );
            data += xde_bool.deserialize( src , ref _value.is_left , offset + data );
            data += xde_float.deserialize( src , ref _value.confidence , offset + data );
            data += xde_displacementf.deserialize( src , ref _value.palm_position , offset + data );
            data += xde_displacementf.deserialize( src , ref _value.wrist_position , offset + data );
            data += xde_displacementf.deserialize( src , ref _value.elbow_position , offset + data );
            data += xde_float.deserialize( src , ref _value.palm_width , offset + data );
            data += xde_float.deserialize( src , ref _value.arm_width , offset + data );
            int arraySize2=0;
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize2);

            // A missing list is created with capacity for the decoded count, and each slot gets a
            // default finger to decode into.
            if (_value.fingers == null)
            {
                _value.fingers = new XSMList<leap_finger_data>( arraySize2);
                for(int i = 0; i < arraySize2; i++){
                    _value.fingers[i] = xde_leap_finger_data.default_value();
                }
            }
            else if(_value.fingers.Capacity < arraySize2){
                int oldCapacity = _value.fingers.Capacity;
                _value.fingers.Capacity = arraySize2;
                for (int i = oldCapacity; i < arraySize2; i++)
                {
                    _value.fingers[i] = xde_leap_finger_data.default_value();
                }
            }
            // For example, 5 decoded fingers set Count to 5, and the loop then fills slots 0 to 4
            // by ref through Data.
            _value.fingers.Count = arraySize2;
            for (int index=0; index < arraySize2; index++) {
                data += xde_leap_finger_data.deserialize(src , ref _value.fingers.Data[index] , offset + data );
            }
            return data;
        }

        /// <summary>
        /// Emits the same nine-value layout as serialize, handing each field to Registry under its
        /// type.
        /// </summary>
        public void Write( Stream dest , leap_hand_data value ){
            xsm_headers.WriteArrayHeader(9, dest);
            Registry.Write<int>( dest , value.hand_id );
            Registry.Write<bool>( dest , value.is_left );
            Registry.Write<float>( dest , value.confidence );
            Registry.Write<Displacement>( dest , value.palm_position );
            Registry.Write<Displacement>( dest , value.wrist_position );
            Registry.Write<Displacement>( dest , value.elbow_position );
            Registry.Write<float>( dest , value.palm_width );
            Registry.Write<float>( dest , value.arm_width );
            Registry.Write<XSMList<leap_finger_data> >( dest , value.fingers );
        }

        /// <summary>
        /// Fills value's fields in place, in Write's order, after reading past the header.
        /// </summary>
        public void Read( Stream src , ref leap_hand_data value ){
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>( src , ref value.hand_id );
            Registry.Read<bool>( src , ref value.is_left );
            Registry.Read<float>( src , ref value.confidence );
            Registry.Read<Displacement>( src , ref value.palm_position );
            Registry.Read<Displacement>( src , ref value.wrist_position );
            Registry.Read<Displacement>( src , ref value.elbow_position );
            Registry.Read<float>( src , ref value.palm_width );
            Registry.Read<float>( src , ref value.arm_width );
            Registry.Read<XSMList<leap_finger_data> >( src , ref value.fingers );
        }

        /// <summary>
        /// Always false, because the finger list length varies from hand to hand.
        /// </summary>
        public static bool fixedSize { get { return false; } }

		public leap_hand_data DefaultValue(){ return default_value(); }

		/// <summary>
		/// Every field takes its encoder's default. fingers is an empty, non-null list, so
		/// serialize sees a count of zero.
		/// </summary>
		public static leap_hand_data default_value(){
            return new leap_hand_data()
            {
                hand_id=xde_int.default_value(), is_left=xde_bool.default_value(), confidence=xde_float.default_value(), palm_position=xde_displacementf.default_value(), wrist_position=xde_displacementf.default_value(), elbow_position=xde_displacementf.default_value(), palm_width=xde_float.default_value(), arm_width=xde_float.default_value(), fingers=new XSMList<leap_finger_data>() 
            };
        }

		/// <summary>
		/// Always builds a hand with exactly three random fingers.
		/// </summary>
		public static leap_hand_data random_value(){
            leap_hand_data d = new leap_hand_data ();
            d.hand_id = xde_int.random_value();
            d.is_left = xde_bool.random_value();
            d.confidence = xde_float.random_value();
            d.palm_position = xde_displacementf.random_value();
            d.wrist_position = xde_displacementf.random_value();
            d.elbow_position = xde_displacementf.random_value();
            d.palm_width = xde_float.random_value();
            d.arm_width = xde_float.random_value();
            int fingersCount=3;
            d.fingers = new XSMList<leap_finger_data>(fingersCount);
            for(int i = 0; i < fingersCount; i++){
                d.fingers.Add(xde_leap_finger_data.random_value());
            }
            return d;
        }

	}

}
