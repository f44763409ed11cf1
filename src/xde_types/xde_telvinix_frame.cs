/*
 * Encodes and decodes telvinix_frame, whose only field is the sensor list, both on a byte array
 * and on a Stream. size adds the outer header, the list header and each sensor's size from
 * xde_telvinix_sensor. serialize writes these in the same order and returns the byte count.
 * deserialize reads both headers, then fills the sensors in place. Write and Read produce the same
 * layout through Registry.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using almedor.serialization.msgpack;


namespace xde_types {
    /// <summary>
    /// Serializer for telvinix_frame as a one-element array that wraps the sensor list. The list
    /// header therefore follows the outer header directly.
    /// </summary>
    public class xde_telvinix_frame : ISerializer< telvinix_frame >{

		public static int size( ref telvinix_frame _value ){
            int data = 0;
            data += xsm_headers.headerSize3(1);
            // A null sensor list adds no list header and no elements to the total.
            if(_value.sensors != null) {
                data += xsm_headers.headerSize3(_value.sensors.Count);
                if(_value.sensors.Count > 0) {
                    // This shortcut applies only when every telvinix_sensor field encoder reports a
                    // fixed size. For example, if each sensor took 60 bytes, 17 sensors would add
                    // 1020 bytes plus the list header.
                    if (xde_telvinix_sensor.fixedSize){
                        telvinix_sensor first = _value.sensors[0];
                        data += _value.sensors.Count * xde_telvinix_sensor.size( ref first );
                    } else {
                        for(int i = 0; i < _value.sensors.Count; i++){
                            telvinix_sensor d = _value.sensors[i];
                            data += xde_telvinix_sensor.size( ref d );
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// The outer header goes at offset, the list header right after it, and each sensor at
        /// offset + data. The return value is the whole span.
        /// </summary>
        public static int serialize( byte[] dest , telvinix_frame value , int offset ){
            int data = 0;
            data += xsm_headers.serializeArrayHeader( dest , 1 , offset + data );
            // sensors must be non-null here, because its Count is read directly. The count tells
            // deserialize how many sensors follow.
            data += xsm_headers.serializeArrayHeader(dest,value.sensors.Count,offset + data);
            for (int indexsensors=0; indexsensors < value.sensors.Count; indexsensors++) {
                data += xde_telvinix_sensor.serialize(dest,value.sensors[indexsensors],offset + data);
            }
            return data;
        }

        /// <summary>
        /// _value must already be an instance. Each sensor slot must hold an telvinix_sensor before
        /// the read below, because xde_telvinix_sensor.deserialize assigns into its fields.
        /// </summary>
        public static int deserialize( byte[] src , ref telvinix_frame _value , int offset ){
            int data = 0;
            int arraySize1=0;
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize1);
            int arraySize2=0;
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize2);

            // With no list present, one is created with capacity for the decoded count, and every
            // slot up to that count gets a default sensor.
            if (_value.sensors == null)
            {
                _value.sensors = new XSMList<telvinix_sensor>( arraySize2);
                for(int i = 0; i < arraySize2; i++){
                    _value.sensors[i] = xde_telvinix_sensor.default_value();
                }
            }
            else if(_value.sensors.Capacity < arraySize2){
                int oldCapacity = _value.sensors.Capacity;
                _value.sensors.Capacity = arraySize2;
                for (int i = oldCapacity; i < arraySize2; i++)
                {
                    _value.sensors[i] = xde_telvinix_sensor.default_value();
                }
            }
            // Count is set to the decoded length. The loop then fills each slot by ref through
            // Data, so the stored sensor itself changes.
            _value.sensors.Count = arraySize2;
            for (int index=0; index < arraySize2; index++) {
                data += xde_telvinix_sensor.deserialize(src , ref _value.sensors.Data[index] , offset + data );
            }
            return data;
        }

        /// <summary>
        /// Writes the one-value header, then the list through Registry, matching serialize's
        /// layout.
        /// </summary>
        public void Write( Stream dest , telvinix_frame value ){
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<XSMList<telvinix_sensor> >( dest , value.sensors );
        }

        /// <summary>
        /// Reads past the header, then lets Registry read the list into value.sensors by ref.
        /// </summary>
        public void Read( Stream src , ref telvinix_frame value ){
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<telvinix_sensor> >( src , ref value.sensors );
        }

        /// <summary>
        /// Always false, because the sensor count varies from frame to frame.
        /// </summary>
        public static bool fixedSize { get { return false; } }

		public telvinix_frame DefaultValue(){ return default_value(); }

		/// <summary>
		/// sensors starts as an empty, non-null list, so serialize and size see a count of zero.
		/// </summary>
		public static telvinix_frame default_value(){
            return new telvinix_frame()
            {
                sensors=new XSMList<telvinix_sensor>() 
            };
        }

		/// <summary>
		/// Always builds exactly three random sensors.
		/// </summary>
		public static telvinix_frame random_value(){
            telvinix_frame d = new telvinix_frame ();
            int sensorsCount=3;
            d.sensors = new XSMList<telvinix_sensor>(sensorsCount);
            for(int i = 0; i < sensorsCount; i++){
                d.sensors.Add(xde_telvinix_sensor.random_value());
            }
            return d;
        }

	}

}
