/*
 * Serializes an openvr_frame made of three openvr_sensor entries (hmd, right_hand, left_hand), two
 * vector_int button records and a list of openvr_sensor trackers. The encoding is an array header
 * announcing six entries, followed by those fields in that order, with the trackers written as a
 * count header and then each sensor. size, serialize and deserialize work on a byte array at an
 * offset and return byte counts, while Write and Read do the same through Registry on a Stream.
 * deserialize reuses existing tracker objects and grows the list capacity only when the incoming
 * count needs it.
 */
using System.IO;
using almedor.serialization.msgpack;
using UnityEngine;

namespace xde_types
{
    public class xde_openvr_frame: ISerializer<openvr_frame>
{
    public static int size(ref openvr_frame _value)
    {
        int size = 0;
        // Six entries: three sensors, two button records and the trackers list.
        size += xsm_headers.headerSize3(6);
        size += xde_openvr_sensor.size(ref _value.hmd);
        size += xde_openvr_sensor.size(ref _value.right_hand);
        size += xde_openvr_sensor.size(ref _value.left_hand);
        size += xde_vector_int.size(ref _value.right_hand_buttons);
        size += xde_vector_int.size(ref _value.left_hand_buttons);
        // A null trackers list adds no list header to the size; serialize, by contrast, needs a
        // non-null list.
        if (_value.trackers != null)
        {
            size += xsm_headers.headerSize3(_value.trackers.Count);
            if (_value.trackers.Count > 0)
            {
                // With a constant-length sensor encoding, Count times the first tracker's size
                // gives the list payload; for example, 4 trackers of 40 bytes add 160 bytes.
                if (xde_openvr_sensor.fixedSize)
                {
                    openvr_sensor tmp_0 = _value.trackers[0];
                    size += _value.trackers.Count * xde_openvr_sensor.size(ref tmp_0);
                }
                else
                {
                    for (int i0 = 0; i0 < _value.trackers.Count; i0++)
                    {
                        openvr_sensor tmp_0 = _value.trackers[i0];
                        size += xde_openvr_sensor.size(ref tmp_0);
                    }
                }
            }
        }
        return size;
    }

    public static int serialize(byte[] dest, openvr_frame value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 6, offset + size);
        size += xde_openvr_sensor.serialize(dest, value.hmd, offset + size);
        size += xde_openvr_sensor.serialize(dest, value.right_hand, offset + size);
        size += xde_openvr_sensor.serialize(dest, value.left_hand, offset + size);
        size += xde_vector_int.serialize(dest, value.right_hand_buttons, offset + size);
        size += xde_vector_int.serialize(dest, value.left_hand_buttons, offset + size);
        // trackers.Count is read here, so trackers must not be null; default_value supplies an
        // empty list.
        size += xsm_headers.serializeArrayHeader(dest, value.trackers.Count, offset + size);
        for (int i0 = 0; i0 < value.trackers.Count; i0++)
        {
            size += xde_openvr_sensor.serialize(dest, value.trackers[i0], offset + size);
        }
        return size;
    }

    public static int deserialize(byte[] src, ref openvr_frame _value, int offset)
    {
        int size = 0;
        int len0 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len0);
        // The fixed fields are decoded by ref into the frame's existing members, so _value must
        // not be null.
        size += xde_openvr_sensor.deserialize(src, ref _value.hmd, offset + size);
        size += xde_openvr_sensor.deserialize(src, ref _value.right_hand, offset + size);
        size += xde_openvr_sensor.deserialize(src, ref _value.left_hand, offset + size);
        size += xde_vector_int.deserialize(src, ref _value.right_hand_buttons, offset + size);
        size += xde_vector_int.deserialize(src, ref _value.left_hand_buttons, offset + size);
        int len1 = 0;
        // len1 holds the tracker count that sizes the list below.
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len1);
        // Without a list, one is created with capacity len1 and filled with default sensors, so
        // each slot has an object to decode into.
        if (_value.trackers == null)
        {
            _value.trackers = new XSMList<openvr_sensor>(len1);
            for (int i1 = 0; i1 < len1; i1++) {
                _value.trackers[i1] = xde_openvr_sensor.default_value();
            }
        }
        else if (_value.trackers.Capacity < len1)
        {
            // Only the slots from the old capacity up to len1 receive defaults; trackers already
            // stored below it are reused.
            int _tmpCapacity_31 = _value.trackers.Capacity;
            _value.trackers.Capacity = len1;
            for (int i1 = _tmpCapacity_31; i1 < len1; i1++) {
                _value.trackers[i1] = xde_openvr_sensor.default_value();
            }
        }
        _value.trackers.Count = len1;
        for (int i1 = 0; i1 < len1; i1++)
        {
            // Decoding by ref into Data lets the sensor serializer update the slot in place.
            size += xde_openvr_sensor.deserialize(src, ref _value.trackers.Data[i1], offset + size);
        }
        return size;
    }

    public void Write(Stream dest, openvr_frame value)
    {
        xsm_headers.WriteArrayHeader(6, dest);
        Registry.Write<openvr_sensor>(dest, value.hmd);
        Registry.Write<openvr_sensor>(dest, value.right_hand);
        Registry.Write<openvr_sensor>(dest, value.left_hand);
        Registry.Write<vector_int>(dest, value.right_hand_buttons);
        Registry.Write<vector_int>(dest, value.left_hand_buttons);
        // The trackers list goes to Registry under XSMList<openvr_sensor>, as the last of the six
        // entries, matching the order Read uses below.
        Registry.Write<XSMList<openvr_sensor>>(dest, value.trackers);
    }

    public void Read(Stream src, ref openvr_frame value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<openvr_sensor>(src, ref value.hmd);
        Registry.Read<openvr_sensor>(src, ref value.right_hand);
        Registry.Read<openvr_sensor>(src, ref value.left_hand);
        Registry.Read<vector_int>(src, ref value.right_hand_buttons);
        Registry.Read<vector_int>(src, ref value.left_hand_buttons);
        Registry.Read<XSMList<openvr_sensor>>(src, ref value.trackers);
    }

    public static bool fixedSize   {   get { return  false; } }

    public openvr_frame DefaultValue()
    {
        return default_value();
    }
    public static openvr_frame default_value()
    {
        return new openvr_frame()
		{
			hmd = xde_openvr_sensor.default_value(),
			right_hand = xde_openvr_sensor.default_value(),
			left_hand = xde_openvr_sensor.default_value(),
			right_hand_buttons = xde_vector_int.default_value(),
			left_hand_buttons = xde_vector_int.default_value(),
			trackers = new XSMList<openvr_sensor>()
		};
    }
    public static openvr_frame random_value()
    {
        openvr_frame result = new openvr_frame();
		result.hmd = (xde_openvr_sensor.random_value());
		result.right_hand = (xde_openvr_sensor.random_value());
		result.left_hand = (xde_openvr_sensor.random_value());
		result.right_hand_buttons = (xde_vector_int.random_value());
		result.left_hand_buttons = (xde_vector_int.random_value());
		// Random frames always carry exactly three trackers.
		int trackersLen = 3;
		result.trackers = new XSMList<openvr_sensor>(trackersLen);
		for (int i = 0; i < trackersLen; i++) {
			result.trackers.Add(xde_openvr_sensor.random_value());
		}
        return result;
    }
}

}
