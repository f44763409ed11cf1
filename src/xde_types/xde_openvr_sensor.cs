/*
 * Encodes and decodes openvr_sensor as a six-value array, in this order: connected flag,
 * pose-valid flag, position, velocity, id and role. The record holds no lists. size is therefore a
 * plain sum of the header and the field sizes, and fixedSize depends only on the field encoders.
 * xde_openvr_frame calls these static methods for the headset, both hands and each tracker, and
 * chains them by the byte counts they return. Write and Read carry the same layout over a Stream
 * through Registry.
 */
using xde.unity.math;
using System.IO;
using almedor.serialization.msgpack;


namespace xde_types {
    public class xde_openvr_sensor : ISerializer< openvr_sensor >{

		public static int size( ref openvr_sensor _value ){
            int data = 0;
            // The header counts six, one for each field written below.
            data += xsm_headers.headerSize3(6);
            data += xde_bool.size( ref _value.is_connected );
            data += xde_bool.size( ref _value.pose_is_valid );
            data += xde_displacementf.size( ref _value.position );
            data += xde_twistd.size( ref _value.velocity );
            data += xde_int.size( ref _value.id );
            data += xde_int.size( ref _value.role );
            return data;
        }

        /// <summary>
        /// dest needs size(ref value) free bytes from offset. Each field goes at offset + data, and
        /// the total written is returned so the caller can step past this sensor.
        /// </summary>
        public static int serialize( byte[] dest , openvr_sensor value , int offset ){
            int data = 0;
            data += xsm_headers.serializeArrayHeader( dest , 6 , offset + data );
            data += xde_bool.serialize( dest , value.is_connected , offset + data );
            data += xde_bool.serialize( dest , value.pose_is_valid , offset + data );
            data += xde_displacementf.serialize( dest , value.position , offset + data );
            data += xde_twistd.serialize( dest , value.velocity , offset + data );
            data += xde_int.serialize( dest , value.id , offset + data );
            data += xde_int.serialize( dest , value.role , offset + data );
            return data;
        }

        /// <summary>
        /// _value must already be an instance, since each field is assigned into it. The returned
        /// count lets xde_openvr_frame start the next sensor right after this one.
        /// </summary>
        public static int deserialize( byte[] src , ref openvr_sensor _value , int offset ){
            int data = 0;
            int arraySize1=0;
            // Reading the header advances data, so is_connected is read just after it.
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize1);
            data += xde_bool.deserialize( src , ref _value.is_connected , offset + data );
            data += xde_bool.deserialize( src , ref _value.pose_is_valid , offset + data );
            data += xde_displacementf.deserialize( src , ref _value.position , offset + data );
            data += xde_twistd.deserialize( src , ref _value.velocity , offset + data );
            data += xde_int.deserialize( src , ref _value.id , offset + data );
            data += xde_int.deserialize( src , ref _value.role , offset + data );
            return data;
        }

        /// <summary>
        /// Must match serialize's order: the two flags, position, velocity, id, then role.
        /// </summary>
        public void Write( Stream dest , openvr_sensor value ){
            xsm_headers.WriteArrayHeader(6, dest);
            Registry.Write<bool>( dest , value.is_connected );
            Registry.Write<bool>( dest , value.pose_is_valid );
            Registry.Write<Displacement>( dest , value.position );
            Registry.Write<Twist>( dest , value.velocity );
            Registry.Write<int>( dest , value.id );
            Registry.Write<int>( dest , value.role );
        }

        /// <summary>
        /// Fills value's fields in place after reading past the header.
        /// </summary>
        public void Read( Stream src , ref openvr_sensor value ){
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<bool>( src , ref value.is_connected );
            Registry.Read<bool>( src , ref value.pose_is_valid );
            Registry.Read<Displacement>( src , ref value.position );
            Registry.Read<Twist>( src , ref value.velocity );
            Registry.Read<int>( src , ref value.id );
            Registry.Read<int>( src , ref value.role );
        }

        /// <summary>
        /// The bool and int encoders each appear twice, because the record has two fields of each
        /// type. The result is true only if the bool, displacement, twist and int encoders all
        /// report a fixed size.
        /// </summary>
        public static bool fixedSize { get { return xde_bool.fixedSize && xde_bool.fixedSize && xde_displacementf.fixedSize && xde_twistd.fixedSize && xde_int.fixedSize && xde_int.fixedSize; } }

		public openvr_sensor DefaultValue(){ return default_value(); }

		/// <summary>
		/// Every field takes its encoder's default value.
		/// </summary>
		public static openvr_sensor default_value(){
            return new openvr_sensor()
            {
                is_connected=xde_bool.default_value(), pose_is_valid=xde_bool.default_value(), position=xde_displacementf.default_value(), velocity=xde_twistd.default_value(), id=xde_int.default_value(), role=xde_int.default_value() 
            };
        }

		/// <summary>
		/// Every field takes its encoder's random value.
		/// </summary>
		public static openvr_sensor random_value(){
            return new openvr_sensor()
            {
            is_connected=xde_bool.random_value(), pose_is_valid=xde_bool.random_value(), position=xde_displacementf.random_value(), velocity=xde_twistd.random_value(), id=xde_int.random_value(), role=xde_int.random_value() 
            };
        }

	}

}
