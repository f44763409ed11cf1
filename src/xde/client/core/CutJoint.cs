/*
 * Client-side proxy for a cut joint between two rigid bodies, kept in step with a remote state
 * model. The constructor takes a client and an id, and the id fixes the operation keys.
 * deserialize then fills the parameters and body ids from a nested msgpack map, and
 * setup_references must run afterwards to turn those ids into RigidBody objects through the
 * client. size and serialize walk the same map layout, so size gives the exact buffer length
 * serialize needs. The async call methods send enable, disable and body-setting operations through
 * the client's XsmClient, raising the client's start and end events around each call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;

namespace xde.client.core
{

public class CutJoint : IClientComponent
{
    /// <summary>
    /// Resolved bodies. They are null until setup_references looks up m_body1_id and m_body2_id,
    /// and a null body is serialized as id -1.
    /// </summary>
    public RigidBody         body1                                ;
    public RigidBody         body2                                ;

    
    protected long         m_id;
    protected XdeClient    m_client;
    /// <summary>
    /// Set only from outside through setClientId, so it stays 0 until then.
    /// </summary>
    protected int          m_client_id;

    /// <summary>
    /// Per-instance operation keys, built once in the constructor from the component id.
    /// </summary>
    string op_key_enable                    ;
    string op_key_disable                   ;
    string op_key_set_body1                 ;
    string op_key_set_body2                 ;
	
    public long getId()
    {
        return m_id;
    }
    public         int getClientId()
    {
        return m_client_id;
    }
    public         void setClientId(int id)
    {
        m_client_id = id;
    }
    bool  new_published       ;
    public static string Type           
    {
        get { return "core/CutJoint"; }
    }
    public virtual string getType ()
    {
        return Type;
    }
    /// <summary>
    /// Keeps the given object as the component data that serialize writes, and that deserialize
    /// overwrites, under the "component_data" key.
    /// </summary>
    public void FillComponentData(xde_types.component_data data)
    {
        this.m_xsm_component_data = data;
    }
    public string         p_name                = xde_types.xde_string.default_value             ();
    public Displacementd      p_position            = xde_types.xde_displacementd.default_value          ();
    public bool         p_enabled_at_startup  = xde_types.xde_bool.default_value         ();
    /// <summary>
    /// Body ids filled by deserialize. -1 is the value serialize writes for a missing body. They
    /// stay unresolved until setup_references runs.
    /// </summary>
    public long   m_body1_id                    = -1;
    public long   m_body2_id                    = -1;
    protected xde_types.component_data  m_xsm_component_data  = xde_types.xde_component_data.default_value  ();
    /// <summary>
    /// Bodies start null. The keys embed the id, so id 7 gives
    /// "xsm.core.CutJoint.7.operation.enable".
    /// </summary>
    public CutJoint (XdeClient client, long id)
    {
        m_client = client;
        m_id     = id;

        body1                                = null;
        body2                                = null;
    	op_key_enable                        = "xsm.core.CutJoint." + getId() + ".operation.enable"                        ;
		op_key_disable                       = "xsm.core.CutJoint." + getId() + ".operation.disable"                       ;
		op_key_set_body1                     = "xsm.core.CutJoint." + getId() + ".operation.set_body1"                     ;
		op_key_set_body2                     = "xsm.core.CutJoint." + getId() + ".operation.set_body2"                     ;
    }
    
    /// <summary>
    /// Returns a new empty list on each call, matching the empty "sub_components" map that
    /// serialize writes.
    /// </summary>
    public virtual List<IClientComponent> getSubComponents()
    {
    	List<IClientComponent> components = new List<IClientComponent>();
        return components;
    }

    public virtual List<string> getSubComponentsEntities()
    { 
    	List<string> entities = new List<string>();
        return entities;
    }

    /// <summary>
    /// Sums the encoded length of exactly what serialize writes, in the same order: a five-entry
    /// map of component_data, an empty parent map, a two-entry references map, an empty
    /// sub_components map and a three-entry parameters map. Any entry added to serialize must be
    /// added here too, or a buffer sized from this value will be too short.
    /// </summary>
    public virtual int size()
    {
        int size = 0;
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // map
        string key;
        key = "component_data" ;
        size += xde_types.xde_string.size(ref key);
        size += xde_types.xde_component_data.size(ref m_xsm_component_data);
        key = "parent" ;
        size += xde_types.xde_string.size(ref key);
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map
        key = "references" ;
        size += xde_types.xde_string.size(ref key);
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(2); // map
        key = "body1" ;
        size += xde_types.xde_string.size(ref key);
        // Uses the live body's id rather than m_body1_id, so this size matches what serialize will
        // write.
        long body1_id = body1 != null ? body1.getId() : -1;
        size += xde_types.xde_ref.size(ref body1_id);
        key = "body2" ;
        size += xde_types.xde_string.size(ref key);
        long body2_id = body2 != null ? body2.getId() : -1;
        size += xde_types.xde_ref.size(ref body2_id);
        key = "sub_components" ;
        size += xde_types.xde_string.size(ref key);
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map
        key = "parameters" ;
        size += xde_types.xde_string.size(ref key);
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(3); // map
        key = "name" ;
        size += xde_types.xde_string.size(ref key);
        size += xde_types.xde_string         .size(ref p_name               );
        key = "position" ;
        size += xde_types.xde_string.size(ref key);
        size += xde_types.xde_displacementd      .size(ref p_position           );
        key = "enabled_at_startup" ;
        size += xde_types.xde_string.size(ref key);
        size += xde_types.xde_bool         .size(ref p_enabled_at_startup );
        return size;
    }

    /// <summary>
    /// Writes the map into dest from offset and returns the number of bytes written. The running
    /// position starts at offset, which is why the result subtracts it. dest must hold at least
    /// size() bytes past offset.
    /// </summary>
    public virtual int serialize (byte[] dest, int offset)
    {
        string key;
        int size = offset;
        size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader (dest, 5, size); // map{
        key = "component_data" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, size);
        key = "parent" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size); // map{
        key = "references" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, size); // map{
        key = "body1" ;
        size += xde_types.xde_string.serialize(dest, key, size);
        // A null body is written as reference -1, the same value m_body1_id starts with.
        long body1_id = body1 != null ? body1.getId() : -1;
        size += xde_types.xde_ref   .serialize(dest, body1_id, size);
        key = "body2" ;
        size += xde_types.xde_string.serialize(dest, key, size);
        long body2_id = body2 != null ? body2.getId() : -1;
        size += xde_types.xde_ref   .serialize(dest, body2_id, size);
        key = "sub_components" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size); // map{
        key = "parameters" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, size); // map{
        key = "name" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += xde_types.xde_string        .serialize(dest, p_name, size);
        key = "position" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += xde_types.xde_displacementd .serialize(dest, p_position, size);
        key = "enabled_at_startup" ;
        size += xde_types.xde_string        .serialize(dest, key, size);
        size += xde_types.xde_bool          .serialize(dest, p_enabled_at_startup, size);

        return size-offset;
    }

    /// <summary>
    /// Reads the layout serialize writes, strictly by position. Map counts land in _n and key
    /// strings in key, _key or key_params, and all of them are then ignored, so entries in any
    /// other order would be read into the wrong fields. Returns the number of bytes consumed.
    /// </summary>
    public virtual int deserialize (byte[] src, int offset)
    {
        int size = offset;
        int _n = 0;
        string key = "";
        size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader (src, size, ref _n); // map{
        size += xde_types.xde_string        .deserialize(src, ref key, size);
        size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, size);
        size += xde_types.xde_string        .deserialize(src, ref key, size);
        size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref _n); // map{
        size += xde_types.xde_string        .deserialize(src, ref key, size);
        size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref _n); // map{
        string _key = "";
        size += xde_types.xde_string.deserialize(src, ref _key, size);
        // Only the ids are stored here. body1 and body2 keep their previous objects until
        // setup_references runs.
        size += xde_types.xde_ref   .deserialize  (src, ref m_body1_id, size);
        size += xde_types.xde_string.deserialize(src, ref _key, size);
        size += xde_types.xde_ref   .deserialize  (src, ref m_body2_id, size);
        size += xde_types.xde_string        .deserialize(src, ref key, size);
        size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref _n); // map{
        size += xde_types.xde_string        .deserialize(src, ref key, size);
        size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref _n); // map{
        string key_params = "";
        size += xde_types.xde_string        .deserialize(src, ref key_params, size);
        size += xde_types.xde_string        .deserialize (src, ref p_name               , size);
        size += xde_types.xde_string        .deserialize(src, ref key_params, size);
        size += xde_types.xde_displacementd .deserialize (src, ref p_position           , size);
        size += xde_types.xde_string        .deserialize(src, ref key_params, size);
        size += xde_types.xde_bool          .deserialize (src, ref p_enabled_at_startup , size);

        return size-offset;
    }

    /// <summary>
    /// Looks up both stored ids through the client. It must run after deserialize, once the bodies
    /// exist in the client. A component that is not a RigidBody makes the cast throw
    /// InvalidCastException, while a null lookup result leaves the field null.
    /// </summary>
    public virtual void setup_references ()
    {
        body1 = (RigidBody)m_client.getComponent(m_body1_id);

        body2 = (RigidBody)m_client.getComponent(m_body2_id);
    }

    /// <summary>
    /// Reads no state from buffer and reports 0 bytes consumed.
    /// </summary>
    public virtual int update_state (byte[] buffer, int offset)
    {
        int size = 0;

        return size;
    }

    // Setters and getters
    public bool Published
    {
        set
        {
            new_published = value;
        }
        get
        {
            return new_published;
        }
    }

    // ============================= Function interface ==========================

    // interface to the state model enable function.
    public async Task<bool> call_enableAsync ()
    {
		// The started event is raised before the remote call and the ended event only after the
		// awaited result arrives. Both carry the operation name.
		m_client.onOperationStarted.Invoke ("enable");
        bool result = await m_client.XsmClient.call_operation<bool>(op_key_enable);
                      		m_client.onOperationEnded.Invoke ("enable");
        return result;
    }
	
    // interface to the state model disable function.
    public async Task<bool> call_disableAsync ()
    {
		m_client.onOperationStarted.Invoke ("disable");
        bool result = await m_client.XsmClient.call_operation<bool>(op_key_disable);
                      		m_client.onOperationEnded.Invoke ("disable");
        return result;
    }
	
    // interface to the state model set_body1 function.
    public async Task<bool> call_set_body1Async (long  arg_1 /*body_id*/)
    {
		m_client.onOperationStarted.Invoke ("set_body1");
        // Sends the body id as the single argument under the set_body1 key and returns the
        // resulting bool unchanged.
        bool result = await m_client.XsmClient.call_operation<bool, long >(op_key_set_body1, arg_1);
                      		m_client.onOperationEnded.Invoke ("set_body1");
        return result;
    }
	
    // interface to the state model set_body2 function.
    public async Task<bool> call_set_body2Async (long  arg_1 /*body_id*/)
    {
		m_client.onOperationStarted.Invoke ("set_body2");
        bool result = await m_client.XsmClient.call_operation<bool, long >(op_key_set_body2, arg_1);
                      		m_client.onOperationEnded.Invoke ("set_body2");
        return result;
    }
	
}

	
}
