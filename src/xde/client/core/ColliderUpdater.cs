using almedor.serialization;
using almedor.serialization.msgpack;
using System;
using xde_types;
using System.Threading.Tasks;
using System.Collections.Generic;


namespace xde.client.core
{
/** This component updates the mesh of a Collider component.  */
public class ColliderUpdater : IClientComponent
{
    /// <summary>
    /// Set by setup_references from m_collider_id; stays null until that runs or when the id
    /// resolves to no component. size and serialize then write -1 as the collider reference.
    /// </summary>
    public xde.client.core.Collider collider;
    protected long m_id;
    protected xde.client.XdeClient m_client;

    /** id that is used to simplify usage of containers, and inserting/removing components */
    protected int m_client_id;
    public long getId(){ 
        return m_id; 
    }
    /** id that is used to simplify usage of containers, and inserting/removing components */
    public int getClientId() { return m_client_id; }
    /** Sets the id that is used to simplify usage of containers, and inserting/removing components */
    public void setClientId(int id) { m_client_id = id; }

    /** Definition of the constant string for this type of component. */
    public static string Type { get { return "core/ColliderUpdater"; } }

    /** allows to pass variables to components, inside a struct that enables addition of new variables without breaking backward compatiblity. */
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
    /** collider. */
    public long m_collider_id = -1;
    public bool p_async = xde_types.xde_bool.default_value();

    /** Constructor given the client and id. */
    public ColliderUpdater(xde.client.XdeClient client, long id)
    {
        m_client = client;
        m_id = id;
        collider = null;
        // Both keys are built once from the id given here, so the subscription and operation names
        // are fixed for this instance's lifetime.
        subscription_key_mesh = "xsm.core.ColliderUpdater."+m_id.ToString()+".subscribe.mesh";
        op_key_set_mesh = "xsm.core.ColliderUpdater."+getId().ToString()+".operation.set_mesh";
    }
    /** Get the type of this component. */
    public virtual string getType() { return Type; }

    /** Gives the list of all the subcomponents of this component. */
    public virtual List<xde.client.IClientComponent> getSubComponents() { return new List<xde.client.IClientComponent>(); }

    /** Gives the list of all the subcomponents entities of this component. */
    public virtual List<string> getSubComponentsEntities() { return new List<string>(); }

    /**
    Component data, not tied to the component per-se, but provided to the component by the network communication interface.
    The core argument is whether the component should be loaded and updated or not on the client.
    */
    public void FillComponentData( xde_types.component_data data) { m_xsm_component_data = data; }

    /** Gives the size of the buffer source used to serialize this component */
    public virtual int size()
    {
        int ret = 0;
        // The 5 must match the number of top-level keys written by serialize (component_data,
        // parent, references, sub_components, parameters), or the computed size will differ from
        // the bytes written.
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // using header just for counting number of variables
        string key = "component_data";
        ret += xde_types.xde_string.size(ref key);
        ret += xde_types.xde_component_data.size(ref m_xsm_component_data);
        key = "parent";
        ret += xde_types.xde_string.size(ref key);
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // 0 elements
        key = "references";
        ret += xde_types.xde_string.size(ref key);
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(1); // 1 element
        key = "collider";
        ret += xde_types.xde_string.size(ref key);
        // Mirrors serialize so the measured reference has the same value, and therefore the same
        // encoded size, as the one written.
        long collider_id = -1;
        if (collider != null) collider_id = collider.getId();
        ret += xde_types.xde_ref.size(ref collider_id);
        key = "sub_components";
        ret += xde_types.xde_string.size(ref key);
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // 0 elements
        key = "parameters";
        ret += xde_types.xde_string.size(ref key);
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(1); // using header just for counting number of variables
        key = "async";
        ret += xde_types.xde_string.size(ref key);
        ret += xde_types.xde_bool.size(ref p_async);
        return ret;
    }
    /** Sirializes a component given a buffer and an offset.  */
    public virtual int serialize(byte[] dest, int offset)
    {
        int d = offset;
        // Every header and key here must stay in the same order and count as in size and
        // deserialize; the reader follows position, not key names.
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d); // using header just for counting number of variables
        d += xde_types.xde_string.serialize(dest, "component_data", d);
        d += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, d);
        d += xde_types.xde_string.serialize(dest, "parent", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d); // 0 elements
        d += xde_types.xde_string.serialize(dest, "references", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, d); // 1 element
        d += xde_types.xde_string.serialize(dest, "collider", d);
        long collider_id = -1;
        if (collider != null) collider_id = collider.getId();
        d += xde_types.xde_ref.serialize(dest, collider_id, d);
        d += xde_types.xde_string.serialize(dest, "sub_components", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d); // 0 elements
        d += xde_types.xde_string.serialize(dest, "parameters", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, d); // using header just for counting number of variables
        d += xde_types.xde_string.serialize(dest, "async", d);
        d += xde_types.xde_bool.serialize(dest, p_async, d);
        // Returns the byte count written from offset, which callers can check against size().
        return d - offset;
    }
    /** Deserializes a component given a buffer and an offset.  */
    public virtual int deserialize(byte[] src, int offset)
    {
        int d = offset;
        int array_elements = 0;
        string key_string = "";
        // Keys are read and never compared with expected names, so the buffer must have exactly
        // the layout serialize produces. The header counts read into array_elements are not used
        // to drive the reads.
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // using header just for counting number of variables
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, d);
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // 0 elements
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // 1 element
        string check_key_collider = "";
        d += xde_types.xde_string.deserialize(src, ref check_key_collider, d);
        // Only the id is stored here; the collider object itself is resolved later in
        // setup_references, once the client can look components up.
        d += xde_types.xde_ref.deserialize(src, ref m_collider_id, d);
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // 0 elements
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // using header just for counting number of variables
        string key_async = "";
        d += xde_types.xde_string.deserialize(src, ref key_async, d);
        d += xde_types.xde_bool.deserialize(src, ref p_async, d);
        return d - offset;
    }
    /** Setup the references using ids.  */
    public virtual void setup_references()
    {
        // The cast throws if the component found under this id is not a Collider.
        collider = (xde.client.core.Collider) m_client.getComponent(m_collider_id);
    }
    /** Adjust the variables of a component given the content of a buffer. Return the number of bytes written into the buffer.  */
    public virtual int update_state(byte[] buffer, int offset)
    {
        // Returns 0 without reading, so no bytes of the buffer are consumed for this component.
        return 0;
    }
    private bool new_published = false;
    /** Indicates whether this instance has been updated recently. */
    public bool Published {
        get {
            return new_published;
        }
        set {
            new_published = value;
        }
    }
    private string subscription_key_mesh;
    private string op_key_set_mesh;
    bool mesh_first_write = true;
    /// <summary>
    /// Holds a separate copy of the last mesh sent, taken by a serialize and deserialize round
    /// trip, so the next call's inequality test compares against that copy rather than the caller's
    /// object.
    /// </summary>
    xde_types.mesh_batch previous_value_mesh = xde_types.xde_mesh_batch.default_value();
    /// <summary>
    /// Scratch buffer for that round trip; it grows to the largest mesh seen and is never shrunk.
    /// </summary>
    byte[] clone_mesh = new byte[255];
    /** write to a xsm variable. Buffer values are not copied to client's internal buffers, so the original buffers may be garbage collected. To trigger the send to client use PushChanges(). */
    public void write_mesh(xde_types.mesh_batch value, bool force = false)
    {
        // Writes are dropped entirely until the client reports its components registered; the
        // first-write flag stays set, so the next mesh after registration is sent.
        if(!m_client.ComponentsRegistered) return;
        // A null mesh is never sent. Otherwise it is sent when forced, on the first write, or when
        // it differs from the stored copy under the type's != operator.
        if ((value != null) && ( force || (value != previous_value_mesh) || mesh_first_write))
        {
            mesh_first_write = false;
            int size_of = xde_types.xde_mesh_batch.size(ref value);
            if(clone_mesh.Length < size_of) clone_mesh = new byte[size_of];
            xde_types.xde_mesh_batch.serialize(clone_mesh, value, 0);
            xde_types.xde_mesh_batch.deserialize(clone_mesh, ref previous_value_mesh, 0);
            // The caller's original value is sent, not the stored copy.
            m_client.XsmClient.send_subscribe<xde_types.mesh_batch>(this.subscription_key_mesh, value);
        }
    }
    /** call_operation */
    public async Task<int> call_set_meshAsync( xde_types.mesh_batch arg_1)
    {
        // The started and ended events bracket the awaited call. If call_operation throws,
        // onOperationEnded is not raised for this call.
        m_client.onOperationStarted.Invoke("set_mesh");
        int r = await m_client.XsmClient.call_operation<int, xde_types.mesh_batch>(this.op_key_set_mesh, arg_1);
        m_client.onOperationEnded.Invoke("set_mesh");
        return r;
    }
};
}
