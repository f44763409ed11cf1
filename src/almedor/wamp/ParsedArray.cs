/*
 * Indexes a MessagePack array in place. setData reads the header, then walks the encoded elements
 * once to record where each one starts, so Read can deserialize element i straight from the byte
 * buffer through Registry. The index array grows only when a larger array arrives and is kept for
 * later setData calls.
 */
using System.IO;
using System.Text;
using almedor.serialization.msgpack;


/* This can allow for direct acces to a msgpack array without need to materialize the array in a 
 * in memory container */
namespace almedor.wamp
{
    public class ParsedArray
    {
        uint[] idx = new uint[15];
        uint size;
        byte[] data;
        uint data_offset;

        public void setData(byte[] array, uint offset)
        {
            data_offset = offset;
            data = array;
            // 0xdc and 0xdd are the array headers with 2- and 4-byte lengths, so elements begin 3
            // or 5 bytes in. Any other byte is read as a fixarray whose size is that byte minus
            // 0x90.
            if (array[offset] == 0xdc)
            {
                idx[0] = offset + 3;
                size = MsgPackObject.GetShortSize(data, offset);
            }
            else if (array[offset] == 0xdd)
            {
                idx[0] = offset + 5;
                size = MsgPackObject.GetIntSize(data, offset);
            }
            else
            {
                size = (uint)(array[offset] - 0x90);
                idx[0] = offset + 1;
            }
            // Every element takes at least one byte, so a size above the bytes left after the
            // header cannot fit.
            if (idx[0] > (uint)data.Length || size > (uint)data.Length - idx[0])
            {
                throw new InvalidDataException("array size exceeds available data");
            }
            // idx needs size + 1 slots because it also records where the last element ends; the
            // first element's start is carried over into the new array.
            if (size + 1 > (uint)(idx.Length))
            {
                uint size0 = idx[0];
                idx = new uint[size + 1];
                idx[0] = size0;
            }
            if (size > 0)
            {
                // idx[i] is where element i - 1 ends and element i begins. For example, bytes 92
                // 01 02 at offset 0 give size 2 and idx {1, 2, 3}.
                for (uint i = 1; i <= size; ++i)
                {
                    idx[i] = idx[i - 1] + MsgPackObject.GetSize(data, idx[i - 1]);
                    if (idx[i] > (uint)data.Length)
                    {
                        throw new InvalidDataException("array element exceeds available data");
                    }
                }
            }
        }

        public MsgPackObject GetMsgPackObject()
        {
            return new MsgPackObject(data, data_offset);
        }

        public uint Size
        {
            get { return size; }
        }

        public T Read<T>(int i)
        {
            MemoryStream s = new MemoryStream(data, (int)(idx[i]), (int)(data.Length - idx[i]));
            T rv = Registry.DefaultValue<T>();
            Registry.Read<T>(s, ref rv);
            return rv;
        }

        public void Read<T>(int i, ref T item)
        {
            MemoryStream s = new MemoryStream(data, (int)(idx[i]), (int)(data.Length - idx[i]));
            Registry.Read<T>(s, ref item);
        }

        public uint Offset(int i)
        {
            return idx[i];
        }

        /// <summary>
        /// Dumps the whole buffer as hex, not just the bytes from data_offset.
        /// </summary>
        public string DumpBytes()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(data.Length * 3);

            for (int i = 0; i < data.Length; ++i)
            {
                int b = data[i];
                sb.AppendFormat("{0:x2} ", b);
            }
            return sb.ToString();
        }

    }
}
