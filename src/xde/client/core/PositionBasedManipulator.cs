/*
 * Mirrors one remote manipulator component on the client: it encodes and decodes the component's
 * description, pushes two frame values as keyed subscription messages, and forwards fourteen named
 * operations as awaited calls through m_client.XsmClient. The constructor builds every
 * subscription and operation key from the id once, and the write_ and call_ methods later reuse
 * those strings. size, serialize and deserialize walk the same five top-level entries and fourteen
 * parameters in the same order, so they must change together. The write_ methods do nothing until
 * the client reports ComponentsRegistered, and they skip unchanged values unless forced or first.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;

namespace xde.client.core
{
/// <summary>
/// Client-side mirror of one manipulator; holds no sub-components and no references, and all of its
/// tunable data sits in the public p_ fields.
/// </summary>
public class PositionBasedManipulator : IClientComponent
{
	/// <summary>
	/// Id given at construction; every key string built in the constructor embeds it.
	/// </summary>
	protected long m_id;
	protected XdeClient m_client;
	/// <summary>
	/// Client-side id, separate from m_id, and only changed through setClientId.
	/// </summary>
	protected int m_client_id;

public long getId()
{
	return m_id;
}

public int getClientId()
{
	return m_client_id;
}

public void setClientId(int id)
{
	m_client_id = id;
}

	public static string Type
	{
		get
		{
			return "core/PositionBasedManipulator";
		}
	}

public virtual string getType()
{
	return Type;
}

/// <summary>
/// Stores the given record as is; size and serialize encode it under "component_data", and
/// deserialize replaces it.
/// </summary>
public void FillComponentData(xde_types.component_data data)
{
	m_xsm_component_data = data;
}

/// <summary>
/// Each key is the prefix, the id and a suffix, so id 42 gives
/// "xsm.core.PositionBasedManipulator.42.operation.detach".
/// </summary>
public PositionBasedManipulator(XdeClient client, long id)
{
	m_client = client;
	m_id = id;
	subscription_key_observation_frame = "xsm.core.PositionBasedManipulator." + m_id.ToString() + ".subscribe.observation_frame";
	subscription_key_base_frame = "xsm.core.PositionBasedManipulator." + m_id.ToString() + ".subscribe.base_frame";
    // m_id is already assigned above, so getId() here returns the same id that the two
    // subscription keys used.
    op_key_detach = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.detach";
    op_key_setTau = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setTau";
    op_key_setSaturation = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setSaturation";
    op_key_attach = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.attach";
    op_key_setGains = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setGains";
    op_key_attachAtFrame = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.attachAtFrame";
    op_key_setDeviceOffset = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setDeviceOffset";
    op_key_setAutoComputeRotationGains = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setAutoComputeRotationGains";
    op_key_setAutoComputeGains = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setAutoComputeGains";
    op_key_isAttached = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.isAttached";
    op_key_setDevice = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setDevice";
    op_key_enableSaturation = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.enableSaturation";
    op_key_setOffsetMode = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setOffsetMode";
    op_key_setAutoComputeOffset = "xsm.core.PositionBasedManipulator." + getId().ToString() + ".operation.setAutoComputeOffset";
}
/// <summary>
/// A new empty list on each call, matching the empty sub_components map that serialize writes.
/// </summary>
public virtual List<IClientComponent> getSubComponents()
{
	return new List<IClientComponent>() { };
}

public virtual List<string> getSubComponentsEntities()
{
	return new List<string>() { };
}

/// <summary>
/// Returns the exact byte count serialize writes, summing a key string plus its encoded value for
/// each entry; any change here must be mirrored in serialize and deserialize.
/// </summary>
public virtual int size()
{
    // Header for the top-level map of five entries: component_data, parent, references,
    // sub_components and parameters.
    int r = 0 + almedor.serialization.msgpack.xsm_headers.headerSize3(5);
    string key;

    key = "component_data";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_component_data.size(ref m_xsm_component_data);

    key = "parent";
    // parent, references and sub_components are always written as empty maps, so only a zero-entry
    // header is counted for each.
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);

    key = "references";
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);

    key = "sub_components";
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);

    key = "parameters";
    // Counts only the header of the nested parameters map; its fourteen key/value pairs are added
    // one by one below, so this 14 must equal the number of pairs that follow.
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(14);

    key = "autocompute_gains";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_bool.size(ref p_autocompute_gains);

    key = "tau";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_tau);

    key = "autocompute_rotation_gains";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_bool.size(ref p_autocompute_rotation_gains);

    key = "rot_tau";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_rot_tau);

    key = "kt";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_kt);

    key = "kr";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_kr);

    key = "bt";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_bt);

    key = "br";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_br);

    key = "autocompute_offset";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_bool.size(ref p_autocompute_offset);

    key = "attach_offset";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_displacementd.size(ref p_attach_offset);

    key = "offset_mode";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_int.size(ref p_offset_mode);

    key = "enable_saturation";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_bool.size(ref p_enable_saturation);

    key = "saturation_translation";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_saturation_translation);

    key = "saturation_rotation";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_double.size(ref p_saturation_rotation);
    return r;
}
/// <summary>
/// Writes the component at dest starting at offset, using r as the absolute write position advanced
/// by each helper's returned byte count; returns r - offset, so a start at 16 ending at 216 reports
/// 200, which should equal size().
/// </summary>
public virtual int serialize(byte[] dest, int offset)
{
    int r = offset;
    // Five top-level entries; this count must match the entries written below.
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, r);
    string key;

    key = "component_data";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, r);

    key = "parent";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, r);

    key = "references";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, r);

    key = "sub_components";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, r);

    key = "parameters";
    r += xde_types.xde_string.serialize(dest, key, r);
    // The nested map declares fourteen entries; adding or removing a parameter means changing this
    // count, the one in size, and the read order in deserialize.
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 14, r);

    key = "autocompute_gains";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_bool.serialize(dest, p_autocompute_gains, r);

    key = "tau";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_tau, r);

    key = "autocompute_rotation_gains";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_bool.serialize(dest, p_autocompute_rotation_gains, r);

    key = "rot_tau";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_rot_tau, r);

    key = "kt";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_kt, r);

    key = "kr";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_kr, r);

    key = "bt";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_bt, r);

    key = "br";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_br, r);

    key = "autocompute_offset";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_bool.serialize(dest, p_autocompute_offset, r);

    key = "attach_offset";
    r += xde_types.xde_string.serialize(dest, key, r);
    // attach_offset is the only parameter written as a displacement, and offset_mode the only
    // integer.
    r += xde_types.xde_displacementd.serialize(dest, p_attach_offset, r);

    key = "offset_mode";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_int.serialize(dest, p_offset_mode, r);

    key = "enable_saturation";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_bool.serialize(dest, p_enable_saturation, r);

    key = "saturation_translation";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_saturation_translation, r);

    key = "saturation_rotation";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += xde_types.xde_double.serialize(dest, p_saturation_rotation, r);
    return r - offset;
}
/// <summary>
/// Reads the layout serialize writes, in the same fixed order; key strings go into s or key and are
/// never compared, and map counts go into map_size and are never checked, so any reordering in the
/// input lands values in the wrong fields. Returns the bytes consumed from offset.
/// </summary>
public virtual int deserialize(byte[] src, int offset)
{
    int r = offset;
    int map_size = 0;
    string s = "";
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    // Overwrites the stored component_data with the decoded one.
    r += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, r);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    // Only the map header is read for parent, references and sub_components, so these must be
    // empty in the input for the following reads to stay aligned.
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);
    // Parameter keys are read into their own variable, which is likewise discarded.
    string key = "";

    r += xde_types.xde_string.deserialize(src, ref key, r);
    // Each p_ field is overwritten in place, in the order serialize writes them.
    r += xde_types.xde_bool.deserialize(src, ref p_autocompute_gains, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_tau, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_bool.deserialize(src, ref p_autocompute_rotation_gains, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_rot_tau, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_kt, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_kr, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_bt, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_br, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_bool.deserialize(src, ref p_autocompute_offset, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_displacementd.deserialize(src, ref p_attach_offset, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_int.deserialize(src, ref p_offset_mode, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_bool.deserialize(src, ref p_enable_saturation, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_saturation_translation, r);

    r += xde_types.xde_string.deserialize(src, ref key, r);
    r += xde_types.xde_double.deserialize(src, ref p_saturation_rotation, r);
    return r - offset;
}
/// <summary>
/// Nothing to resolve: the component writes no references.
/// </summary>
public virtual void setup_references()
{
}

/// <summary>
/// Takes no state; returning 0 means the caller's read position does not move past this component.
/// </summary>
public virtual int update_state(byte[] buffer, int offset)
{ return 0; }

public bool Published { get => new_published; set => new_published = value; }
private bool new_published;

/// <summary>
/// Sends a new observation frame under its subscription key when it differs from the last one sent,
/// when forced, or on the first call after registration.
/// </summary>
public void write_observation_frame(Displacementd value, bool force = false)
{
	// Returning here leaves the first-write flag and the stored previous value unchanged, so the
	// first call after registration still sends.
	if (!m_client.ComponentsRegistered) { return; }
	// Comparison uses Displacementd's inequality operator against the last value that was sent.
	if (force || (value != previous_value_observation_frame) || observation_frame_first_write)
	{
		observation_frame_first_write = false;
		int required_size = xde_types.xde_displacementd.size(ref value);
		// The scratch buffer starts at 255 bytes and is replaced with one of exactly the required
		// size only when too small; it never shrinks.
		if (clone_observation_frame.Length < required_size) { clone_observation_frame = new byte[required_size]; }
		xde_types.xde_displacementd.serialize(clone_observation_frame, value, 0);
		// Encoding into the scratch buffer and decoding back fills
		// previous_value_observation_frame from the encoded bytes, so the next comparison is made
		// against what was encoded rather than the argument itself.
		xde_types.xde_displacementd.deserialize(clone_observation_frame, ref previous_value_observation_frame, 0);
		// The send happens after the stored value is updated, so a repeat of the same value is
		// suppressed.
		m_client.XsmClient.send_subscribe(subscription_key_observation_frame, value);
	}
}

/// <summary>
/// Same send-on-change logic as write_observation_frame, with its own key, first-write flag,
/// previous value and scratch buffer, so the two frames never suppress each other.
/// </summary>
public void write_base_frame(Displacementd value, bool force = false)
{
	if (!m_client.ComponentsRegistered) { return; }
	if (force || (value != previous_value_base_frame) || base_frame_first_write)
	{
		base_frame_first_write = false;
		int required_size = xde_types.xde_displacementd.size(ref value);
		if (clone_base_frame.Length < required_size) { clone_base_frame = new byte[required_size]; }
		xde_types.xde_displacementd.serialize(clone_base_frame, value, 0);
		xde_types.xde_displacementd.deserialize(clone_base_frame, ref previous_value_base_frame, 0);
		m_client.XsmClient.send_subscribe(subscription_key_base_frame, value);
	}
}

/// <summary>
/// Parameter values encoded under "parameters"; they start from the type defaults and are all
/// overwritten by deserialize. Within this class, assigning them only changes what size and
/// serialize produce.
/// </summary>
public double p_tau = xde_types.xde_double.default_value();
public double p_rot_tau = xde_types.xde_double.default_value();
public double p_kt = xde_types.xde_double.default_value();
public double p_kr = xde_types.xde_double.default_value();
public double p_bt = xde_types.xde_double.default_value();
public double p_br = xde_types.xde_double.default_value();
public Displacementd p_attach_offset = xde_types.xde_displacementd.default_value();
public int p_offset_mode = xde_types.xde_int.default_value();
public double p_saturation_translation = xde_types.xde_double.default_value();
public double p_saturation_rotation = xde_types.xde_double.default_value();
public bool p_autocompute_gains = xde_types.xde_bool.default_value();
public bool p_autocompute_rotation_gains = xde_types.xde_bool.default_value();
public bool p_autocompute_offset = xde_types.xde_bool.default_value();
public bool p_enable_saturation = xde_types.xde_bool.default_value();
protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

private string subscription_key_observation_frame;
/// <summary>
/// True until the first send after registration, which forces that send even if the value equals
/// the default held in the previous value.
/// </summary>
private bool observation_frame_first_write = true;
private Displacementd previous_value_observation_frame = xde_types.xde_displacementd.default_value();
/// <summary>
/// Scratch buffer for the encode-decode copy of the observation frame.
/// </summary>
private byte[] clone_observation_frame = new byte[255];
private string subscription_key_base_frame;
private bool base_frame_first_write = true;
private Displacementd previous_value_base_frame = xde_types.xde_displacementd.default_value();
/// <summary>
/// Scratch buffer for the base frame, separate from the observation one.
/// </summary>
private byte[] clone_base_frame = new byte[255];


    /// <summary>
    /// Operation keys, each built once in the constructor from the id and the operation name.
    /// </summary>
    private string op_key_detach;
    private string op_key_setTau;
    private string op_key_setSaturation;
    private string op_key_attach;
    private string op_key_setGains;
    private string op_key_attachAtFrame;
    private string op_key_setDeviceOffset;
    private string op_key_setAutoComputeRotationGains;
    private string op_key_setAutoComputeGains;
    private string op_key_isAttached;
    private string op_key_setDevice;
    private string op_key_enableSaturation;
    private string op_key_setOffsetMode;
    private string op_key_setAutoComputeOffset;
    /// <summary>
    /// Each call_ method follows one pattern: raise onOperationStarted with the operation name,
    /// await the remote call on its key with the arguments in order, raise onOperationEnded, and
    /// return the remote bool. The end event is raised only after the await completes without
    /// throwing.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_detachAsync()
    {
        m_client.onOperationStarted.Invoke("detach");
        var result = await m_client.XsmClient.call_operation<bool>(op_key_detach);
        m_client.onOperationEnded.Invoke("detach");
        return result;
    }

    /// <summary>
    /// The two doubles are forwarded positionally; the type arguments after bool list each
    /// argument's type in order.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setTauAsync(
        double arg_1, double arg_2)
    {
        m_client.onOperationStarted.Invoke("setTau");
        var result = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setTau, arg_1, arg_2);
        m_client.onOperationEnded.Invoke("setTau");
        return result;
    }

    public async System.Threading.Tasks.Task<bool> call_setSaturationAsync(
        double arg_1, double arg_2)
    {
        m_client.onOperationStarted.Invoke("setSaturation");
        var result = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setSaturation, arg_1, arg_2);
        m_client.onOperationEnded.Invoke("setSaturation");
        return result;
    }

    /// <summary>
    /// Forwards a single long as the only argument.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_attachAsync(
        long arg_1)
    {
        m_client.onOperationStarted.Invoke("attach");
        var result = await m_client.XsmClient.call_operation<bool, long>(op_key_attach, arg_1);
        m_client.onOperationEnded.Invoke("attach");
        return result;
    }

    /// <summary>
    /// Four doubles forwarded in the order arg_1 to arg_4, matching the four double type arguments.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setGainsAsync(
        double arg_1, double arg_2, double arg_3, double arg_4)
    {
        m_client.onOperationStarted.Invoke("setGains");
        var result = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_setGains, arg_1, arg_2, arg_3, arg_4);
        m_client.onOperationEnded.Invoke("setGains");
        return result;
    }

    /// <summary>
    /// Forwards a long followed by a displacement, in that order.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_attachAtFrameAsync(
        long arg_1, Displacementd arg_2)
    {
        m_client.onOperationStarted.Invoke("attachAtFrame");
        var result = await m_client.XsmClient.call_operation<bool, long, Displacementd>(op_key_attachAtFrame, arg_1, arg_2);
        m_client.onOperationEnded.Invoke("attachAtFrame");
        return result;
    }

    public async System.Threading.Tasks.Task<bool> call_setDeviceOffsetAsync(
        Displacementd arg_1)
    {
        m_client.onOperationStarted.Invoke("setDeviceOffset");
        var result = await m_client.XsmClient.call_operation<bool, Displacementd>(op_key_setDeviceOffset, arg_1);
        m_client.onOperationEnded.Invoke("setDeviceOffset");
        return result;
    }

    public async System.Threading.Tasks.Task<bool> call_setAutoComputeRotationGainsAsync(
        bool arg_1)
    {
        m_client.onOperationStarted.Invoke("setAutoComputeRotationGains");
        var result = await m_client.XsmClient.call_operation<bool, bool>(op_key_setAutoComputeRotationGains, arg_1);
        m_client.onOperationEnded.Invoke("setAutoComputeRotationGains");
        return result;
    }

    public async System.Threading.Tasks.Task<bool> call_setAutoComputeGainsAsync(
        bool arg_1)
    {
        m_client.onOperationStarted.Invoke("setAutoComputeGains");
        var result = await m_client.XsmClient.call_operation<bool, bool>(op_key_setAutoComputeGains, arg_1);
        m_client.onOperationEnded.Invoke("setAutoComputeGains");
        return result;
    }

    /// <summary>
    /// Takes no arguments; the returned bool is whatever the remote call yields.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_isAttachedAsync()
    {
        m_client.onOperationStarted.Invoke("isAttached");
        var result = await m_client.XsmClient.call_operation<bool>(op_key_isAttached);
        m_client.onOperationEnded.Invoke("isAttached");
        return result;
    }

    public async System.Threading.Tasks.Task<bool> call_setDeviceAsync(
        long arg_1)
    {
        m_client.onOperationStarted.Invoke("setDevice");
        var result = await m_client.XsmClient.call_operation<bool, long>(op_key_setDevice, arg_1);
        m_client.onOperationEnded.Invoke("setDevice");
        return result;
    }

    public async System.Threading.Tasks.Task<bool> call_enableSaturationAsync(
        bool arg_1)
    {
        m_client.onOperationStarted.Invoke("enableSaturation");
        var result = await m_client.XsmClient.call_operation<bool, bool>(op_key_enableSaturation, arg_1);
        m_client.onOperationEnded.Invoke("enableSaturation");
        return result;
    }

    /// <summary>
    /// Forwards the int unchanged; nothing here checks its range.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setOffsetModeAsync(
        int arg_1)
    {
        m_client.onOperationStarted.Invoke("setOffsetMode");
        var result = await m_client.XsmClient.call_operation<bool, int>(op_key_setOffsetMode, arg_1);
        m_client.onOperationEnded.Invoke("setOffsetMode");
        return result;
    }

    public async System.Threading.Tasks.Task<bool> call_setAutoComputeOffsetAsync(
        bool arg_1)
    {
        m_client.onOperationStarted.Invoke("setAutoComputeOffset");
        var result = await m_client.XsmClient.call_operation<bool, bool>(op_key_setAutoComputeOffset, arg_1);
        m_client.onOperationEnded.Invoke("setAutoComputeOffset");
        return result;
    }

}
}
