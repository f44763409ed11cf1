/*
 * Mirrors a monitor component that refers to one PositionBasedManipulator and holds three
 * published displacements. size and serialize encode the reference as the manipulator's id, or -1
 * when none is linked; deserialize stores the incoming id in m_manipulator_id, and
 * setup_references later turns it into the object through m_client.getComponent, so it must run
 * after deserialize. update_state decodes the three displacements from a state buffer, and the
 * read_ methods hand back the latest decoded values.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;


namespace xde.client.core
{
public class PositionBasedManipulatorMonitor : IClientComponent
{
	protected long m_id;
	protected XdeClient m_client;
	protected int m_client_id;


	/// <summary>
	/// Null from construction until setup_references resolves it; size and serialize read its id
	/// from here, not from m_manipulator_id.
	/// </summary>
	public PositionBasedManipulator manipulator;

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
			return "core/PositionBasedManipulatorMonitor";
		}
	}

public virtual string getType()
{
	return Type;
}

public void FillComponentData(xde_types.component_data data)
{
	m_xsm_component_data = data;
}

public PositionBasedManipulatorMonitor(XdeClient client, long id)
{
	m_client = client;
	m_id = id;
		manipulator = null;
}
public virtual List<IClientComponent> getSubComponents()
{
	return new List<IClientComponent>() { };
}

public virtual List<string> getSubComponentsEntities()
{
	return new List<string>() { };
}

/// <summary>
/// Same five-entry layout as the manipulator, except references holds one entry and parameters is
/// empty.
/// </summary>
public virtual int size()
{
    int r = 0 + almedor.serialization.msgpack.xsm_headers.headerSize3(5);
    string key;

    key = "component_data";
    r += xde_types.xde_string.size(ref key) + xde_types.xde_component_data.size(ref m_xsm_component_data);

    key = "parent";
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);

    key = "references";
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(1);

    key = "manipulator";
    r += xde_types.xde_string.size(ref key);
    // A linked manipulator with id 7 is encoded as 7; with none linked, -1 is encoded instead, and
    // serialize applies the same rule.
    var manipulator_ref = manipulator != null ? manipulator.getId() : -1L;
    r += xde_types.xde_ref.size(ref manipulator_ref);

    key = "sub_components";
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);

    key = "parameters";
    r += xde_types.xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
    return r;
}
public virtual int serialize(byte[] dest, int offset)
{
    int r = offset;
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
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, r);

    key = "manipulator";
    r += xde_types.xde_string.serialize(dest, key, r);
    var manipulator_ref = manipulator != null ? manipulator.getId() : -1L;
    r += xde_types.xde_ref.serialize(dest, manipulator_ref, r);

    key = "sub_components";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, r);

    key = "parameters";
    r += xde_types.xde_string.serialize(dest, key, r);
    r += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, r);
    return r - offset;
}
/// <summary>
/// Reads the fields in the order serialize writes them without checking keys or counts; the
/// reference lands in m_manipulator_id, while the manipulator field stays as it was until
/// setup_references.
/// </summary>
public virtual int deserialize(byte[] src, int offset)
{
    int r = offset;
    int map_size = 0;
    string s = "";
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, r);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);
    string key = "";
    r += xde_types.xde_string.deserialize(src, ref key, r);
    // The single reference entry is read straight into the id; a references map with any other
    // count would misalign every later read.
    r += xde_types.xde_ref.deserialize(src, ref m_manipulator_id, r);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);

    r += xde_types.xde_string.deserialize(src, ref s, r);
    r += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, r, ref map_size);
    return r - offset;
}
/// <summary>
/// Resolves the stored id through the client; the explicit cast throws InvalidCastException if the
/// component found is of another type.
/// </summary>
public virtual void setup_references()
{
	manipulator = (PositionBasedManipulator)m_client.getComponent(m_manipulator_id);
}

/// <summary>
/// Reads an array header, then the desired, target and device attach points in that fixed order;
/// array_size is not checked. Returns the bytes consumed counted from offset so the caller can
/// advance past this component.
/// </summary>
public virtual int update_state(byte[] buffer, int offset)
{
    int d = 0;

    int array_size = 0;
    d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + d, ref array_size);
    d += xde_types.xde_displacementd.deserialize(buffer, ref m_published_desired_attach_point, offset + d);
    d += xde_types.xde_displacementd.deserialize(buffer, ref m_published_target_attach_point, offset + d);
    d += xde_types.xde_displacementd.deserialize(buffer, ref m_published_device_attach_point, offset + d);
    return d;
}

public bool Published { get => new_published; set => new_published = value; }
private bool new_published;

/// <summary>
/// Reference id from the last deserialize, -1 until then.
/// </summary>
public long m_manipulator_id = -1L;
protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

/// <summary>
/// Latest values decoded by update_state; they hold type defaults until the first update.
/// </summary>
private Displacementd m_published_desired_attach_point = xde_types.xde_displacementd.default_value();
private Displacementd m_published_target_attach_point = xde_types.xde_displacementd.default_value();
private Displacementd m_published_device_attach_point = xde_types.xde_displacementd.default_value();

/// <summary>
/// Each read_ method copies the latest decoded value into the caller's variable and does not decode
/// anything itself.
/// </summary>
public void read_desired_attach_point(ref Displacementd value)
{
	value = m_published_desired_attach_point;
}

public void read_target_attach_point(ref Displacementd value)
{
	value = m_published_target_attach_point;
}

public void read_device_attach_point(ref Displacementd value)
{
	value = m_published_device_attach_point;
}


}
}
