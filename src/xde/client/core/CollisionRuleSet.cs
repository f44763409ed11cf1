using almedor.serialization;
using almedor.serialization.msgpack;
using System;
using xde_types;
using System.Threading.Tasks;
using System.Collections.Generic;
using xde_types.core;


namespace xde.client.core
{
/** This component manages collision rules between groups of rigid bodies.  */
public class CollisionRuleSet : IClientComponent
{
    /// <summary>
    /// Filled by setup_references from m_bodies_id; null entries are written as reference -1.
    /// </summary>
    public List<xde.client.core.Body> bodies;
    public xde_types.core.collision_rule_data p_rule_data = xde_types.core.xde_collision_rule_data.default_value();
    public xde_types.vector_string p_groupNames = xde_types.xde_vector_string.default_value();
    public double p_impactDetectionThreshold = xde_types.xde_double.default_value();
    public bool p_logImpacts = xde_types.xde_bool.default_value();
    public xde_types.vector_pair_int_int p_disabledPairs = xde_types.xde_vector_pair_int_int.default_value();
    public List<long> m_bodies_id;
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
    public static string Type { get { return "core/CollisionRuleSet"; } }

    /** allows to pass variables to components, inside a struct that enables addition of new variables without breaking backward compatiblity. */
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();

    /** Constructor given the client and id. */
    public CollisionRuleSet(xde.client.XdeClient client, long id)
    {
        m_client = client;
        m_id = id;
        bodies = new List<xde.client.core.Body>();
        m_bodies_id= new List<long>();
        // All operation keys share this id-based prefix and are fixed when the instance is
        // constructed.
        op_key_updateCollisions = "xsm.core.CollisionRuleSet."+getId().ToString()+".operation.updateCollisions";
        op_key_addRigidBodyToGroup = "xsm.core.CollisionRuleSet."+getId().ToString()+".operation.addRigidBodyToGroup";
        op_key_removeRigidBodyFromGroup = "xsm.core.CollisionRuleSet."+getId().ToString()+".operation.removeRigidBodyFromGroup";
        op_key_setInteractionMode = "xsm.core.CollisionRuleSet."+getId().ToString()+".operation.setInteractionMode";
        op_key_multiBodyChange = "xsm.core.CollisionRuleSet."+getId().ToString()+".operation.multiBodyChange";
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
        // 5 top-level keys, the same count serialize writes; size must add up exactly to what
        // serialize emits.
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
        key = "bodies";
        ret += xde_types.xde_string.size(ref key);
        // This is sized with headerSize3 while serialize writes serializeArrayHeader for the same
        // count; both are expected to give the same byte length.
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(bodies.Count); // array of references
        for (int i1 = 0; i1 < bodies.Count; i1++)
        { 
            // A null body still takes one slot, written as -1, so the array count equals
            // bodies.Count.
            long id_bodies = bodies[i1] != null ? bodies[i1].getId() : - 1;
            ret += xde_types.xde_ref.size(ref id_bodies);
        }
        key = "sub_components";
        ret += xde_types.xde_string.size(ref key);
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // 0 elements
        key = "parameters";
        ret += xde_types.xde_string.size(ref key);
        // 5 parameters: groupNames, rule_data, impactDetectionThreshold, logImpacts,
        // disabledPairs, in the same order as serialize and deserialize.
        ret += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // using header just for counting number of variables
        key = "groupNames";
        ret += xde_types.xde_string.size(ref key);
        ret += xde_types.xde_vector_string.size(ref p_groupNames);
        key = "rule_data";
        ret += xde_types.xde_string.size(ref key);
        ret += xde_types.core.xde_collision_rule_data.size(ref p_rule_data);
        key = "impactDetectionThreshold";
        ret += xde_types.xde_string.size(ref key);
        ret += xde_types.xde_double.size(ref p_impactDetectionThreshold);
        key = "logImpacts";
        ret += xde_types.xde_string.size(ref key);
        ret += xde_types.xde_bool.size(ref p_logImpacts);
        key = "disabledPairs";
        ret += xde_types.xde_string.size(ref key);
        ret += xde_types.xde_vector_pair_int_int.size(ref p_disabledPairs);
        return ret;
    }
    /** Sirializes a component given a buffer and an offset.  */
    public virtual int serialize(byte[] dest, int offset)
    {
        int d = offset;
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d); // using header just for counting number of variables
        d += xde_types.xde_string.serialize(dest, "component_data", d);
        d += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, d);
        d += xde_types.xde_string.serialize(dest, "parent", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d); // 0 elements
        d += xde_types.xde_string.serialize(dest, "references", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, d); // 1 element
        d += xde_types.xde_string.serialize(dest, "bodies", d);
        // The count is read once, so the header and the loop agree even though the list may hold
        // nulls.
        int many_bodies = bodies.Count; // array of references
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, many_bodies, d);
        for (int i1 = 0; i1 < many_bodies; i1++)
        { 
            long id_bodies = bodies[i1] != null ? bodies[i1].getId() : - 1;
            d += xde_types.xde_ref.serialize(dest, id_bodies, d);
        }
        d += xde_types.xde_string.serialize(dest, "sub_components", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, d); // 0 elements
        d += xde_types.xde_string.serialize(dest, "parameters", d);
        d += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, d); // using header just for counting number of variables
        d += xde_types.xde_string.serialize(dest, "groupNames", d);
        d += xde_types.xde_vector_string.serialize(dest, p_groupNames, d);
        d += xde_types.xde_string.serialize(dest, "rule_data", d);
        d += xde_types.core.xde_collision_rule_data.serialize(dest, p_rule_data, d);
        d += xde_types.xde_string.serialize(dest, "impactDetectionThreshold", d);
        d += xde_types.xde_double.serialize(dest, p_impactDetectionThreshold, d);
        d += xde_types.xde_string.serialize(dest, "logImpacts", d);
        d += xde_types.xde_bool.serialize(dest, p_logImpacts, d);
        d += xde_types.xde_string.serialize(dest, "disabledPairs", d);
        d += xde_types.xde_vector_pair_int_int.serialize(dest, p_disabledPairs, d);
        return d - offset;
    }
    /** Deserializes a component given a buffer and an offset.  */
    public virtual int deserialize(byte[] src, int offset)
    {
        int d = offset;
        int array_elements = 0;
        string key_string = "";
        // Keys are read positionally and never checked; field order must match serialize exactly.
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // using header just for counting number of variables
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, d);
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // 0 elements
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // 1 element
        string check_key_bodies = "";
        d += xde_types.xde_string.deserialize(src, ref check_key_bodies, d);
        int count_bodies = -1;
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, d, ref count_bodies);
        long id_bodies = -1;
        // Grows the capacity to the incoming count before clearing so the list does not reallocate
        // while the ids are added. With a count of 0 or -1 the loop does not run and the list ends
        // up empty.
        if (m_bodies_id.Capacity < count_bodies) m_bodies_id.Capacity = count_bodies;
        m_bodies_id.Clear();
        for (int i1 = 0; i1 < count_bodies; i1++)
        {
            // Each id is added as read, -1 included, so null references written by serialize come
            // back as -1 entries.
            d += xde_types.xde_ref.deserialize(src, ref id_bodies, d);
            m_bodies_id.Add(id_bodies);
        }
            d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // 0 elements
        d += xde_types.xde_string.deserialize(src, ref key_string, d);
        d += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, d, ref array_elements); // using header just for counting number of variables
        string key_groupNames = "";
        d += xde_types.xde_string.deserialize(src, ref key_groupNames, d);
        d += xde_types.xde_vector_string.deserialize(src, ref p_groupNames, d);
        string key_rule_data = "";
        d += xde_types.xde_string.deserialize(src, ref key_rule_data, d);
        d += xde_types.core.xde_collision_rule_data.deserialize(src, ref p_rule_data, d);
        string key_impactDetectionThreshold = "";
        d += xde_types.xde_string.deserialize(src, ref key_impactDetectionThreshold, d);
        d += xde_types.xde_double.deserialize(src, ref p_impactDetectionThreshold, d);
        string key_logImpacts = "";
        d += xde_types.xde_string.deserialize(src, ref key_logImpacts, d);
        d += xde_types.xde_bool.deserialize(src, ref p_logImpacts, d);
        string key_disabledPairs = "";
        d += xde_types.xde_string.deserialize(src, ref key_disabledPairs, d);
        d += xde_types.xde_vector_pair_int_int.deserialize(src, ref p_disabledPairs, d);
        return d - offset;
    }
    /** Setup the references using ids.  */
    public virtual void setup_references()
    {
        bodies.Clear();
        for (int i1 = 0; i1 < m_bodies_id.Count; i1++)
        {
            // The cast throws if a found component is not a Body.
            bodies.Add((xde.client.core.Body) m_client.getComponent(m_bodies_id[i1]));
        }
    }
    /** Adjust the variables of a component given the content of a buffer. Return the number of bytes written into the buffer.  */
    public virtual int update_state(byte[] buffer, int offset)
    {
        // Returns 0 without reading, so no bytes of the buffer are consumed.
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
    private string op_key_updateCollisions;
    private string op_key_addRigidBodyToGroup;
    private string op_key_removeRigidBodyFromGroup;
    private string op_key_setInteractionMode;
    private string op_key_multiBodyChange;
    /** call_operation */
    public async Task<bool> call_updateCollisionsAsync()
    {
        // The same bracket as the other operations: onOperationEnded is skipped if the awaited
        // call throws.
        m_client.onOperationStarted.Invoke("updateCollisions");
        bool r = await m_client.XsmClient.call_operation<bool>(this.op_key_updateCollisions);
        m_client.onOperationEnded.Invoke("updateCollisions");
        return r;
    }
    /** call_operation */
    public async Task<bool> call_addRigidBodyToGroupAsync( long arg_1, int arg_2)
    {
        m_client.onOperationStarted.Invoke("addRigidBodyToGroup");
        // arg_1 and arg_2 are passed through unchecked; the server's boolean result is returned as
        // is.
        bool r = await m_client.XsmClient.call_operation<bool, long, int>(this.op_key_addRigidBodyToGroup, arg_1, arg_2);
        m_client.onOperationEnded.Invoke("addRigidBodyToGroup");
        return r;
    }
    /** call_operation */
    public async Task<bool> call_removeRigidBodyFromGroupAsync( long arg_1, int arg_2)
    {
        m_client.onOperationStarted.Invoke("removeRigidBodyFromGroup");
        bool r = await m_client.XsmClient.call_operation<bool, long, int>(this.op_key_removeRigidBodyFromGroup, arg_1, arg_2);
        m_client.onOperationEnded.Invoke("removeRigidBodyFromGroup");
        return r;
    }
    /** call_operation */
    public async Task<bool> call_setInteractionModeAsync( xde_types.core.group_interaction arg_1)
    {
        m_client.onOperationStarted.Invoke("setInteractionMode");
        bool r = await m_client.XsmClient.call_operation<bool, xde_types.core.group_interaction>(this.op_key_setInteractionMode, arg_1);
        m_client.onOperationEnded.Invoke("setInteractionMode");
        return r;
    }
    /** call_operation */
    public async Task<bool> call_multiBodyChangeAsync( xde_types.core.group_changes arg_1)
    {
        m_client.onOperationStarted.Invoke("multiBodyChange");
        bool r = await m_client.XsmClient.call_operation<bool, xde_types.core.group_changes>(this.op_key_multiBodyChange, arg_1);
        m_client.onOperationEnded.Invoke("multiBodyChange");
        return r;
    }
};
}
