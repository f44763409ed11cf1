/*
 * Client-side monitor that points at one RigidBody and receives a published asleep flag for it. It
 * serializes a five-entry map whose only non-empty section is references, which holds the body's
 * id. deserialize stores that id in m_body_id, and setup_references later resolves it to the
 * RigidBody object through the client, so the two must run in that order. update_state overwrites
 * the flag from each state message, and read_isAsleep copies it out.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;
using xde_types;
using almedor.serialization.msgpack;
using xde.client;
using xde.unity;
using UnityEngine;

namespace xde
{
namespace client
{
namespace core
{
public class RigidBodySleepMonitor : xde.client.IClientComponent
{
    /// <summary>
    /// Holds the id read from the "body" reference, with -1 before anything has been deserialized.
    /// body is what serialize actually uses.
    /// </summary>
    public long m_body_id = -1;
    public xde.client.core.RigidBody body;
    public static string Type { get { return "core/RigidBodySleepMonitor"; } }
    public virtual string getType() { return RigidBodySleepMonitor.Type; }
    public void FillComponentData(xde_types.component_data data)
    {
        m_xsm_component_data = data;
    }

    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
    /// <summary>
    /// The asleep flag from the latest state message, false-valued by default until update_state
    /// runs.
    /// </summary>
    private bool m_published_isAsleep = xde_bool.default_value();
    public virtual System.Collections.Generic.List<xde.client.IClientComponent> getSubComponents() { return new List<xde.client.IClientComponent>(); }
    public virtual List<string> getSubComponentsEntities() { return new List<string>(); }
    public virtual int size()
    {
        int size = 0;
        size += xsm_headers.headerSize3(5);
        string key;
        key = "component_data"; size += xde_string.size(ref key);
        size += xde_component_data.size(ref m_xsm_component_data);

        key = "parent"; size += xde_string.size(ref key);
        size += xsm_headers.headerSize3(0);

        key = "references"; size += xde_string.size(ref key);
        size += xsm_headers.headerSize3(1);

        key = "body"; size += xde_string.size(ref key);
        // A null body is written as id -1. Since serialize reads body and not m_body_id, an
        // instance that was deserialized but not yet resolved writes -1.
        long body_id_size = body != null ? body.getId() : -1;
        size += xde_ref.size(ref body_id_size);

        key = "sub_components"; size += xde_string.size(ref key);
        size += xsm_headers.headerSize3(0);

        key = "parameters"; size += xde_string.size(ref key);
        size += xsm_headers.headerSize3(0);
        return size;
    }
    public virtual int serialize(byte[] dest, int offset)
    {
        int size = offset;
        size += xsm_headers.serializeMapHeader(dest, 5, size);
        size += xde_string.serialize(dest, "component_data", size);
        size += xde_component_data.serialize(dest, m_xsm_component_data, size);

        size += xde_string.serialize(dest, "parent", size);
        size += xsm_headers.serializeMapHeader(dest, 0, size);

        size += xde_string.serialize(dest, "references", size);
        size += xsm_headers.serializeMapHeader(dest, 1, size);

        size += xde_string.serialize(dest, "body", size);
        long body_id_size = body != null ? body.getId() : -1;
        size += xde_ref.serialize(dest, body_id_size, size);

        size += xde_string.serialize(dest, "sub_components", size);
        size += xsm_headers.serializeMapHeader(dest, 0, size);

        size += xde_string.serialize(dest, "parameters", size);
        size += xsm_headers.serializeMapHeader(dest, 0, size);
        return size - offset;
    }

    public virtual int deserialize(byte[] src, int offset)
    {
        int start = offset;
        int map_size = 0; string key = "";
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
        offset += xde_string.deserialize(src, ref key, offset);
        offset += xde_component_data.deserialize(src, ref m_xsm_component_data, offset);

        offset += xde_string.deserialize(src, ref key, offset);
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);

        offset += xde_string.deserialize(src, ref key, offset);
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
        string key2 = "";

        offset += xde_string.deserialize(src, ref key2, offset);
        // Only the id is stored here. The object reference stays unchanged until setup_references
        // runs.
        offset += xde_ref.deserialize(src, ref m_body_id, offset);

        offset += xde_string.deserialize(src, ref key, offset);
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);

        offset += xde_string.deserialize(src, ref key, offset);
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
        return offset - start;
    }
    public virtual void setup_references()
    {
        // Looks the id up in the client and casts the result. A component of another type raises
        // InvalidCastException, while a null lookup leaves body null.
        body = (RigidBody)(m_client.getComponent(m_body_id));
    }

    /// <summary>
    /// Reads an array header (its count is ignored) and one bool, then returns the bytes consumed
    /// relative to offset.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset)
    {
        int start = 0;
        int array_size = 0;
        start += xsm_headers.deserializeArrayHeader(buffer, offset + start, ref array_size);
        start += xde_bool.deserialize(buffer, ref m_published_isAsleep, offset + start);
        return start;
    }

    protected long m_id;
    protected xde.client.XdeClient m_client;
    /// <summary>
    /// Stays 0 until setClientId is called.
    /// </summary>
    protected int m_client_id;
    public RigidBodySleepMonitor(xde.client.XdeClient client, long id)
    {
        m_client = client;
        m_id = id;
        body = null;
    }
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
    /// <summary>
    /// A plain flag with its own backing field. Nothing in this class reads or sets it.
    /// </summary>
    private bool new_published;
    public bool Published {
        get { return new_published; }
        set { new_published = value; }
    }
    public void read_isAsleep(ref bool value)
    {
        value = m_published_isAsleep;
    }
}

} // core::
} // client::
} // xde::
