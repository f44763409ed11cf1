/*
 * Encodes and decodes openvr_frame as an array header followed by, in order, the headset sensor,
 * the right and left hand sensors, the right and left button vectors and the tracker list. size,
 * serialize and deserialize walk these fields on a byte array with a running total that each
 * returns, and hand every sensor to xde_openvr_sensor. Write and Read follow the same order
 * through Registry on a Stream. The decoder fills an existing frame in place and reuses tracker
 * instances where the list already has room.
 */
using xde.unity.math;
using System;
using System.Linq;
using System.IO;
using almedor.serialization.msgpack;


namespace xde_types {
    public class xde_openvr_frame : ISerializer< openvr_frame >{

		public static int size( ref openvr_frame _value ){
            int data = 0;
            data += xsm_headers.headerSize3(7);
            // hmd, right_hand and left_hand must be non-null, since xde_openvr_sensor.size reads
            // their fields.
            data += xde_openvr_sensor.size( ref _value.hmd );
            data += xde_openvr_sensor.size( ref _value.right_hand );
            data += xde_openvr_sensor.size( ref _value.left_hand );
            data += xde_vector_int.size( ref _value.right_hand_buttons );
            data += xde_vector_int.size( ref _value.left_hand_buttons );
            if(_value.trackers != null) {
                data += xsm_headers.headerSize3(_value.trackers.Count);
                if(_value.trackers.Count > 0) {
                    // xde_openvr_sensor.fixedSize is true only when all of its field encoders are
                    // fixed. In that case, for example, 4 trackers of 50 bytes add 200 bytes plus
                    // the list header.
                    if (xde_openvr_sensor.fixedSize){
                        openvr_sensor first = _value.trackers[0];
                        data += _value.trackers.Count * xde_openvr_sensor.size( ref first );
                    } else {
                        for(int i = 0; i < _value.trackers.Count; i++){
                            openvr_sensor d = _value.trackers[i];
                            data += xde_openvr_sensor.size( ref d );
                        }
                    }
                }
            }
            return data;
        }

        public static int serialize( byte[] dest , openvr_frame value , int offset ){
            int data = 0;
            // Each field is written at offset + data, so the nested sensors land one after
            // another. Each sensor's returned length moves the next one past it.
            data += xsm_headers.serializeArrayHeader( dest , 7 , offset + data );
            data += xde_openvr_sensor.serialize( dest , value.hmd , offset + data );
            data += xde_openvr_sensor.serialize( dest , value.right_hand , offset + data );
            data += xde_openvr_sensor.serialize( dest , value.left_hand , offset + data );
            data += xde_vector_int.serialize( dest , value.right_hand_buttons , offset + data );
            data += xde_vector_int.serialize( dest , value.left_hand_buttons , offset + data );
            // trackers must be non-null here, because its Count is read directly. The count in
            // this header tells deserialize how many sensors follow.
            data += xsm_headers.serializeArrayHeader(dest,value.trackers.Count,offset + data);
            for (int indextrackers=0; indextrackers < value.trackers.Count; indextrackers++) {
                data += xde_openvr_sensor.serialize(dest,value.trackers[indextrackers],offset + data);
            }
            return data;
        }

        /// <summary>
        /// _value and its three sensors must already be instances, since
        /// xde_openvr_sensor.deserialize assigns into their fields. A frame from default_value
        /// meets this.
        /// </summary>
        public static int deserialize( byte[] src , ref openvr_frame _value , int offset ){
            int data = 0;
            int arraySize1=0;
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize1);
            data += xde_openvr_sensor.deserialize( src , ref _value.hmd , offset + data );
            data += xde_openvr_sensor.deserialize( src , ref _value.right_hand , offset + data );
            data += xde_openvr_sensor.deserialize( src , ref _value.left_hand , offset + data );
            data += xde_vector_int.deserialize( src , ref _value.right_hand_buttons , offset + data );
            data += xde_vector_int.deserialize( src , ref _value.left_hand_buttons , offset + data );
            int arraySize2=0;
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize2);

            // A missing list is created with capacity for the decoded count, and every slot gets a
            // default sensor so the ref reads below have an instance to fill.
            if (_value.trackers == null)
            {
                _value.trackers = new XSMList<openvr_sensor>( arraySize2);
                for(int i = 0; i < arraySize2; i++){
                    _value.trackers[i] = xde_openvr_sensor.default_value();
                }
            }
            else if(_value.trackers.Capacity < arraySize2){
                int oldCapacity = _value.trackers.Capacity;
                _value.trackers.Capacity = arraySize2;
                for (int i = oldCapacity; i < arraySize2; i++)
                {
                    _value.trackers[i] = xde_openvr_sensor.default_value();
                }
            }
            // Count is set to the decoded length. The loop then decodes into Data[index] by ref,
            // so the stored sensor itself is filled.
            _value.trackers.Count = arraySize2;
            for (int index=0; index < arraySize2; index++) {
                data += xde_openvr_sensor.deserialize(src , ref _value.trackers.Data[index] , offset + data );
            }
            return data;
        }

        /// <summary>
        /// Must keep serialize's field order, so both paths produce the same sequence of values.
        /// </summary>
        public void Write( Stream dest , openvr_frame value ){
            xsm_headers.WriteArrayHeader(7, dest);
            Registry.Write<openvr_sensor>( dest , value.hmd );
            Registry.Write<openvr_sensor>( dest , value.right_hand );
            Registry.Write<openvr_sensor>( dest , value.left_hand );
            Registry.Write<vector_int>( dest , value.right_hand_buttons );
            Registry.Write<vector_int>( dest , value.left_hand_buttons );
            Registry.Write<XSMList<openvr_sensor> >( dest , value.trackers );
        }

        /// <summary>
        /// Fills value's fields in place after reading past the header, so value must already be an
        /// instance.
        /// </summary>
        public void Read( Stream src , ref openvr_frame value ){
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<openvr_sensor>( src , ref value.hmd );
            Registry.Read<openvr_sensor>( src , ref value.right_hand );
            Registry.Read<openvr_sensor>( src , ref value.left_hand );
            Registry.Read<vector_int>( src , ref value.right_hand_buttons );
            Registry.Read<vector_int>( src , ref value.left_hand_buttons );
            Registry.Read<XSMList<openvr_sensor> >( src , ref value.trackers );
        }

        /// <summary>
        /// Always false, because the tracker list length varies.
        /// </summary>
        public static bool fixedSize { get { return false; } }

		public openvr_frame DefaultValue(){ return default_value(); }

		/// <summary>
		/// All three sensors are default instances, and trackers is an empty, non-null list. This
		/// gives deserialize and serialize the non-null fields they dereference.
		/// </summary>
		public static openvr_frame default_value(){
            return new openvr_frame()
            {
                hmd=xde_openvr_sensor.default_value(), right_hand=xde_openvr_sensor.default_value(), left_hand=xde_openvr_sensor.default_value(), right_hand_buttons=xde_vector_int.default_value(), left_hand_buttons=xde_vector_int.default_value(), trackers=new XSMList<openvr_sensor>() 
            };
        }

		/// <summary>
		/// Always builds exactly three random trackers.
		/// </summary>
		public static openvr_frame random_value(){
            openvr_frame d = new openvr_frame ();
            d.hmd = xde_openvr_sensor.random_value();
            d.right_hand = xde_openvr_sensor.random_value();
            d.left_hand = xde_openvr_sensor.random_value();
            d.right_hand_buttons = xde_vector_int.random_value();
            d.left_hand_buttons = xde_vector_int.random_value();
            int trackersCount=3;
            d.trackers = new XSMList<openvr_sensor>(trackersCount);
            for(int i = 0; i < trackersCount; i++){
                d.trackers.Add(xde_openvr_sensor.random_value());
            }
            return d;
        }

	}

}
