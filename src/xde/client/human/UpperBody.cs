/*
 * Describes a humanoid upper body as a tree of 13 rigid bodies, 13 colliders and 13 joints, and
 * converts that tree to and from a byte buffer. The constructor creates every sub-component
 * through the client and links each joint to its child and parent bodies and each collider to its
 * body. size, serialize and deserialize handle the same nested map in one fixed order, so the
 * three must change together. After deserialize has filled the *_id fields, setup_references must
 * run to swap each field for the client's component with that ID. One remote operation,
 * updateMorphology, is started by ID-specific key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde_types;
using xde.client.core;
namespace xde.client.human{
/// <summary>
/// Upper-body component built on Humanoid, whose own state is written and read under the "parent"
/// key. The class owns 39 sub-components: a body, a collider and a joint for each of 13 segments
/// (waist, lumbar_spine_5, thoracic_spine_4, neck, head, and clavicular, arm, forearm and hand on
/// each side).
/// </summary>
public class UpperBody : Humanoid{
/// <summary>
/// Static so the type name can be read without an instance; getType returns the same string, so
/// both stay equal.
/// </summary>
public static string Type { get { return "human/UpperBody"; } }
public override string getType(){ return Type; }
/// <summary>
/// Stores the given data in m_xsm_component_data, which size and serialize write under
/// "component_data" and deserialize overwrites.
/// </summary>
public void FillComponentData(component_data data) {m_xsm_component_data = data;}
/// <summary>
/// Starts as null in the constructor; serialize writes its ID, or -1 when null, and
/// setup_references replaces it with the component found under m_morphological_parameters_id.
/// </summary>
public MorphologicalParameters morphological_parameters;
/// <summary>
/// Each sub-component comes as a pair: the object reference and a long ID. The constructor sets the
/// reference, deserialize sets only the ID, and setup_references sets the reference again from that
/// ID.
/// </summary>
public xde.client.core.RigidBody m_sub_right_hand_body;
public long m_sub_right_hand_body_id;
/// <summary>
/// SerialHinge3 is used for seven joints: lumbar_spine_5, thoracic_spine_4, neck, both arms and
/// both hands.
/// </summary>
public xde.client.core.SerialHinge3 m_sub_lumbar_spine_5_joint;
public long m_sub_lumbar_spine_5_joint_id;
public xde.client.core.SerialHinge3 m_sub_left_arm_joint;
public long m_sub_left_arm_joint_id;
public xde.client.core.Collider m_sub_left_forearm_collider;
public long m_sub_left_forearm_collider_id;
public xde.client.core.RigidBody m_sub_right_arm_body;
public long m_sub_right_arm_body_id;
public xde.client.core.Collider m_sub_left_clavicular_collider;
public long m_sub_left_clavicular_collider_id;
public xde.client.core.RigidBody m_sub_right_forearm_body;
public long m_sub_right_forearm_body_id;
public xde.client.core.RigidBody m_sub_neck_body;
public long m_sub_neck_body_id;
public xde.client.core.Collider m_sub_thoracic_spine_4_collider;
public long m_sub_thoracic_spine_4_collider_id;
public xde.client.core.Collider m_sub_right_hand_collider;
public long m_sub_right_hand_collider_id;
public xde.client.core.SerialHinge3 m_sub_right_hand_joint;
public long m_sub_right_hand_joint_id;
public xde.client.core.RigidBody m_sub_left_forearm_body;
public long m_sub_left_forearm_body_id;
public xde.client.core.RigidBody m_sub_thoracic_spine_4_body;
public long m_sub_thoracic_spine_4_body_id;
public xde.client.core.RigidBody m_sub_left_clavicular_body;
public long m_sub_left_clavicular_body_id;
public xde.client.core.SerialHinge3 m_sub_right_arm_joint;
public long m_sub_right_arm_joint_id;
public xde.client.core.Collider m_sub_right_arm_collider;
public long m_sub_right_arm_collider_id;
public xde.client.core.SerialHinge3 m_sub_thoracic_spine_4_joint;
public long m_sub_thoracic_spine_4_joint_id;
public xde.client.core.Collider m_sub_neck_collider;
public long m_sub_neck_collider_id;
public xde.client.core.Collider m_sub_lumbar_spine_5_collider;
public long m_sub_lumbar_spine_5_collider_id;
public xde.client.core.RigidBody m_sub_right_clavicular_body;
public long m_sub_right_clavicular_body_id;
/// <summary>
/// SerialHinge2 is used for five joints: head, both clavicular joints and both forearms.
/// </summary>
public xde.client.core.SerialHinge2 m_sub_head_joint;
public long m_sub_head_joint_id;
public xde.client.core.SerialHinge2 m_sub_right_clavicular_joint;
public long m_sub_right_clavicular_joint_id;
public xde.client.core.SerialHinge2 m_sub_left_forearm_joint;
public long m_sub_left_forearm_joint_id;
public xde.client.core.Collider m_sub_waist_collider;
public long m_sub_waist_collider_id;
public xde.client.core.SerialHinge3 m_sub_neck_joint;
public long m_sub_neck_joint_id;
public xde.client.core.RigidBody m_sub_lumbar_spine_5_body;
public long m_sub_lumbar_spine_5_body_id;
public xde.client.core.Collider m_sub_left_hand_collider;
public long m_sub_left_hand_collider_id;
public xde.client.core.RigidBody m_sub_waist_body;
public long m_sub_waist_body_id;
public xde.client.core.Collider m_sub_head_collider;
public long m_sub_head_collider_id;
public xde.client.core.RigidBody m_sub_left_hand_body;
public long m_sub_left_hand_body_id;
public xde.client.core.Collider m_sub_right_clavicular_collider;
public long m_sub_right_clavicular_collider_id;
public xde.client.core.Collider m_sub_right_forearm_collider;
public long m_sub_right_forearm_collider_id;
public xde.client.core.Collider m_sub_left_arm_collider;
public long m_sub_left_arm_collider_id;
public xde.client.core.SerialHinge2 m_sub_right_forearm_joint;
public long m_sub_right_forearm_joint_id;
/// <summary>
/// The waist joint is the only FreeJoint and the root of the tree; the constructor gives it a child
/// body but no parent body.
/// </summary>
public xde.client.core.FreeJoint m_sub_waist_joint;
public long m_sub_waist_joint_id;
public xde.client.core.SerialHinge2 m_sub_left_clavicular_joint;
public long m_sub_left_clavicular_joint_id;
public xde.client.core.SerialHinge3 m_sub_left_hand_joint;
public long m_sub_left_hand_joint_id;
public xde.client.core.RigidBody m_sub_head_body;
public long m_sub_head_body_id;
public xde.client.core.RigidBody m_sub_left_arm_body;
public long m_sub_left_arm_body_id;
/// <summary>
/// Key of the updateMorphology operation, built once in the constructor from this component's ID.
/// </summary>
string op_key_updateMorphology;
/// <summary>
/// Sent under "parameters" as "useInternalHands"; starts at the default from
/// xde_bool.default_value.
/// </summary>
public bool p_useInternalHands = xde_bool.default_value();
/// <summary>
/// Set to -1 so that it matches the -1 that serialize writes when morphological_parameters is null.
/// </summary>
public long m_morphological_parameters_id = -1;
/// <summary>
/// Backing field of the Published property; nothing else in this class reads or writes it.
/// </summary>
bool new_published;
/// <summary>
/// Builds the whole sub-component tree in two phases: first all 39 objects are created, then they
/// are linked. Linking must come second, because every joint and collider points at bodies that
/// must already exist. The operation key is built last, from getId, which comes from the base
/// constructor.
/// </summary>
public UpperBody(XdeClient client, long id) : base(client, id) {
// No morphological parameters are attached at first; the reference is only filled in by
// setup_references.
morphological_parameters = null;
// Each type string passed to CreateComponent must match the cast on the same line; a reference
// cast throws InvalidCastException when the created object is of another type.
m_sub_right_hand_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_lumbar_spine_5_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
m_sub_left_arm_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
m_sub_left_forearm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_right_arm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_left_clavicular_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_right_forearm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_neck_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_thoracic_spine_4_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_right_hand_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_right_hand_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
m_sub_left_forearm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_thoracic_spine_4_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_left_clavicular_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_right_arm_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
m_sub_right_arm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_thoracic_spine_4_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
m_sub_neck_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_lumbar_spine_5_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_right_clavicular_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_head_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
m_sub_left_forearm_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
m_sub_waist_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_neck_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
m_sub_lumbar_spine_5_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_left_hand_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_waist_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_head_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_left_hand_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_right_clavicular_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_right_forearm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_left_arm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
m_sub_right_forearm_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
m_sub_waist_joint = (xde.client.core.FreeJoint)client.CreateComponent("core/FreeJoint");
m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
m_sub_left_hand_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
m_sub_head_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
m_sub_left_arm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
// Linking starts here. The resulting tree is waist, then lumbar_spine_5, then thoracic_spine_4;
// thoracic_spine_4 branches to neck (then head) and to each clavicular, then arm, forearm and
// hand.
m_sub_lumbar_spine_5_joint.child_body = m_sub_lumbar_spine_5_body;
// lumbar_spine_5 is the only segment whose parent is the waist, so all upper segments hang from
// the waist through it.
m_sub_lumbar_spine_5_joint.parent_body = m_sub_waist_body;
m_sub_left_arm_joint.child_body = m_sub_left_arm_body;
m_sub_left_arm_joint.parent_body = m_sub_left_clavicular_body;
// Each collider is given the rigid body of the same segment; no collider is shared between two
// bodies.
m_sub_left_forearm_collider.rigid_body = m_sub_left_forearm_body;
m_sub_left_clavicular_collider.rigid_body = m_sub_left_clavicular_body;
m_sub_thoracic_spine_4_collider.rigid_body = m_sub_thoracic_spine_4_body;
m_sub_right_hand_collider.rigid_body = m_sub_right_hand_body;
m_sub_right_hand_joint.child_body = m_sub_right_hand_body;
m_sub_right_hand_joint.parent_body = m_sub_right_forearm_body;
m_sub_right_arm_joint.child_body = m_sub_right_arm_body;
m_sub_right_arm_joint.parent_body = m_sub_right_clavicular_body;
m_sub_right_arm_collider.rigid_body = m_sub_right_arm_body;
// thoracic_spine_4 hangs from lumbar_spine_5 and is the branching point for the neck and both
// clavicular joints.
m_sub_thoracic_spine_4_joint.child_body = m_sub_thoracic_spine_4_body;
m_sub_thoracic_spine_4_joint.parent_body = m_sub_lumbar_spine_5_body;
m_sub_neck_collider.rigid_body = m_sub_neck_body;
m_sub_lumbar_spine_5_collider.rigid_body = m_sub_lumbar_spine_5_body;
// The head is a leaf of the tree; its joint ties it to the neck body.
m_sub_head_joint.child_body = m_sub_head_body;
m_sub_head_joint.parent_body = m_sub_neck_body;
m_sub_right_clavicular_joint.child_body = m_sub_right_clavicular_body;
// Both clavicular joints use thoracic_spine_4 as parent, so the two arm chains start from the same
// body as the neck.
m_sub_right_clavicular_joint.parent_body = m_sub_thoracic_spine_4_body;
m_sub_left_forearm_joint.child_body = m_sub_left_forearm_body;
m_sub_left_forearm_joint.parent_body = m_sub_left_arm_body;
m_sub_waist_collider.rigid_body = m_sub_waist_body;
// The neck also hangs from thoracic_spine_4, not from lumbar_spine_5.
m_sub_neck_joint.child_body = m_sub_neck_body;
m_sub_neck_joint.parent_body = m_sub_thoracic_spine_4_body;
m_sub_left_hand_collider.rigid_body = m_sub_left_hand_body;
m_sub_head_collider.rigid_body = m_sub_head_body;
m_sub_right_clavicular_collider.rigid_body = m_sub_right_clavicular_body;
m_sub_right_forearm_collider.rigid_body = m_sub_right_forearm_body;
m_sub_left_arm_collider.rigid_body = m_sub_left_arm_body;
m_sub_right_forearm_joint.child_body = m_sub_right_forearm_body;
m_sub_right_forearm_joint.parent_body = m_sub_right_arm_body;
// Only the child is set for the waist joint; no parent body is assigned here.
m_sub_waist_joint.child_body = m_sub_waist_body;
m_sub_left_clavicular_joint.child_body = m_sub_left_clavicular_body;
m_sub_left_clavicular_joint.parent_body = m_sub_thoracic_spine_4_body;
m_sub_left_hand_joint.child_body = m_sub_left_hand_body;
m_sub_left_hand_joint.parent_body = m_sub_left_forearm_body;
// For a component with ID 42 this gives "xsm.human.UpperBody.42.operation.updateMorphology". The
// key is computed once, so it keeps the ID the component had at construction.
this.op_key_updateMorphology = "xsm.human.UpperBody."+getId().ToString()+".operation.updateMorphology";
}
/// <summary>
/// Returns the 39 sub-components in a new list each call. The order is fixed and must match
/// getSubComponentsEntities index by index.
/// </summary>
public override List<IClientComponent> getSubComponents(){return new List<IClientComponent>(){
 m_sub_right_hand_body, m_sub_lumbar_spine_5_joint, m_sub_left_arm_joint, m_sub_left_forearm_collider, m_sub_right_arm_body, m_sub_left_clavicular_collider, m_sub_right_forearm_body, m_sub_neck_body, m_sub_thoracic_spine_4_collider, m_sub_right_hand_collider, m_sub_right_hand_joint, m_sub_left_forearm_body, m_sub_thoracic_spine_4_body, m_sub_left_clavicular_body, m_sub_right_arm_joint, m_sub_right_arm_collider, m_sub_thoracic_spine_4_joint, m_sub_neck_collider, m_sub_lumbar_spine_5_collider, m_sub_right_clavicular_body, m_sub_head_joint, m_sub_right_clavicular_joint, m_sub_left_forearm_joint, m_sub_waist_collider, m_sub_neck_joint, m_sub_lumbar_spine_5_body, m_sub_left_hand_collider, m_sub_waist_body, m_sub_head_collider, m_sub_left_hand_body, m_sub_right_clavicular_collider, m_sub_right_forearm_collider, m_sub_left_arm_collider, m_sub_right_forearm_joint, m_sub_waist_joint, m_sub_left_clavicular_joint, m_sub_left_hand_joint, m_sub_head_body, m_sub_left_arm_body};}
/// <summary>
/// Runs parallel to getSubComponents: entry i names the segment of sub-component i. For example,
/// index 0 (right_hand_body), index 9 (right_hand_collider) and index 10 (right_hand_joint) all map
/// to "right_hand", so each segment name appears three times.
/// </summary>
public override List<string> getSubComponentsEntities(){return new List<string>(){
"right_hand", "lumbar_spine_5", "left_arm", "left_forearm", "right_arm", "left_clavicular", "right_forearm", "neck", "thoracic_spine_4", "right_hand", "right_hand", "left_forearm", "thoracic_spine_4", "left_clavicular", "right_arm", "right_arm", "thoracic_spine_4", "neck", "lumbar_spine_5", "right_clavicular", "head", "right_clavicular", "left_forearm", "waist", "neck", "lumbar_spine_5", "left_hand", "waist", "head", "left_hand", "right_clavicular", "right_forearm", "left_arm", "right_forearm", "waist", "left_clavicular", "left_hand", "head", "left_arm"};}
/// <summary>
/// Returns the exact number of bytes serialize writes, so a caller can size the buffer before
/// writing. Each added term must match one write in serialize; a mismatch would give a buffer that
/// is too small or too large.
/// </summary>
public override int size(){
// Sum of: the top map header of 5 entries; keys "component_data", "parent", "references",
// "sub_components" and "parameters" with their values; a 1-entry references map; a 39-entry
// sub_components map of name and ID pairs; and a 1-entry parameters map. The morphological ID is
// sized as -1 when null, as in serialize.
int capacity=0 + almedor.serialization.msgpack.xsm_headers.headerSize3(5) + xde_string.size("component_data")  + xde_component_data.size(ref m_xsm_component_data) + xde_string.size("parent")  + base.size() + xde_string.size("references")  + almedor.serialization.msgpack.xsm_headers.headerSize3(1) + xde_string.size("morphological_parameters")  + xde_ref.size(morphological_parameters != null ? morphological_parameters.getId() : -1) + xde_string.size("sub_components")  + almedor.serialization.msgpack.xsm_headers.headerSize3(39) + xde_string.size("right_hand_body")  + xde_ref.size(m_sub_right_hand_body.getId()) + xde_string.size("lumbar_spine_5_joint")  + xde_ref.size(m_sub_lumbar_spine_5_joint.getId()) + xde_string.size("left_arm_joint")  + xde_ref.size(m_sub_left_arm_joint.getId()) + xde_string.size("left_forearm_collider")  + xde_ref.size(m_sub_left_forearm_collider.getId()) + xde_string.size("right_arm_body")  + xde_ref.size(m_sub_right_arm_body.getId()) + xde_string.size("left_clavicular_collider")  + xde_ref.size(m_sub_left_clavicular_collider.getId()) + xde_string.size("right_forearm_body")  + xde_ref.size(m_sub_right_forearm_body.getId()) + xde_string.size("neck_body")  + xde_ref.size(m_sub_neck_body.getId()) + xde_string.size("thoracic_spine_4_collider")  + xde_ref.size(m_sub_thoracic_spine_4_collider.getId()) + xde_string.size("right_hand_collider")  + xde_ref.size(m_sub_right_hand_collider.getId()) + xde_string.size("right_hand_joint")  + xde_ref.size(m_sub_right_hand_joint.getId()) + xde_string.size("left_forearm_body")  + xde_ref.size(m_sub_left_forearm_body.getId()) + xde_string.size("thoracic_spine_4_body")  + xde_ref.size(m_sub_thoracic_spine_4_body.getId()) + xde_string.size("left_clavicular_body")  + xde_ref.size(m_sub_left_clavicular_body.getId()) + xde_string.size("right_arm_joint")  + xde_ref.size(m_sub_right_arm_joint.getId()) + xde_string.size("right_arm_collider")  + xde_ref.size(m_sub_right_arm_collider.getId()) + xde_string.size("thoracic_spine_4_joint")  + xde_ref.size(m_sub_thoracic_spine_4_joint.getId()) + xde_string.size("neck_collider")  + xde_ref.size(m_sub_neck_collider.getId()) + xde_string.size("lumbar_spine_5_collider")  + xde_ref.size(m_sub_lumbar_spine_5_collider.getId()) + xde_string.size("right_clavicular_body")  + xde_ref.size(m_sub_right_clavicular_body.getId()) + xde_string.size("head_joint")  + xde_ref.size(m_sub_head_joint.getId()) + xde_string.size("right_clavicular_joint")  + xde_ref.size(m_sub_right_clavicular_joint.getId()) + xde_string.size("left_forearm_joint")  + xde_ref.size(m_sub_left_forearm_joint.getId()) + xde_string.size("waist_collider")  + xde_ref.size(m_sub_waist_collider.getId()) + xde_string.size("neck_joint")  + xde_ref.size(m_sub_neck_joint.getId()) + xde_string.size("lumbar_spine_5_body")  + xde_ref.size(m_sub_lumbar_spine_5_body.getId()) + xde_string.size("left_hand_collider")  + xde_ref.size(m_sub_left_hand_collider.getId()) + xde_string.size("waist_body")  + xde_ref.size(m_sub_waist_body.getId()) + xde_string.size("head_collider")  + xde_ref.size(m_sub_head_collider.getId()) + xde_string.size("left_hand_body")  + xde_ref.size(m_sub_left_hand_body.getId()) + xde_string.size("right_clavicular_collider")  + xde_ref.size(m_sub_right_clavicular_collider.getId()) + xde_string.size("right_forearm_collider")  + xde_ref.size(m_sub_right_forearm_collider.getId()) + xde_string.size("left_arm_collider")  + xde_ref.size(m_sub_left_arm_collider.getId()) + xde_string.size("right_forearm_joint")  + xde_ref.size(m_sub_right_forearm_joint.getId()) + xde_string.size("waist_joint")  + xde_ref.size(m_sub_waist_joint.getId()) + xde_string.size("left_clavicular_joint")  + xde_ref.size(m_sub_left_clavicular_joint.getId()) + xde_string.size("left_hand_joint")  + xde_ref.size(m_sub_left_hand_joint.getId()) + xde_string.size("head_body")  + xde_ref.size(m_sub_head_body.getId()) + xde_string.size("left_arm_body")  + xde_ref.size(m_sub_left_arm_body.getId()) + xde_string.size("parameters")  + almedor.serialization.msgpack.xsm_headers.headerSize3(1) + xde_string.size("useInternalHands")  + xde_bool.size(ref p_useInternalHands);
return capacity;
}
/// <summary>
/// Writes the nested map into dest starting at offset and returns the number of bytes written. Each
/// helper returns its own length, which moves current forward. dest must hold at least size() bytes
/// from offset.
/// </summary>
public override int serialize(byte[] dest, int offset) {
int current = offset;
// The top map always declares 5 entries, one for each key written below.
current += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, current);
current += xde_string.serialize(dest, "component_data", current);
// The component data goes first, so deserialize also reads it first.
current += xde_component_data.serialize(dest, m_xsm_component_data, current);
current += xde_string.serialize(dest, "parent", current);
// The base class writes its own encoding here as the value of "parent"; its length is whatever
// base.serialize returns.
current += base.serialize(dest, current);
current += xde_string.serialize(dest, "references", current);
current += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, current);
current += xde_string.serialize(dest, "morphological_parameters", current);
// A missing morphological_parameters is written as the reference -1, which deserialize stores as
// the ID.
current += xde_ref.serialize(dest, morphological_parameters != null ? morphological_parameters.getId() : -1, current);
current += xde_string.serialize(dest, "sub_components", current);
// The declared count of 39 must equal the number of name and reference pairs that follow, and the
// number of sub-components.
current += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 39, current);
// Sub-components are written in the same order as the field list, and deserialize reads them back
// by position in this order.
current += xde_string.serialize(dest, "right_hand_body", current);
current += xde_ref.serialize(dest, m_sub_right_hand_body.getId(), current);
current += xde_string.serialize(dest, "lumbar_spine_5_joint", current);
current += xde_ref.serialize(dest, m_sub_lumbar_spine_5_joint.getId(), current);
current += xde_string.serialize(dest, "left_arm_joint", current);
current += xde_ref.serialize(dest, m_sub_left_arm_joint.getId(), current);
current += xde_string.serialize(dest, "left_forearm_collider", current);
current += xde_ref.serialize(dest, m_sub_left_forearm_collider.getId(), current);
current += xde_string.serialize(dest, "right_arm_body", current);
current += xde_ref.serialize(dest, m_sub_right_arm_body.getId(), current);
current += xde_string.serialize(dest, "left_clavicular_collider", current);
current += xde_ref.serialize(dest, m_sub_left_clavicular_collider.getId(), current);
current += xde_string.serialize(dest, "right_forearm_body", current);
current += xde_ref.serialize(dest, m_sub_right_forearm_body.getId(), current);
current += xde_string.serialize(dest, "neck_body", current);
current += xde_ref.serialize(dest, m_sub_neck_body.getId(), current);
current += xde_string.serialize(dest, "thoracic_spine_4_collider", current);
current += xde_ref.serialize(dest, m_sub_thoracic_spine_4_collider.getId(), current);
current += xde_string.serialize(dest, "right_hand_collider", current);
current += xde_ref.serialize(dest, m_sub_right_hand_collider.getId(), current);
current += xde_string.serialize(dest, "right_hand_joint", current);
current += xde_ref.serialize(dest, m_sub_right_hand_joint.getId(), current);
current += xde_string.serialize(dest, "left_forearm_body", current);
current += xde_ref.serialize(dest, m_sub_left_forearm_body.getId(), current);
current += xde_string.serialize(dest, "thoracic_spine_4_body", current);
current += xde_ref.serialize(dest, m_sub_thoracic_spine_4_body.getId(), current);
current += xde_string.serialize(dest, "left_clavicular_body", current);
current += xde_ref.serialize(dest, m_sub_left_clavicular_body.getId(), current);
current += xde_string.serialize(dest, "right_arm_joint", current);
current += xde_ref.serialize(dest, m_sub_right_arm_joint.getId(), current);
current += xde_string.serialize(dest, "right_arm_collider", current);
current += xde_ref.serialize(dest, m_sub_right_arm_collider.getId(), current);
current += xde_string.serialize(dest, "thoracic_spine_4_joint", current);
current += xde_ref.serialize(dest, m_sub_thoracic_spine_4_joint.getId(), current);
current += xde_string.serialize(dest, "neck_collider", current);
current += xde_ref.serialize(dest, m_sub_neck_collider.getId(), current);
current += xde_string.serialize(dest, "lumbar_spine_5_collider", current);
current += xde_ref.serialize(dest, m_sub_lumbar_spine_5_collider.getId(), current);
current += xde_string.serialize(dest, "right_clavicular_body", current);
current += xde_ref.serialize(dest, m_sub_right_clavicular_body.getId(), current);
current += xde_string.serialize(dest, "head_joint", current);
current += xde_ref.serialize(dest, m_sub_head_joint.getId(), current);
current += xde_string.serialize(dest, "right_clavicular_joint", current);
current += xde_ref.serialize(dest, m_sub_right_clavicular_joint.getId(), current);
current += xde_string.serialize(dest, "left_forearm_joint", current);
current += xde_ref.serialize(dest, m_sub_left_forearm_joint.getId(), current);
current += xde_string.serialize(dest, "waist_collider", current);
current += xde_ref.serialize(dest, m_sub_waist_collider.getId(), current);
current += xde_string.serialize(dest, "neck_joint", current);
current += xde_ref.serialize(dest, m_sub_neck_joint.getId(), current);
current += xde_string.serialize(dest, "lumbar_spine_5_body", current);
current += xde_ref.serialize(dest, m_sub_lumbar_spine_5_body.getId(), current);
current += xde_string.serialize(dest, "left_hand_collider", current);
current += xde_ref.serialize(dest, m_sub_left_hand_collider.getId(), current);
current += xde_string.serialize(dest, "waist_body", current);
current += xde_ref.serialize(dest, m_sub_waist_body.getId(), current);
current += xde_string.serialize(dest, "head_collider", current);
current += xde_ref.serialize(dest, m_sub_head_collider.getId(), current);
current += xde_string.serialize(dest, "left_hand_body", current);
current += xde_ref.serialize(dest, m_sub_left_hand_body.getId(), current);
current += xde_string.serialize(dest, "right_clavicular_collider", current);
current += xde_ref.serialize(dest, m_sub_right_clavicular_collider.getId(), current);
current += xde_string.serialize(dest, "right_forearm_collider", current);
current += xde_ref.serialize(dest, m_sub_right_forearm_collider.getId(), current);
current += xde_string.serialize(dest, "left_arm_collider", current);
current += xde_ref.serialize(dest, m_sub_left_arm_collider.getId(), current);
current += xde_string.serialize(dest, "right_forearm_joint", current);
current += xde_ref.serialize(dest, m_sub_right_forearm_joint.getId(), current);
current += xde_string.serialize(dest, "waist_joint", current);
current += xde_ref.serialize(dest, m_sub_waist_joint.getId(), current);
current += xde_string.serialize(dest, "left_clavicular_joint", current);
current += xde_ref.serialize(dest, m_sub_left_clavicular_joint.getId(), current);
current += xde_string.serialize(dest, "left_hand_joint", current);
current += xde_ref.serialize(dest, m_sub_left_hand_joint.getId(), current);
current += xde_string.serialize(dest, "head_body", current);
current += xde_ref.serialize(dest, m_sub_head_body.getId(), current);
current += xde_string.serialize(dest, "left_arm_body", current);
current += xde_ref.serialize(dest, m_sub_left_arm_body.getId(), current);
// The parameters map holds a single boolean entry.
current += xde_string.serialize(dest, "parameters", current);
current += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, current);
current += xde_string.serialize(dest, "useInternalHands", current);
current += xde_bool.serialize(dest, p_useInternalHands, current);
// Bytes written, not the end position. Example: with offset 10 and 500 bytes written, current ends
// at 510 and 500 is returned.
return current - offset;
}
/// <summary>
/// Reads back what serialize wrote and returns the number of bytes consumed. Entries are read by
/// position: map sizes and keys are read into locals to move past them, but their values do not
/// choose what is read next. A buffer with entries in another order would put values in the wrong
/// fields.
/// </summary>
public override int deserialize(byte[] src, int offset){
int current = offset;
int size=0;
string key="";
// size takes each map count but is not used to control how many entries are read.
current += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current, ref size);
// The key is read only to move past it; the next value is always taken as component data.
current += xde_string.deserialize(src, ref key, current);
current += xde_component_data.deserialize(src, ref m_xsm_component_data, current);
current += xde_string.deserialize(src, ref key, current);
// The base class reads its own part and returns its length, just as it wrote it under "parent".
current += base.deserialize(src, current);
current += xde_string.deserialize(src, ref key, current);
current += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current, ref size);
string key_references="";
current += xde_string.deserialize(src, ref key_references, current);
// Only the ID is stored here; the morphological_parameters reference is set later by
// setup_references.
current += xde_ref.deserialize(src, ref m_morphological_parameters_id, current);
current += xde_string.deserialize(src, ref key, current);
current += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current, ref size);
string key_sub_components="";
// One local is reused for all 39 sub-component keys, and each read overwrites the last.
current += xde_string.deserialize(src, ref key_sub_components, current);
// Each sub-component yields only an ID here; the object fields keep their old references until
// setup_references runs.
current += xde_ref.deserialize(src, ref m_sub_right_hand_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_lumbar_spine_5_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_arm_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_forearm_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_arm_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_clavicular_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_forearm_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_neck_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_thoracic_spine_4_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_hand_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_hand_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_forearm_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_thoracic_spine_4_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_clavicular_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_arm_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_arm_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_thoracic_spine_4_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_neck_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_lumbar_spine_5_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_clavicular_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_head_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_clavicular_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_forearm_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_waist_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_neck_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_lumbar_spine_5_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_hand_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_waist_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_head_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_hand_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_clavicular_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_forearm_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_arm_collider_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_right_forearm_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_waist_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_clavicular_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_hand_joint_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_head_body_id, current);
current += xde_string.deserialize(src, ref key_sub_components, current);
current += xde_ref.deserialize(src, ref m_sub_left_arm_body_id, current);
// After the 39th pair comes the "parameters" key and its 1-entry map.
current += xde_string.deserialize(src, ref key, current);
current += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current, ref size);
string key_parameters="";
current += xde_string.deserialize(src, ref key_parameters, current);
// The only parameter read back is the useInternalHands flag.
current += xde_bool.deserialize(src, ref p_useInternalHands, current);
// Bytes consumed from offset; a caller can add it to offset to find the next item in src.
return current-offset;
}
/// <summary>
/// Must run after deserialize, because it looks up each component by the IDs that deserialize
/// stored. It replaces the objects created in the constructor with the client's registered
/// components.
/// </summary>
public override void setup_references(){
// The base class resolves its own references first, then this class resolves the morphological
// parameters and the 39 sub-components.
base.setup_references();
// An ID of -1 is looked up like any other ID; the cast then applies to whatever getComponent
// returns.
morphological_parameters = (MorphologicalParameters)m_client.getComponent(m_morphological_parameters_id);
// Each cast must match the component type stored under that ID, or the cast throws
// InvalidCastException.
m_sub_right_hand_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_hand_body_id);
m_sub_lumbar_spine_5_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_lumbar_spine_5_joint_id);
m_sub_left_arm_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_left_arm_joint_id);
m_sub_left_forearm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_forearm_collider_id);
m_sub_right_arm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_arm_body_id);
m_sub_left_clavicular_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_clavicular_collider_id);
m_sub_right_forearm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_forearm_body_id);
m_sub_neck_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_neck_body_id);
m_sub_thoracic_spine_4_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thoracic_spine_4_collider_id);
m_sub_right_hand_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_hand_collider_id);
m_sub_right_hand_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_right_hand_joint_id);
m_sub_left_forearm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_forearm_body_id);
m_sub_thoracic_spine_4_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thoracic_spine_4_body_id);
m_sub_left_clavicular_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_clavicular_body_id);
m_sub_right_arm_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_right_arm_joint_id);
m_sub_right_arm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_arm_collider_id);
m_sub_thoracic_spine_4_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_thoracic_spine_4_joint_id);
m_sub_neck_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_neck_collider_id);
m_sub_lumbar_spine_5_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_lumbar_spine_5_collider_id);
m_sub_right_clavicular_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_clavicular_body_id);
m_sub_head_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_head_joint_id);
m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_clavicular_joint_id);
m_sub_left_forearm_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_forearm_joint_id);
m_sub_waist_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_waist_collider_id);
m_sub_neck_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_neck_joint_id);
m_sub_lumbar_spine_5_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_lumbar_spine_5_body_id);
m_sub_left_hand_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_hand_collider_id);
m_sub_waist_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_waist_body_id);
m_sub_head_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_head_collider_id);
m_sub_left_hand_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_hand_body_id);
m_sub_right_clavicular_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_clavicular_collider_id);
m_sub_right_forearm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_forearm_collider_id);
m_sub_left_arm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_arm_collider_id);
m_sub_right_forearm_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_forearm_joint_id);
// The waist joint is resolved as a FreeJoint, as it was created in the constructor.
m_sub_waist_joint = (xde.client.core.FreeJoint)m_client.getComponent(m_sub_waist_joint_id);
m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_clavicular_joint_id);
m_sub_left_hand_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_left_hand_joint_id);
m_sub_head_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_head_body_id);
m_sub_left_arm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_arm_body_id);
}
/// <summary>
/// Reads nothing from buffer and returns 0, so a caller moving through the buffer does not advance
/// for this component.
/// </summary>
public override int update_state(byte[] buffer, int offset) {return 0;}
/// <summary>
/// Plain get and set over new_published, with no side effect.
/// </summary>
public bool Published{get{return new_published;}set{new_published=value;}}
/// <summary>
/// Runs the remote updateMorphology operation with one boolean argument and returns its integer
/// result. It reports start and end through the client's onOperationStarted and onOperationEnded
/// callbacks, both given the name "updateMorphology".
/// </summary>
public async Task<int> call_updateMorphologyAsync(bool arg_1){
// Reported before the call is sent, so listeners see the start even while the reply is pending.
m_client.onOperationStarted.Invoke("updateMorphology");
// Sent under the key built in the constructor, so the operation targets this component's ID. If
// the awaited call throws, the exception propagates before onOperationEnded is invoked.
int result = await m_client.XsmClient.call_operation<int,bool>(op_key_updateMorphology, arg_1);
// Reported only after the result has arrived, just before it is returned.
m_client.onOperationEnded.Invoke("updateMorphology");
return result;}
}}
