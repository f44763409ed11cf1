/*
 * Encodes and decodes telvinix_sensor's two integers, Unity Quaternion and two Vector3 values.
 * size, serialize and deserialize work on a byte array at an offset and return the bytes they
 * cover. xde_telvinix_frame adds these up to place sensors back to back. Write and Read use
 * Registry on a Stream. The record holds no lists, so fixedSize depends only on the field
 * encoders; when it is true, xde_telvinix_frame multiplies one sensor's size by the sensor count.
 */
using UnityEngine;
using System.IO;
using almedor.serialization.msgpack;


namespace xde_types {
    /// <summary>
    /// Serializer for telvinix_sensor as a five-element array. The order is location id, arrival time,
    /// orientation, acceleration, then gyroscope, and both paths must keep it.
    /// </summary>
    public class xde_telvinix_sensor : ISerializer< telvinix_sensor >{

		public static int size( ref telvinix_sensor _value ){
            int data = 0;
            // The header counts five, one for each field below.
            data += xsm_headers.headerSize3(5);
            data += xde_int.size( ref _value.location_id );
            data += xde_int.size( ref _value.time_of_arrival );
            data += xde_quaternionf.size( ref _value.orientation );
            data += xde_vector3f.size( ref _value.acceleration );
            data += xde_vector3f.size( ref _value.gyroscope_data );
            return data;
        }

        /// <summary>
        /// dest needs size(ref value) free bytes from offset. For example, at offset 40 the header
        /// is written at 40 and location_id directly after it.
        /// </summary>
        public static int serialize( byte[] dest , telvinix_sensor value , int offset ){
            int data = 0;
            data += xsm_headers.serializeArrayHeader( dest , 5 , offset + data );
            data += xde_int.serialize( dest , value.location_id , offset + data );
            data += xde_int.serialize( dest , value.time_of_arrival , offset + data );
            data += xde_quaternionf.serialize( dest , value.orientation , offset + data );
            data += xde_vector3f.serialize( dest , value.acceleration , offset + data );
            data += xde_vector3f.serialize( dest , value.gyroscope_data , offset + data );
            return data;
        }

        /// <summary>
        /// _value must already be an instance, since each field is assigned through ref. Quaternion
        /// and Vector3 are structs, so they are overwritten in the sensor itself.
        /// </summary>
        public static int deserialize( byte[] src , ref telvinix_sensor _value , int offset ){
            int data = 0;
            int arraySize1=0;
            // Reading the header advances data, so location_id is read just after it.
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize1);
            data += xde_int.deserialize( src , ref _value.location_id , offset + data );
            data += xde_int.deserialize( src , ref _value.time_of_arrival , offset + data );
            data += xde_quaternionf.deserialize( src , ref _value.orientation , offset + data );
            data += xde_vector3f.deserialize( src , ref _value.acceleration , offset + data );
            data += xde_vector3f.deserialize( src , ref _value.gyroscope_data , offset + data );
            return data;
        }

        public void Write( Stream dest , telvinix_sensor value ){
            xsm_headers.WriteArrayHeader(5, dest);
            Registry.Write<int>( dest , value.location_id );
            Registry.Write<int>( dest , value.time_of_arrival );
            Registry.Write<Quaternion>( dest , value.orientation );
            Registry.Write<Vector3>( dest , value.acceleration );
            Registry.Write<Vector3>( dest , value.gyroscope_data );
        }

        /// <summary>
        /// Fills value's fields in place after reading past the header.
        /// </summary>
        public void Read( Stream src , ref telvinix_sensor value ){
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>( src , ref value.location_id );
            Registry.Read<int>( src , ref value.time_of_arrival );
            Registry.Read<Quaternion>( src , ref value.orientation );
            Registry.Read<Vector3>( src , ref value.acceleration );
            Registry.Read<Vector3>( src , ref value.gyroscope_data );
        }

        /// <summary>
        /// The int and vector3f encoders each appear twice, for the two fields of each type. The
        /// result is true only if the int, quaternionf and vector3f encoders all report a fixed
        /// size.
        /// </summary>
        public static bool fixedSize { get { return xde_int.fixedSize && xde_int.fixedSize && xde_quaternionf.fixedSize && xde_vector3f.fixedSize && xde_vector3f.fixedSize; } }

		public telvinix_sensor DefaultValue(){ return default_value(); }

		/// <summary>
		/// Every field takes its encoder's default value.
		/// </summary>
		public static telvinix_sensor default_value(){
            return new telvinix_sensor()
            {
                location_id=xde_int.default_value(), time_of_arrival=xde_int.default_value(), orientation=xde_quaternionf.default_value(), acceleration=xde_vector3f.default_value(), gyroscope_data=xde_vector3f.default_value() 
            };
        }

		/// <summary>
		/// Every field takes its encoder's random value.
		/// </summary>
		public static telvinix_sensor random_value(){
            return new telvinix_sensor()
            {
            location_id=xde_int.random_value(), time_of_arrival=xde_int.random_value(), orientation=xde_quaternionf.random_value(), acceleration=xde_vector3f.random_value(), gyroscope_data=xde_vector3f.random_value() 
            };
        }

	}

}
