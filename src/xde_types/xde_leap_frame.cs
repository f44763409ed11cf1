/*
 * Encodes and decodes leap_frame as an array of the frame id followed by the hand list, in two
 * forms. The byte-array form works at an offset. In it, size totals the same headers and fields
 * that serialize writes, and serialize and deserialize each return the bytes they cover so a
 * caller can chain records. The Stream form, Write and Read, routes each field through Registry.
 * Every path must visit the fields in the same order.
 */
using xde.unity.math;
using System;
using System.Linq;
using System.IO;
using almedor.serialization.msgpack;


namespace xde_types {
    public class xde_leap_frame : ISerializer< leap_frame >{

		public static int size( ref leap_frame _value ){
            int data = 0;
            data += xsm_headers.headerSize3(2);
            data += xde_int.size( ref _value.frame_id );
            // A null hand list adds nothing to the total. A non-null list adds its length header,
            // then either the element sizes or a multiple of one element's size.
            if(_value.hands != null) {
                data += xsm_headers.headerSize3(_value.hands.Count);
                if(_value.hands.Count > 0) {
                    // xde_leap_hand_data.fixedSize is false, so the loop runs and sums each hand's
                    // own size, which varies with its finger count.
                    if (xde_leap_hand_data.fixedSize){
                        leap_hand_data first = _value.hands[0];
                        data += _value.hands.Count * xde_leap_hand_data.size( ref first );
                    } else {
                        for(int i = 0; i < _value.hands.Count; i++){
                            leap_hand_data d = _value.hands[i];
                            data += xde_leap_hand_data.size( ref d );
                        }
                    }
                }
            }
            return data;
        }

        public static int serialize( byte[] dest , leap_frame value , int offset ){
            int data = 0;
            // Each write lands at offset + data, the running total, so the fields sit back to
            // back. For example, with offset 100 and a 1-byte header, frame_id starts at 101.
            data += xsm_headers.serializeArrayHeader( dest , 2 , offset + data );
            data += xde_int.serialize( dest , value.frame_id , offset + data );
            // hands must be non-null here, because its Count is read directly. That count goes
            // into the header, which tells deserialize how many hands follow.
            data += xsm_headers.serializeArrayHeader(dest,value.hands.Count,offset + data);
            for (int indexhands=0; indexhands < value.hands.Count; indexhands++) {
                data += xde_leap_hand_data.serialize(dest,value.hands[indexhands],offset + data);
            }
            return data;
        }

        public static int deserialize( byte[] src , ref leap_frame _value , int offset ){
            // _value must already be an instance, since frame_id and hands are assigned into it by
            // ref.
            int data = 0;
            int arraySize1=0;
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize1);
            data += xde_int.deserialize( src , ref _value.frame_id , offset + data );
            int arraySize2=0;
            data += xsm_headers.deserializeArrayHeader(src,offset + data,ref arraySize2);

            // A missing list is created with capacity for the decoded count, and every slot gets a
            // default hand. The element deserializer writes into an existing instance; it does not
            // create one.
            if (_value.hands == null)
            {
                _value.hands = new XSMList<leap_hand_data>( arraySize2);
                for(int i = 0; i < arraySize2; i++){
                    _value.hands[i] = xde_leap_hand_data.default_value();
                }
            }
            else if(_value.hands.Capacity < arraySize2){
                int oldCapacity = _value.hands.Capacity;
                _value.hands.Capacity = arraySize2;
                for (int i = oldCapacity; i < arraySize2; i++)
                {
                    _value.hands[i] = xde_leap_hand_data.default_value();
                }
            }
            // Count is set to the decoded length before the loop. Passing Data[index] by ref lets
            // each hand be filled inside the list itself.
            _value.hands.Count = arraySize2;
            for (int index=0; index < arraySize2; index++) {
                data += xde_leap_hand_data.deserialize(src , ref _value.hands.Data[index] , offset + data );
            }
            return data;
        }

        public void Write( Stream dest , leap_frame value ){
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<int>( dest , value.frame_id );
            Registry.Write<XSMList<leap_hand_data> >( dest , value.hands );
        }

        public void Read( Stream src , ref leap_frame value ){
            // Reads past the header, then the fields in the order Write emitted them.
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>( src , ref value.frame_id );
            Registry.Read<XSMList<leap_hand_data> >( src , ref value.hands );
        }

        /// <summary>
        /// Always false, because the encoded length depends on how many hands and fingers there
        /// are.
        /// </summary>
        public static bool fixedSize { get { return false; } }

		public leap_frame DefaultValue(){ return default_value(); }

		/// <summary>
		/// hands starts as an empty, non-null list, so size and serialize see a count of zero.
		/// </summary>
		public static leap_frame default_value(){
            return new leap_frame()
            {
                frame_id=xde_int.default_value(), hands=new XSMList<leap_hand_data>() 
            };
        }

		/// <summary>
		/// Always builds exactly three random hands.
		/// </summary>
		public static leap_frame random_value(){
            leap_frame d = new leap_frame ();
            d.frame_id = xde_int.random_value();
            int handsCount=3;
            d.hands = new XSMList<leap_hand_data>(handsCount);
            for(int i = 0; i < handsCount; i++){
                d.hands.Add(xde_leap_hand_data.random_value());
            }
            return d;
        }

	}

}
