/*
 * Provides the client component "hand/MittenHand", a Skeleton assembled from thirteen core
 * components. There are five rigid bodies (palm, thumb, thumb_3, middle, middle_3), colliders on
 * palm, thumb_3 and middle_3, a free joint on the palm, fixed joints holding thumb and middle to
 * the palm, and hinge joints linking thumb_3 to thumb and middle_3 to middle. The constructor
 * creates and wires these parts. size and serialize write a five-entry map whose references and
 * sub_components values hold ids, with -1 for a missing HandParameters. deserialize only stores
 * those ids, so setup_references must run afterwards to swap the fields for the instances the
 * client holds under each id. A no-argument updateMorphology operation is forwarded through the
 * client with start and end callbacks.
 */
using xde.client.hand;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client.core;

namespace xde.client.hand
{
public class MittenHand : xde.client.core.Skeleton
{
    /// <summary>
    /// Hides the base static Type, so getType reports "hand/MittenHand".
    /// </summary>
    public new static string Type => "hand/MittenHand";
    public override string getType() => Type;
    /// <summary>
    /// Replaces the stored component data; serialize writes it as the first map value.
    /// </summary>
    public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }

    /// <summary>
    /// Stays null until setup_references; size and serialize encode a null here as -1.
    /// </summary>
    public HandParameters hand_parameters;
    /// <summary>
    /// Filled only by deserialize and read by setup_references; -1 matches the encoding of an
    /// absent HandParameters.
    /// </summary>
    public long m_hand_parameters_id = -1;
    /// <summary>
    /// Each part field is paired with an id field. The id fields are written only by deserialize,
    /// while size and serialize read getId from the object currently held in the part field.
    /// </summary>
    public xde.client.core.Collider m_sub_thumb_3_collider;
    public long m_sub_thumb_3_collider_id;
    public xde.client.core.HingeJoint m_sub_middle_3_joint;
    public long m_sub_middle_3_joint_id;
    public xde.client.core.RigidBody m_sub_palm_body;
    public long m_sub_palm_body_id;
    public xde.client.core.RigidBody m_sub_thumb_body;
    public long m_sub_thumb_body_id;
    public xde.client.core.RigidBody m_sub_middle_3_body;
    public long m_sub_middle_3_body_id;
    public xde.client.core.Collider m_sub_palm_collider;
    public long m_sub_palm_collider_id;
    public xde.client.core.FreeJoint m_sub_palm_joint;
    public long m_sub_palm_joint_id;
    public xde.client.core.RigidBody m_sub_thumb_3_body;
    public long m_sub_thumb_3_body_id;
    public xde.client.core.FixedJoint m_sub_middle_joint;
    public long m_sub_middle_joint_id;
    public xde.client.core.HingeJoint m_sub_thumb_3_joint;
    public long m_sub_thumb_3_joint_id;
    public xde.client.core.RigidBody m_sub_middle_body;
    public long m_sub_middle_body_id;
    public xde.client.core.FixedJoint m_sub_thumb_joint;
    public long m_sub_thumb_joint_id;
    public xde.client.core.Collider m_sub_middle_3_collider;
    public long m_sub_middle_3_collider_id;
    /// <summary>
    /// Built in the constructor from the component id, e.g.
    /// "xsm.hand.MittenHand.7.operation.updateMorphology" for id 7.
    /// </summary>
    string op_key_updateMorphology;

    /// <summary>
    /// Backing field for Published; nothing else in this class reads it.
    /// </summary>
    private bool new_published;

    // Constructor, including the creation of sub objects.
    public MittenHand(XdeClient client, long id)
        : base(client, id)
    {
        // Starts null, so until setup_references resolves it, the hand_parameters reference
        // serializes as -1.
        hand_parameters = null;
        // Each part is created by type string and cast. A returned object of another type makes
        // the cast throw InvalidCastException, while a null result leaves the field null.
        m_sub_thumb_3_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
        m_sub_middle_3_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
        m_sub_palm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
        m_sub_thumb_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
        m_sub_middle_3_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
        m_sub_palm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
        m_sub_palm_joint = (xde.client.core.FreeJoint)client.CreateComponent("core/FreeJoint");
        m_sub_thumb_3_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
        m_sub_middle_joint = (xde.client.core.FixedJoint)client.CreateComponent("core/FixedJoint");
        m_sub_thumb_3_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
        m_sub_middle_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
        m_sub_thumb_joint = (xde.client.core.FixedJoint)client.CreateComponent("core/FixedJoint");
        m_sub_middle_3_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");

        // Links each collider to its body and each joint to its child and parent. The resulting
        // chain is palm→thumb (fixed), thumb→thumb_3 (hinge), palm→middle (fixed) and
        // middle→middle_3 (hinge).
        m_sub_thumb_3_collider.rigid_body = m_sub_thumb_3_body;
        m_sub_middle_3_joint.child_body = m_sub_middle_3_body;
        m_sub_middle_3_joint.parent_body = m_sub_middle_body;
        m_sub_palm_collider.rigid_body = m_sub_palm_body;
        // The palm's free joint gets only a child body; no parent is assigned to it here.
        m_sub_palm_joint.child_body = m_sub_palm_body;
        m_sub_middle_joint.child_body = m_sub_middle_body;
        m_sub_middle_joint.parent_body = m_sub_palm_body;
        m_sub_thumb_3_joint.child_body = m_sub_thumb_3_body;
        m_sub_thumb_3_joint.parent_body = m_sub_thumb_body;
        m_sub_thumb_joint.child_body = m_sub_thumb_body;
        m_sub_thumb_joint.parent_body = m_sub_palm_body;
        m_sub_middle_3_collider.rigid_body = m_sub_middle_3_body;
        // Computed after the parts exist, from the id read once at construction.
        op_key_updateMorphology = "xsm.hand.MittenHand." + this.getId().ToString() + ".operation.updateMorphology";
    }

    // Access to sub-components list.
    public override List<IClientComponent> getSubComponents()
    {
        // Returns thirteen parts in a fixed order that matches getSubComponentsEntities position
        // by position.
        return new List<IClientComponent> { m_sub_thumb_3_collider, m_sub_middle_3_joint, m_sub_palm_body, m_sub_thumb_body, m_sub_middle_3_body, m_sub_palm_collider, m_sub_palm_joint, m_sub_thumb_3_body, m_sub_middle_joint, m_sub_thumb_3_joint, m_sub_middle_body, m_sub_thumb_joint, m_sub_middle_3_collider };
    }

    // Access to sub-components entities id list.
    public override List<string> getSubComponentsEntities()
    {
        // Names the entity of each part at the same index. A collider takes its body's name and a
        // joint takes its child body's name, e.g. index 1, middle_3_joint, maps to "middle_3", and
        // index 6, palm_joint, maps to "palm". Some names repeat on purpose because several parts
        // share an entity.
        return new List<string> { "thumb_3", "middle_3", "palm", "thumb", "middle_3", "palm", "palm", "thumb_3", "middle", "thumb_3", "middle", "thumb", "middle_3" };
    }

    // Size.
    public override int size()
    {
        var size = 0;
        // The outer header covers five keys: component_data, parent, references, sub_components
        // and parameters.
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
        var key_component_data = "component_data";
        size += xde_types.xde_string.size(ref key_component_data) + xde_types.xde_component_data.size(ref m_xsm_component_data);
        var key_parent = "parent";
        // The full base encoding is counted as the "parent" value, mirroring serialize.
        size += xde_types.xde_string.size(ref key_parent) + base.size();
        var key_references = "references";
        // The references map holds exactly one entry, hand_parameters.
        size += xde_types.xde_string.size(ref key_references) + almedor.serialization.msgpack.xsm_headers.headerSize3(1);
        var key_hand_parameters = "hand_parameters";
        size += xde_types.xde_string.size(ref key_hand_parameters);
        // A null hand_parameters is counted as -1, the same value serialize writes, so the two
        // byte counts agree.
        var val_hand_parameters = hand_parameters != null ? hand_parameters.getId() : -1;
        size += xde_types.xde_ref.size(ref val_hand_parameters);
        var key_sub_components = "sub_components";
        // The sub_components header is sized for thirteen entries and must equal the number of
        // key/reference pairs added below and written in serialize.
        size += xde_types.xde_string.size(ref key_sub_components) + almedor.serialization.msgpack.xsm_headers.headerSize3(13);
        var key_thumb_3_collider = "thumb_3_collider";
        size += xde_types.xde_string.size(ref key_thumb_3_collider);
        // Every part's getId is read directly, so a null part field makes this throw
        // NullReferenceException.
        var val_thumb_3_collider = m_sub_thumb_3_collider.getId();
        size += xde_types.xde_ref.size(ref val_thumb_3_collider);
        var key_middle_3_joint = "middle_3_joint";
        size += xde_types.xde_string.size(ref key_middle_3_joint);
        var val_middle_3_joint = m_sub_middle_3_joint.getId();
        size += xde_types.xde_ref.size(ref val_middle_3_joint);
        var key_palm_body = "palm_body";
        size += xde_types.xde_string.size(ref key_palm_body);
        var val_palm_body = m_sub_palm_body.getId();
        size += xde_types.xde_ref.size(ref val_palm_body);
        var key_thumb_body = "thumb_body";
        size += xde_types.xde_string.size(ref key_thumb_body);
        var val_thumb_body = m_sub_thumb_body.getId();
        size += xde_types.xde_ref.size(ref val_thumb_body);
        var key_middle_3_body = "middle_3_body";
        size += xde_types.xde_string.size(ref key_middle_3_body);
        var val_middle_3_body = m_sub_middle_3_body.getId();
        size += xde_types.xde_ref.size(ref val_middle_3_body);
        var key_palm_collider = "palm_collider";
        size += xde_types.xde_string.size(ref key_palm_collider);
        var val_palm_collider = m_sub_palm_collider.getId();
        size += xde_types.xde_ref.size(ref val_palm_collider);
        var key_palm_joint = "palm_joint";
        size += xde_types.xde_string.size(ref key_palm_joint);
        var val_palm_joint = m_sub_palm_joint.getId();
        size += xde_types.xde_ref.size(ref val_palm_joint);
        var key_thumb_3_body = "thumb_3_body";
        size += xde_types.xde_string.size(ref key_thumb_3_body);
        var val_thumb_3_body = m_sub_thumb_3_body.getId();
        size += xde_types.xde_ref.size(ref val_thumb_3_body);
        var key_middle_joint = "middle_joint";
        size += xde_types.xde_string.size(ref key_middle_joint);
        var val_middle_joint = m_sub_middle_joint.getId();
        size += xde_types.xde_ref.size(ref val_middle_joint);
        var key_thumb_3_joint = "thumb_3_joint";
        size += xde_types.xde_string.size(ref key_thumb_3_joint);
        var val_thumb_3_joint = m_sub_thumb_3_joint.getId();
        size += xde_types.xde_ref.size(ref val_thumb_3_joint);
        var key_middle_body = "middle_body";
        size += xde_types.xde_string.size(ref key_middle_body);
        var val_middle_body = m_sub_middle_body.getId();
        size += xde_types.xde_ref.size(ref val_middle_body);
        var key_thumb_joint = "thumb_joint";
        size += xde_types.xde_string.size(ref key_thumb_joint);
        var val_thumb_joint = m_sub_thumb_joint.getId();
        size += xde_types.xde_ref.size(ref val_thumb_joint);
        var key_middle_3_collider = "middle_3_collider";
        size += xde_types.xde_string.size(ref key_middle_3_collider);
        var val_middle_3_collider = m_sub_middle_3_collider.getId();
        size += xde_types.xde_ref.size(ref val_middle_3_collider);
        var key_parameters = "parameters";
        // parameters is an empty map, counted as its zero-entry header only.
        size += xde_types.xde_string.size(ref key_parameters) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        // This total must equal what serialize returns for the same state; the key order and entry
        // counts are kept identical in both methods.
        return size;
    }

    // Serialize.
    public override int serialize(byte[] dest, int offset)
    {
        // head advances by each helper's byte count; the method returns head minus offset, the
        // bytes written.
        int head = offset;
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, head);
        head += xde_types.xde_string.serialize(dest, "component_data", head);
        head += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, head);
        head += xde_types.xde_string.serialize(dest, "parent", head);
        head += base.serialize(dest, head);
        head += xde_types.xde_string.serialize(dest, "references", head);
        // The one-entry references map comes next, then its single key.
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, head);
        head += xde_types.xde_string.serialize(dest, "hand_parameters", head);
        // Uses the same -1 fallback as size, which keeps both methods in agreement when
        // hand_parameters is null.
        var val_hand_parameters = hand_parameters != null ? hand_parameters.getId() : -1;
        head += xde_types.xde_ref.serialize(dest, val_hand_parameters, head);
        head += xde_types.xde_string.serialize(dest, "sub_components", head);
        // Writes thirteen key/reference pairs in the order size counts them and deserialize reads
        // them.
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 13, head);
        head += xde_types.xde_string.serialize(dest, "thumb_3_collider", head);
        // Writes only the part's id, not its contents, so a reader rebuilds the link by looking
        // the id up.
        head += xde_types.xde_ref.serialize(dest, m_sub_thumb_3_collider.getId(), head);
        head += xde_types.xde_string.serialize(dest, "middle_3_joint", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_middle_3_joint.getId(), head);
        head += xde_types.xde_string.serialize(dest, "palm_body", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_palm_body.getId(), head);
        head += xde_types.xde_string.serialize(dest, "thumb_body", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_thumb_body.getId(), head);
        head += xde_types.xde_string.serialize(dest, "middle_3_body", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_middle_3_body.getId(), head);
        head += xde_types.xde_string.serialize(dest, "palm_collider", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_palm_collider.getId(), head);
        head += xde_types.xde_string.serialize(dest, "palm_joint", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_palm_joint.getId(), head);
        head += xde_types.xde_string.serialize(dest, "thumb_3_body", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_thumb_3_body.getId(), head);
        head += xde_types.xde_string.serialize(dest, "middle_joint", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_middle_joint.getId(), head);
        head += xde_types.xde_string.serialize(dest, "thumb_3_joint", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_thumb_3_joint.getId(), head);
        head += xde_types.xde_string.serialize(dest, "middle_body", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_middle_body.getId(), head);
        head += xde_types.xde_string.serialize(dest, "thumb_joint", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_thumb_joint.getId(), head);
        head += xde_types.xde_string.serialize(dest, "middle_3_collider", head);
        head += xde_types.xde_ref.serialize(dest, m_sub_middle_3_collider.getId(), head);
        head += xde_types.xde_string.serialize(dest, "parameters", head);
        // Ends with an empty parameters map.
        head += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, head);
        return head - offset;
    }

    // Deserialize.
    public override int deserialize(byte[] src, int offset)
    {
        // Reading follows the fixed order serialize writes. Keys are read but never compared, so
        // pairs are matched by position, not by name.
        int head = offset;
        int size = 0;
        string key = "";
        // Header counts land in size and are not used to control the loop; each header is only
        // stepped over.
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        head += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, head);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        head += base.deserialize(src, head);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        // The references header is consumed before the hand_parameters key.
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        string key_hand_parameters = "";
        head += xde_types.xde_string.deserialize(src, ref key_hand_parameters, head);
        // Only the id is stored here; the object itself is looked up later in setup_references.
        head += xde_types.xde_ref.deserialize(src, ref m_hand_parameters_id, head);
        head += xde_types.xde_string.deserialize(src, ref key, head);
        // The sub_components header is consumed next. The thirteen pairs that follow must arrive
        // in exactly the order serialize writes them.
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        string key_thumb_3_collider = "";
        head += xde_types.xde_string.deserialize(src, ref key_thumb_3_collider, head);
        // Each read writes an id field only. The constructor-created objects stay in the part
        // fields until setup_references replaces them.
        head += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_3_collider_id, head);
        string key_middle_3_joint = "";
        head += xde_types.xde_string.deserialize(src, ref key_middle_3_joint, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_middle_3_joint_id, head);
        string key_palm_body = "";
        head += xde_types.xde_string.deserialize(src, ref key_palm_body, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_palm_body_id, head);
        string key_thumb_body = "";
        head += xde_types.xde_string.deserialize(src, ref key_thumb_body, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_body_id, head);
        string key_middle_3_body = "";
        head += xde_types.xde_string.deserialize(src, ref key_middle_3_body, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_middle_3_body_id, head);
        string key_palm_collider = "";
        head += xde_types.xde_string.deserialize(src, ref key_palm_collider, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_palm_collider_id, head);
        string key_palm_joint = "";
        head += xde_types.xde_string.deserialize(src, ref key_palm_joint, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_palm_joint_id, head);
        string key_thumb_3_body = "";
        head += xde_types.xde_string.deserialize(src, ref key_thumb_3_body, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_3_body_id, head);
        string key_middle_joint = "";
        head += xde_types.xde_string.deserialize(src, ref key_middle_joint, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_middle_joint_id, head);
        string key_thumb_3_joint = "";
        head += xde_types.xde_string.deserialize(src, ref key_thumb_3_joint, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_3_joint_id, head);
        string key_middle_body = "";
        head += xde_types.xde_string.deserialize(src, ref key_middle_body, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_middle_body_id, head);
        string key_thumb_joint = "";
        head += xde_types.xde_string.deserialize(src, ref key_thumb_joint, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_joint_id, head);
        string key_middle_3_collider = "";
        head += xde_types.xde_string.deserialize(src, ref key_middle_3_collider, head);
        head += xde_types.xde_ref.deserialize(src, ref m_sub_middle_3_collider_id, head);
        // Steps past the parameters key and its empty map.
        head += xde_types.xde_string.deserialize(src, ref key, head);
        head += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, head, ref size);
        // Returns the bytes consumed from offset.
        return head - offset;
    }

    /// <summary>
    /// Must run after deserialize, since it looks up the stored ids. Base references are resolved
    /// first.
    /// </summary>
    public override void setup_references()
    {
        base.setup_references();
        // Each field is replaced by the client's object for the stored id. A null lookup leaves
        // the field null and a mismatched type throws InvalidCastException. This method assigns no
        // collider or joint links; those assignments exist only in the constructor.
        hand_parameters = (HandParameters)m_client.getComponent(m_hand_parameters_id);
        m_sub_thumb_3_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thumb_3_collider_id);
        m_sub_middle_3_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_middle_3_joint_id);
        m_sub_palm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_palm_body_id);
        m_sub_thumb_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thumb_body_id);
        m_sub_middle_3_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_middle_3_body_id);
        m_sub_palm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_palm_collider_id);
        m_sub_palm_joint = (xde.client.core.FreeJoint)m_client.getComponent(m_sub_palm_joint_id);
        m_sub_thumb_3_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thumb_3_body_id);
        m_sub_middle_joint = (xde.client.core.FixedJoint)m_client.getComponent(m_sub_middle_joint_id);
        m_sub_thumb_3_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_thumb_3_joint_id);
        m_sub_middle_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_middle_body_id);
        m_sub_thumb_joint = (xde.client.core.FixedJoint)m_client.getComponent(m_sub_thumb_joint_id);
        m_sub_middle_3_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_middle_3_collider_id);
    }

    public override int update_state(byte[] buffer, int offset)
    {
        // Reads nothing from buffer and reports zero bytes.
        return 0;
    }

    /// <summary>
    /// Only stores and returns the flag.
    /// </summary>
    public bool Published
    {
        get => new_published;
        set { new_published = value; }
    }


    // Calling operation updateMorphology.
    public async Task<int> call_updateMorphologyAsync()
    {
        // The end callback runs only after the awaited call returns, so an exception from the
        // request skips onOperationEnded.
        m_client.onOperationStarted.Invoke("updateMorphology");
        // Uses the argument-free call_operation overload and returns its integer result unchanged.
        var result = await m_client.XsmClient.call_operation<int>(op_key_updateMorphology);
        m_client.onOperationEnded.Invoke("updateMorphology");
        return result;
    }
} // class MittenHand
} // namespace xde.client.hand
