/*
 * Provides the client-side component "hand/LeapSkeletonDevice", a SkeletonDevice with a device id
 * and a left/right flag. It writes itself as a five-entry msgpack map and reads itself back. size,
 * serialize and deserialize all walk the same key order: component_data, parent (the base encoding
 * nested in place), an empty references map, an empty sub_components map, then a two-entry
 * parameters map. The two remote operations use keys built once in the constructor from the
 * component id, and each call raises the client's start and end callbacks around the awaited
 * request.
 */
using xde.client.hand;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client.core;

namespace xde.client.hand
{
public class LeapSkeletonDevice : xde.client.core.SkeletonDevice
{
    /// <summary>
    /// The `new` modifier hides the base class's static Type, and getType returns this one, so the
    /// instance reports "hand/LeapSkeletonDevice" rather than the base string.
    /// </summary>
    public new static string Type => "hand/LeapSkeletonDevice";
    public override string getType() => Type;
    /// <summary>
    /// Replaces the stored component data wholesale; serialize writes whatever is held here as the
    /// first map value.
    /// </summary>
    public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }

    /// <summary>
    /// Both keys embed the component id, so for id 7 the second one reads
    /// "xsm.hand.LeapSkeletonDevice.7.operation.setHandSide".
    /// </summary>
    string op_key_generateHandXmlFile;
    string op_key_setHandSide;

    /// <summary>
    /// Both parameters start at the xde_types defaults and are overwritten by deserialize.
    /// </summary>
    public int p_device_id = xde_types.xde_int.default_value();
    public bool p_is_left = xde_types.xde_bool.default_value();

    /// <summary>
    /// Backing field for Published; nothing else in this class reads it.
    /// </summary>
    private bool new_published;

    // Constructor, including the creation of sub objects.
    public LeapSkeletonDevice(XdeClient client, long id)
        : base(client, id)
    {
        // getId is read once here, so the keys keep the id the component had at construction.
        op_key_generateHandXmlFile = "xsm.hand.LeapSkeletonDevice." + this.getId().ToString() + ".operation.generateHandXmlFile";
        op_key_setHandSide = "xsm.hand.LeapSkeletonDevice." + this.getId().ToString() + ".operation.setHandSide";
    }

    // Access to sub-components list.
    public override List<IClientComponent> getSubComponents()
    {
        // Returns a new empty list on each call, which matches the zero-entry sub_components map
        // that serialize writes.
        return new List<IClientComponent> { };
    }

    // Access to sub-components entities id list.
    public override List<string> getSubComponentsEntities()
    {
        return new List<string> { };
    }

    // Size.
    public override int size()
    {
        var size = 0;
        // headerSize3(5) counts the outer map header for five keys; each following line adds a key
        // string plus its value.
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
        var key_component_data = "component_data";
        size += xde_types.xde_string.size(ref key_component_data) + xde_types.xde_component_data.size(ref m_xsm_component_data);
        var key_parent = "parent";
        // The whole base encoding is counted as the value of "parent", mirroring serialize's call
        // to base.serialize.
        size += xde_types.xde_string.size(ref key_parent) + base.size();
        var key_references = "references";
        // references and sub_components are empty maps, so only a zero-entry header is counted for
        // each.
        size += xde_types.xde_string.size(ref key_references) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        var key_sub_components = "sub_components";
        size += xde_types.xde_string.size(ref key_sub_components) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        var key_parameters = "parameters";
        size += xde_types.xde_string.size(ref key_parameters) + almedor.serialization.msgpack.xsm_headers.headerSize3(2);
        var key_device_id = "device_id";
        size += xde_types.xde_string.size(ref key_device_id) + xde_types.xde_int.size(ref p_device_id);
        var key_is_left = "is_left";
        size += xde_types.xde_string.size(ref key_is_left) + xde_types.xde_bool.size(ref p_is_left);
        // This total must equal what serialize returns for the same state, so any entry added
        // there needs a matching line here.
        return size;
    }

    // Serialize.
    public override int serialize(byte[] dest, int offset)
    {
        // head is the write position; each helper returns the bytes it wrote. With offset 10 and
        // 40 bytes written, head ends at 50 and the method returns 40.
        int head = offset;
        // The count 5 must match the number of key/value pairs written below, or a reader will
        // mis-split the map.
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, head);
        head += xde_types.xde_string.serialize(dest, "component_data", head);
        head += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, head);
        head += xde_types.xde_string.serialize(dest, "parent", head);
        head += base.serialize(dest, head);
        head += xde_types.xde_string.serialize(dest, "references", head);
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, head);
        head += xde_types.xde_string.serialize(dest, "sub_components", head);
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, head);
        head += xde_types.xde_string.serialize(dest, "parameters", head);
        // The parameters map declares two entries, device_id then is_left.
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, head);
        head += xde_types.xde_string.serialize(dest, "device_id", head);
        head += xde_types.xde_int.serialize(dest, p_device_id, head);
        head += xde_types.xde_string.serialize(dest, "is_left", head);
        head += xde_types.xde_bool.serialize(dest, p_is_left, head);
        return head - offset;
    }

    // Deserialize.
    public override int deserialize(byte[] src, int offset)
    {
        // Reading follows a fixed layout. Keys are read into locals and never compared, so input
        // must be in exactly the order serialize writes.
        int head = offset;
        int size = 0;
        string key = "";
        // The entry counts read into size do not steer the reading; each header is consumed only
        // to advance head.
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        head += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, head);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        head += base.deserialize(src, head);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        // Consumes the empty references map, then the sub_components key and its empty map.
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        string key_device_id = "";
        // The key strings are read only to step past them before each value.
        head += xde_types.xde_string.deserialize(src, ref key_device_id, head);
        head += xde_types.xde_int.deserialize(src, ref p_device_id, head);
        string key_is_left = "";
        head += xde_types.xde_string.deserialize(src, ref key_is_left, head);
        head += xde_types.xde_bool.deserialize(src, ref p_is_left, head);
        // Returns the number of bytes consumed from offset.
        return head - offset;
    }

    public override void setup_references()
    {
        // This component holds no references of its own, so only the base class resolves any.
        base.setup_references();
    }

    public override int update_state(byte[] buffer, int offset)
    {
        // Reads nothing from buffer and reports zero bytes.
        return 0;
    }

    public bool Published
    {
        get => new_published;
        set { new_published = value; }
    }


    // Calling operation generateHandXmlFile.
    public async Task<int> call_generateHandXmlFileAsync(string arg_1)
    {
        // The end callback runs only after the awaited call returns, so if the request throws,
        // onOperationEnded is not raised.
        m_client.onOperationStarted.Invoke("generateHandXmlFile");
        // Sends arg_1 under this instance's operation key and returns the integer result
        // unchanged.
        var result = await m_client.XsmClient.call_operation<int, string>(op_key_generateHandXmlFile, arg_1);
        m_client.onOperationEnded.Invoke("generateHandXmlFile");
        return result;
    }

    // Calling operation setHandSide.
    public async Task<int> call_setHandSideAsync(bool arg_1)
    {
        m_client.onOperationStarted.Invoke("setHandSide");
        // Same start/await/end sequence as the previous call, with a bool argument.
        var result = await m_client.XsmClient.call_operation<int, bool>(op_key_setHandSide, arg_1);
        m_client.onOperationEnded.Invoke("setHandSide");
        return result;
    }
} // class LeapSkeletonDevice
} // namespace xde.client.hand
