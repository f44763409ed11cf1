/*
 * Builds the client-side model of a full human body as one component that owns 63 sub-components:
 * a rigid body, a joint and a collider for each of 21 body segments. The constructor creates them
 * through the client. It links every joint to a child body, and to a parent body for all but the
 * waist joint, and every collider to its body, forming a tree rooted at the waist body. size,
 * serialize and deserialize share one fixed positional layout in which sub-components and the
 * morphological parameters appear only as id references. setup_references must follow deserialize
 * to turn those ids back into objects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


using almedor.serialization.msgpack;
namespace xde.client.human
{
	/// <summary>
	/// Client model of a full human body. It owns 63 sub-components: rigid bodies, joints and
	/// colliders. They are linked into one tree rooted at the waist, and the whole model is written
	/// and read as a fixed-order binary map.
	/// </summary>
	public class FullBody :xde.client.core.Humanoid
	{
		/// <summary>
		/// Type key for this component. getType returns it, and it matches the "human/FullBody"
		/// part of the operation key built in the constructor.
		/// </summary>
		public static String Type { get { return "human/FullBody"; } }
		/// <summary>
		/// Returns the static Type rather than a per-instance value, so every FullBody reports the
		/// same key. A change to Type changes what getType returns for all instances at once, and
		/// it would then no longer match the "human/FullBody" text inside the operation key built
		/// in the constructor.
		/// </summary>
		public override string getType() { return Type;}


		
		/// <summary>
		/// Stores the component data block that size() and serialize() write first, under the
		/// "component_data" key.
		/// </summary>
		public void FillComponentData( xde_types.component_data data) 
		{
			// The value is stored as given, with no validation. It stays until the next call here
			// or the next deserialize, which overwrites it from the buffer. size() and serialize()
			// both read whatever is stored when they run, so it must not change between those two
			// calls.
			m_xsm_component_data = data;
		}
		/// <summary>
		/// Written and read as the single entry of the "parameters" map.
		/// </summary>
		public bool p_useInternalHands = xde_types.xde_bool.default_value();
		/***remote references***/
		public MorphologicalParameters     morphological_parameters	;
		/// <summary>
		/// Id read by deserialize. setup_references turns it into the morphological_parameters
		/// object. It stays -1 until a map is read.
		/// </summary>
		public long   m_morphological_parameters_id = -1;

		/***sub_components***/
		public xde.client.core.RigidBody m_sub_right_thigh_body;
		/// <summary>
		/// Leaf of the right arm chain. The right hand joint holds this body below the right
		/// forearm body, and no joint uses it as a parent. Its collider is
		/// m_sub_right_hand_collider.
		/// </summary>
		public xde.client.core.RigidBody m_sub_right_hand_body;
		/// <summary>
		/// SerialHinge3 joint whose parent is the waist body and whose child is the right thigh
		/// body. It mirrors the left thigh joint, which has the same parent and the same type.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_right_thigh_joint;
		/// <summary>
		/// Joins the waist body to the lumbar_spine_5 body. It is the first link of the spine chain
		/// that continues through thoracic_spine_4 and neck up to the head.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_lumbar_spine_5_joint;
		/// <summary>
		/// Parent is the left clavicular body and child is the left arm body. Below it, the left
		/// forearm joint and then the left hand joint continue the same chain down to the left hand
		/// body.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_left_arm_joint;
		/// <summary>
		/// Attached only to the left forearm body through rigid_body. Like every collider here, it
		/// has no link to any joint and no other body.
		/// </summary>
		public xde.client.core.Collider m_sub_left_forearm_collider;
		/// <summary>
		/// Sits between two joints: it is the child of the left ankle joint under the left leg
		/// body, and the parent body of the left toes joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_ankle_body;
		/// <summary>
		/// Child of the right arm joint, hung from the right clavicular body, and parent body of
		/// the right forearm joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_right_arm_body;
		/// <summary>
		/// Collider on the left clavicular body, the body that both the left clavicular joint and
		/// the left arm joint touch.
		/// </summary>
		public xde.client.core.Collider m_sub_left_clavicular_collider;
		/// <summary>
		/// Child of the right forearm joint and parent of the right hand joint, so it sits between
		/// the right arm body and the right hand body.
		/// </summary>
		public xde.client.core.RigidBody m_sub_right_forearm_body;
		/// <summary>
		/// SerialHinge2 joint that hangs the right clavicular body from the thoracic_spine_4 body.
		/// That same thoracic body is also the parent of the left clavicular and neck joints.
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_right_clavicular_joint;
		/// <summary>
		/// Child of the neck joint and parent of the head joint, so it links the thoracic part of
		/// the spine to the head.
		/// </summary>
		public xde.client.core.RigidBody m_sub_neck_body;
		/// <summary>
		/// Leaf of the left foot. The left toes HingeJoint holds it below the left ankle body, and
		/// nothing hangs below it.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_toes_body;
		/// <summary>
		/// One of only two HingeJoint members, the other being the right toes joint. It links the
		/// left ankle body to the left toes body.
		/// </summary>
		public xde.client.core.HingeJoint m_sub_left_toes_joint;
		public xde.client.core.Collider m_sub_thoracic_spine_4_collider;
		/// <summary>
		/// Collider on the right hand body, a leaf of the tree.
		/// </summary>
		public xde.client.core.Collider m_sub_right_hand_collider;
		public xde.client.core.Collider m_sub_left_toes_collider;
		/// <summary>
		/// Last joint of the right arm chain, a SerialHinge3 with the right forearm body as parent
		/// and the right hand body as child.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_right_hand_joint;
		/// <summary>
		/// Child of the left forearm joint under the left arm body, and parent body of the left
		/// hand joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_forearm_body;
		public xde.client.core.Collider m_sub_right_thigh_collider;
		/// <summary>
		/// Branch point of the upper body. Three joints take it as their parent (right clavicular,
		/// left clavicular and neck), and the thoracic_spine_4 joint holds it below the
		/// lumbar_spine_5 body.
		/// </summary>
		public xde.client.core.RigidBody m_sub_thoracic_spine_4_body;
		public xde.client.core.Collider m_sub_left_arm_collider;
		/// <summary>
		/// Child of the left clavicular joint under thoracic_spine_4, and parent of the left arm
		/// joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_clavicular_body;
		/// <summary>
		/// SerialHinge3 joint from the right clavicular body to the right arm body, the counterpart
		/// of the left arm joint.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_right_arm_joint;
		public xde.client.core.Collider m_sub_right_arm_collider;
		/// <summary>
		/// SerialHinge3 joint placing the thoracic_spine_4 body under the lumbar_spine_5 body, the
		/// second link of the spine chain.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_thoracic_spine_4_joint;
		/// <summary>
		/// Leaf body of the right leg chain, held by the right toes HingeJoint below the right
		/// ankle body.
		/// </summary>
		public xde.client.core.RigidBody m_sub_right_toes_body;
		public xde.client.core.Collider m_sub_neck_collider;
		public xde.client.core.Collider m_sub_lumbar_spine_5_collider;
		/// <summary>
		/// SerialHinge2 joint between the left thigh body (parent) and the left leg body (child).
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_left_leg_joint;
		/// <summary>
		/// SerialHinge2 joint between the left leg body (parent) and the left ankle body (child).
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_left_ankle_joint;
		/// <summary>
		/// Child of the right clavicular joint and parent of the right arm joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_right_clavicular_body;
		/// <summary>
		/// SerialHinge2 joint linking the neck body (parent) to the head body (child). The head
		/// body is a leaf with no joint below it.
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_head_joint;
		public xde.client.core.Collider m_sub_left_leg_collider;
		/// <summary>
		/// SerialHinge2 joint between the right thigh body (parent) and the right leg body (child).
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_right_leg_joint;
		/// <summary>
		/// SerialHinge2 joint between the left arm body (parent) and the left forearm body (child).
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_left_forearm_joint;
		/// <summary>
		/// Collider on the waist body. That is the root of the tree, so this is the one collider
		/// whose body is held by the free waist joint rather than by a hinge.
		/// </summary>
		public xde.client.core.Collider m_sub_waist_collider;
		/// <summary>
		/// SerialHinge3 joint that hangs the neck body from the thoracic_spine_4 body.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_neck_joint;
		/// <summary>
		/// Child of the lumbar_spine_5 joint under the waist, and parent of the thoracic_spine_4
		/// joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_lumbar_spine_5_body;
		/// <summary>
		/// Child of the left leg joint and parent of the left ankle joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_leg_body;
		/// <summary>
		/// Child of the left thigh joint under the waist body, and parent of the left leg joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_thigh_body;
		public xde.client.core.Collider m_sub_left_hand_collider;
		/// <summary>
		/// Root body of the tree. It is the child of the free waist joint and the parent body of
		/// three joints: right thigh, left thigh and lumbar_spine_5.
		/// </summary>
		public xde.client.core.RigidBody m_sub_waist_body;
		public xde.client.core.Collider m_sub_left_ankle_collider;
		/// <summary>
		/// SerialHinge2 joint between the right leg body (parent) and the right ankle body (child).
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_right_ankle_joint;
		/// <summary>
		/// Child of the right leg joint under the right thigh body, and parent of the right ankle
		/// joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_right_leg_body;
		public xde.client.core.Collider m_sub_head_collider;
		/// <summary>
		/// Leaf of the left arm chain, held by the left hand joint below the left forearm body.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_hand_body;
		public xde.client.core.Collider m_sub_right_clavicular_collider;
		public xde.client.core.Collider m_sub_right_forearm_collider;
		public xde.client.core.Collider m_sub_right_ankle_collider;
		/// <summary>
		/// SerialHinge2 joint between the right arm body (parent) and the right forearm body
		/// (child).
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_right_forearm_joint;
		/// <summary>
		/// Second HingeJoint member. It links the right ankle body to the right toes body, as the
		/// left toes joint does on the other side.
		/// </summary>
		public xde.client.core.HingeJoint m_sub_right_toes_joint;
		/// <summary>
		/// SerialHinge3 joint from the waist body to the left thigh body, the third joint parented
		/// to the waist.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_left_thigh_joint;
		/// <summary>
		/// The only FreeJoint among the sub-components. Every other joint is a SerialHinge3, a
		/// SerialHinge2 or a HingeJoint.
		/// </summary>
		public xde.client.core.FreeJoint m_sub_waist_joint;
		public xde.client.core.Collider m_sub_right_toes_collider;
		/// <summary>
		/// SerialHinge2 joint hanging the left clavicular body from the thoracic_spine_4 body.
		/// </summary>
		public xde.client.core.SerialHinge2 m_sub_left_clavicular_joint;
		public xde.client.core.Collider m_sub_left_thigh_collider;
		/// <summary>
		/// SerialHinge3 joint from the left forearm body to the left hand body, the end of the left
		/// arm chain.
		/// </summary>
		public xde.client.core.SerialHinge3 m_sub_left_hand_joint;
		/// <summary>
		/// Leaf body at the top of the spine chain, the child of the head joint under the neck
		/// body.
		/// </summary>
		public xde.client.core.RigidBody m_sub_head_body;
		public xde.client.core.Collider m_sub_right_leg_collider;
		/// <summary>
		/// Child of the left arm joint under the left clavicular body, and parent of the left
		/// forearm joint.
		/// </summary>
		public xde.client.core.RigidBody m_sub_left_arm_body;
		/// <summary>
		/// Last of the 63 members. The same member order is repeated in the constructor, both list
		/// methods, size, serialize, deserialize and setup_references, so a new member has to be
		/// added at the matching position in each of them.
		/// </summary>
		public xde.client.core.RigidBody m_sub_right_ankle_body;
		/// <summary>
		/// Each *_id field holds the id read by deserialize for the matching sub-component.
		/// setup_references uses it to look that component up, and until then it keeps its initial
		/// value of -1.
		/// </summary>
		public long m_sub_right_thigh_body_id = -1;
		/// <summary>
		/// Read as the second ref (position 1) in the sub_components map, right after the right
		/// thigh body id. Its position decides that it lands here.
		/// </summary>
		public long m_sub_right_hand_body_id = -1;
		public long m_sub_right_thigh_joint_id = -1;
		public long m_sub_lumbar_spine_5_joint_id = -1;
		public long m_sub_left_arm_joint_id = -1;
		public long m_sub_left_forearm_collider_id = -1;
		public long m_sub_left_ankle_body_id = -1;
		public long m_sub_right_arm_body_id = -1;
		public long m_sub_left_clavicular_collider_id = -1;
		public long m_sub_right_forearm_body_id = -1;
		public long m_sub_right_clavicular_joint_id = -1;
		public long m_sub_neck_body_id = -1;
		public long m_sub_left_toes_body_id = -1;
		public long m_sub_left_toes_joint_id = -1;
		public long m_sub_thoracic_spine_4_collider_id = -1;
		public long m_sub_right_hand_collider_id = -1;
		public long m_sub_left_toes_collider_id = -1;
		public long m_sub_right_hand_joint_id = -1;
		public long m_sub_left_forearm_body_id = -1;
		public long m_sub_right_thigh_collider_id = -1;
		public long m_sub_thoracic_spine_4_body_id = -1;
		public long m_sub_left_arm_collider_id = -1;
		public long m_sub_left_clavicular_body_id = -1;
		public long m_sub_right_arm_joint_id = -1;
		public long m_sub_right_arm_collider_id = -1;
		public long m_sub_thoracic_spine_4_joint_id = -1;
		public long m_sub_right_toes_body_id = -1;
		public long m_sub_neck_collider_id = -1;
		public long m_sub_lumbar_spine_5_collider_id = -1;
		public long m_sub_left_leg_joint_id = -1;
		public long m_sub_left_ankle_joint_id = -1;
		public long m_sub_right_clavicular_body_id = -1;
		public long m_sub_head_joint_id = -1;
		public long m_sub_left_leg_collider_id = -1;
		public long m_sub_right_leg_joint_id = -1;
		public long m_sub_left_forearm_joint_id = -1;
		public long m_sub_waist_collider_id = -1;
		public long m_sub_neck_joint_id = -1;
		public long m_sub_lumbar_spine_5_body_id = -1;
		public long m_sub_left_leg_body_id = -1;
		public long m_sub_left_thigh_body_id = -1;
		public long m_sub_left_hand_collider_id = -1;
		/// <summary>
		/// Read from position 42, counting from 0, of the sub_components map. That is the same
		/// index the waist body has in getSubComponents and "waist" has in
		/// getSubComponentsEntities.
		/// </summary>
		public long m_sub_waist_body_id = -1;
		public long m_sub_left_ankle_collider_id = -1;
		public long m_sub_right_ankle_joint_id = -1;
		public long m_sub_right_leg_body_id = -1;
		public long m_sub_head_collider_id = -1;
		public long m_sub_left_hand_body_id = -1;
		public long m_sub_right_clavicular_collider_id = -1;
		public long m_sub_right_forearm_collider_id = -1;
		public long m_sub_right_ankle_collider_id = -1;
		public long m_sub_right_forearm_joint_id = -1;
		public long m_sub_right_toes_joint_id = -1;
		public long m_sub_left_thigh_joint_id = -1;
		/// <summary>
		/// Position 54 of the sub_components map. Once setup_references resolves it,
		/// m_sub_waist_joint refers to whatever the client returns for this id.
		/// </summary>
		public long m_sub_waist_joint_id = -1;
		public long m_sub_right_toes_collider_id = -1;
		public long m_sub_left_clavicular_joint_id = -1;
		public long m_sub_left_thigh_collider_id = -1;
		public long m_sub_left_hand_joint_id = -1;
		public long m_sub_head_body_id = -1;
		public long m_sub_right_leg_collider_id = -1;
		public long m_sub_left_arm_body_id = -1;
		/// <summary>
		/// Last id read from the sub_components map, at position 62. Right after it, deserialize
		/// moves on to the parameters key.
		/// </summary>
		public long m_sub_right_ankle_body_id = -1;

		/// <summary>
		/// Creates every sub-component through the client, then wires each joint to its parent and
		/// child bodies and each collider to its body. All 63 creations must finish before the
		/// wiring, because the wiring reads fields that would otherwise still be null.
		/// </summary>
		public FullBody(XdeClient client, long id): 
			base(client, id)
		{
			/***remote references***/
			morphological_parameters = null;
			//create subcomponents
			m_sub_right_thigh_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			// Each cast must match the type string passed to CreateComponent. A mismatch throws
			// InvalidCastException during construction.
			m_sub_right_hand_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			// The right thigh joint is the first of nine SerialHinge3 joints. The others are
			// lumbar_spine_5, left arm, right hand, right arm, thoracic_spine_4, neck, left thigh
			// and left hand.
			m_sub_right_thigh_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			m_sub_lumbar_spine_5_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			m_sub_left_arm_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			// First of 21 colliders created here, one per body. None is wired until every body has
			// been created, because the wiring section starts only after the last creation call.
			m_sub_left_forearm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			// Bodies, joints and colliders are created interleaved in the member order, not
			// grouped by kind or by tree level. The wiring below depends only on all of them
			// existing.
			m_sub_left_ankle_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_right_arm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_left_clavicular_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_forearm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			// The right clavicular joint is the first of nine SerialHinge2 joints: both
			// clavicular, both leg, both ankle and both forearm joints, plus the head joint.
			m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_neck_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_left_toes_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			// HingeJoint is requested only twice, here and for the right toes joint, and both link
			// an ankle body to a toes body.
			m_sub_left_toes_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
			m_sub_thoracic_spine_4_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_hand_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_left_toes_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_hand_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			m_sub_left_forearm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_right_thigh_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			// The thoracic_spine_4 body created here later becomes the parent of three joints in
			// the wiring section.
			m_sub_thoracic_spine_4_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_left_arm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_left_clavicular_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_right_arm_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			m_sub_right_arm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_thoracic_spine_4_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			m_sub_right_toes_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_neck_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_lumbar_spine_5_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_left_leg_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_left_ankle_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_right_clavicular_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_head_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_left_leg_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_leg_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_left_forearm_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_waist_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_neck_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			// The lumbar_spine_5 body sits between the waist and thoracic_spine_4 in the spine
			// chain once the links are set.
			m_sub_lumbar_spine_5_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_left_leg_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_left_thigh_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_left_hand_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			// The waist body created here becomes the tree root once the wiring below links it to
			// the free waist joint and to the three joints hanging from it.
			m_sub_waist_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_left_ankle_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_ankle_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_right_leg_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_head_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_left_hand_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_right_clavicular_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_forearm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_ankle_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_right_forearm_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_right_toes_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
			m_sub_left_thigh_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			// The only FreeJoint request in the constructor. Its cast type must stay FreeJoint in
			// setup_references too, or resolving the waist joint id throws there.
			m_sub_waist_joint = (xde.client.core.FreeJoint)client.CreateComponent("core/FreeJoint");
			m_sub_right_toes_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2)client.CreateComponent("core/SerialHinge2");
			m_sub_left_thigh_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_left_hand_joint = (xde.client.core.SerialHinge3)client.CreateComponent("core/SerialHinge3");
			m_sub_head_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			m_sub_right_leg_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
			m_sub_left_arm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			// After this call all 63 fields hold what CreateComponent returned. If that were null,
			// a joint or collider would throw NullReferenceException below when its link is set,
			// while a null body would simply be stored as a null link.
			m_sub_right_ankle_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
			//setup sub constraints
			m_sub_right_thigh_joint.child_body = (xde.client.core.RigidBody)m_sub_right_thigh_body;
			// The waist body is the parent of three joints: this one, the lumbar_spine_5 joint on
			// the next lines and the left thigh joint near the end of this section.
			m_sub_right_thigh_joint.parent_body = (xde.client.core.RigidBody)m_sub_waist_body;
			// Spine chain, bottom up: waist to lumbar_spine_5 here, then lumbar_spine_5 to
			// thoracic_spine_4, thoracic_spine_4 to neck, and neck to head.
			m_sub_lumbar_spine_5_joint.child_body = (xde.client.core.RigidBody)m_sub_lumbar_spine_5_body;
			m_sub_lumbar_spine_5_joint.parent_body = (xde.client.core.RigidBody)m_sub_waist_body;
			m_sub_left_arm_joint.child_body = (xde.client.core.RigidBody)m_sub_left_arm_body;
			// The left arm hangs from the left clavicular body, whose own joint is wired later.
			// That is fine, because each of these assignments sets a field on a different object
			// and none reads a link set by another.
			m_sub_left_arm_joint.parent_body = (xde.client.core.RigidBody)m_sub_left_clavicular_body;
			// Colliders are attached to a body through rigid_body only; they take no joint.
			m_sub_left_forearm_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_forearm_body;
			m_sub_left_clavicular_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_clavicular_body;
			// The right shoulder chain starts here: thoracic_spine_4 to right clavicular, then
			// right arm, right forearm and right hand in later lines.
			m_sub_right_clavicular_joint.child_body = (xde.client.core.RigidBody)m_sub_right_clavicular_body;
			m_sub_right_clavicular_joint.parent_body = (xde.client.core.RigidBody)m_sub_thoracic_spine_4_body;
			m_sub_left_toes_joint.child_body = (xde.client.core.RigidBody)m_sub_left_toes_body;
			// Toes are linked to the ankle body by a HingeJoint. The right side does the same
			// further down with the right toes joint.
			m_sub_left_toes_joint.parent_body = (xde.client.core.RigidBody)m_sub_left_ankle_body;
			m_sub_thoracic_spine_4_collider.rigid_body = (xde.client.core.RigidBody)m_sub_thoracic_spine_4_body;
			m_sub_right_hand_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_hand_body;
			m_sub_left_toes_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_toes_body;
			m_sub_right_hand_joint.child_body = (xde.client.core.RigidBody)m_sub_right_hand_body;
			// The right arm chain ends here. The right hand body is the child of this joint and
			// the parent of no joint.
			m_sub_right_hand_joint.parent_body = (xde.client.core.RigidBody)m_sub_right_forearm_body;
			m_sub_right_thigh_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_thigh_body;
			m_sub_left_arm_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_arm_body;
			m_sub_right_arm_joint.child_body = (xde.client.core.RigidBody)m_sub_right_arm_body;
			m_sub_right_arm_joint.parent_body = (xde.client.core.RigidBody)m_sub_right_clavicular_body;
			m_sub_right_arm_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_arm_body;
			m_sub_thoracic_spine_4_joint.child_body = (xde.client.core.RigidBody)m_sub_thoracic_spine_4_body;
			// Puts thoracic_spine_4 under lumbar_spine_5, so the path from the waist to
			// thoracic_spine_4 is two joints long and to the head four.
			m_sub_thoracic_spine_4_joint.parent_body = (xde.client.core.RigidBody)m_sub_lumbar_spine_5_body;
			m_sub_neck_collider.rigid_body = (xde.client.core.RigidBody)m_sub_neck_body;
			m_sub_lumbar_spine_5_collider.rigid_body = (xde.client.core.RigidBody)m_sub_lumbar_spine_5_body;
			m_sub_left_leg_joint.child_body = (xde.client.core.RigidBody)m_sub_left_leg_body;
			m_sub_left_leg_joint.parent_body = (xde.client.core.RigidBody)m_sub_left_thigh_body;
			m_sub_left_ankle_joint.child_body = (xde.client.core.RigidBody)m_sub_left_ankle_body;
			// Left leg chain from the waist: thigh, leg, ankle and toes, each one joint below the
			// last. This line places the ankle under the leg.
			m_sub_left_ankle_joint.parent_body = (xde.client.core.RigidBody)m_sub_left_leg_body;
			m_sub_head_joint.child_body = (xde.client.core.RigidBody)m_sub_head_body;
			// The head is the end of the spine chain, and no joint names the head body as its
			// parent.
			m_sub_head_joint.parent_body = (xde.client.core.RigidBody)m_sub_neck_body;
			m_sub_left_leg_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_leg_body;
			m_sub_right_leg_joint.child_body = (xde.client.core.RigidBody)m_sub_right_leg_body;
			// Right leg under right thigh. Together with the right ankle and right toes joints,
			// this gives the right side the same four-body chain as the left.
			m_sub_right_leg_joint.parent_body = (xde.client.core.RigidBody)m_sub_right_thigh_body;
			m_sub_left_forearm_joint.child_body = (xde.client.core.RigidBody)m_sub_left_forearm_body;
			m_sub_left_forearm_joint.parent_body = (xde.client.core.RigidBody)m_sub_left_arm_body;
			m_sub_waist_collider.rigid_body = (xde.client.core.RigidBody)m_sub_waist_body;
			m_sub_neck_joint.child_body = (xde.client.core.RigidBody)m_sub_neck_body;
			// The neck shares thoracic_spine_4 as parent with both clavicular joints. That makes
			// thoracic_spine_4 and the waist the only bodies with three child joints each.
			m_sub_neck_joint.parent_body = (xde.client.core.RigidBody)m_sub_thoracic_spine_4_body;
			m_sub_left_hand_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_hand_body;
			m_sub_left_ankle_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_ankle_body;
			m_sub_right_ankle_joint.child_body = (xde.client.core.RigidBody)m_sub_right_ankle_body;
			m_sub_right_ankle_joint.parent_body = (xde.client.core.RigidBody)m_sub_right_leg_body;
			m_sub_head_collider.rigid_body = (xde.client.core.RigidBody)m_sub_head_body;
			m_sub_right_clavicular_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_clavicular_body;
			m_sub_right_forearm_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_forearm_body;
			m_sub_right_ankle_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_ankle_body;
			m_sub_right_forearm_joint.child_body = (xde.client.core.RigidBody)m_sub_right_forearm_body;
			// The right forearm hangs from the right arm body, mirroring the left forearm joint
			// wired earlier.
			m_sub_right_forearm_joint.parent_body = (xde.client.core.RigidBody)m_sub_right_arm_body;
			m_sub_right_toes_joint.child_body = (xde.client.core.RigidBody)m_sub_right_toes_body;
			// The right toes hang from the right ankle body through the second HingeJoint.
			m_sub_right_toes_joint.parent_body = (xde.client.core.RigidBody)m_sub_right_ankle_body;
			m_sub_left_thigh_joint.child_body = (xde.client.core.RigidBody)m_sub_left_thigh_body;
			// Third and last joint parented to the waist body.
			m_sub_left_thigh_joint.parent_body = (xde.client.core.RigidBody)m_sub_waist_body;
			// The waist joint is the only joint given a child and no parent. That makes the waist
			// body the root of the tree, held by a FreeJoint.
			m_sub_waist_joint.child_body = (xde.client.core.RigidBody)m_sub_waist_body;
			m_sub_right_toes_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_toes_body;
			m_sub_left_clavicular_joint.child_body = (xde.client.core.RigidBody)m_sub_left_clavicular_body;
			// Left clavicular body under thoracic_spine_4. The left arm joint wired near the top
			// already uses this body as its parent.
			m_sub_left_clavicular_joint.parent_body = (xde.client.core.RigidBody)m_sub_thoracic_spine_4_body;
			m_sub_left_thigh_collider.rigid_body = (xde.client.core.RigidBody)m_sub_left_thigh_body;
			m_sub_left_hand_joint.child_body = (xde.client.core.RigidBody)m_sub_left_hand_body;
			m_sub_left_hand_joint.parent_body = (xde.client.core.RigidBody)m_sub_left_forearm_body;
			// Last link. From here on, every joint but the waist joint has both a parent and a
			// child, and each of the 21 colliders has its body. These links exist only on the
			// objects created in this constructor.
			m_sub_right_leg_collider.rigid_body = (xde.client.core.RigidBody)m_sub_right_leg_body;

			// The operation key embeds this component's id as it is at construction. For example,
			// id 42 gives "xsm.human.FullBody.42.operation.updateMorphology". The key is not
			// rebuilt if the id changes later.
			op_key_updateMorphology = "xsm." + "human" + "." + "FullBody" + "." + this.getId ().ToString () + "." + "operation" + "." + "updateMorphology";


		}
		/// <summary>
		/// Returns all 63 sub-components in the same order as the sub_components map. Index i here
		/// pairs with index i of getSubComponentsEntities.
		/// </summary>
		public override List<IClientComponent> getSubComponents()
		{
			// A new list is built on each call from the current field values. It reflects any
			// replacement done by setup_references, and changing the list does not touch the
			// fields.
			return new List<IClientComponent>() {  
				m_sub_right_thigh_body, m_sub_right_hand_body, m_sub_right_thigh_joint, m_sub_lumbar_spine_5_joint, m_sub_left_arm_joint, m_sub_left_forearm_collider, m_sub_left_ankle_body, m_sub_right_arm_body, m_sub_left_clavicular_collider, m_sub_right_forearm_body, m_sub_right_clavicular_joint, m_sub_neck_body, m_sub_left_toes_body, m_sub_left_toes_joint, m_sub_thoracic_spine_4_collider, m_sub_right_hand_collider, m_sub_left_toes_collider, m_sub_right_hand_joint, m_sub_left_forearm_body, m_sub_right_thigh_collider, m_sub_thoracic_spine_4_body, m_sub_left_arm_collider, m_sub_left_clavicular_body, m_sub_right_arm_joint, m_sub_right_arm_collider, m_sub_thoracic_spine_4_joint, m_sub_right_toes_body, m_sub_neck_collider, m_sub_lumbar_spine_5_collider, m_sub_left_leg_joint, m_sub_left_ankle_joint, m_sub_right_clavicular_body, m_sub_head_joint, m_sub_left_leg_collider, m_sub_right_leg_joint, m_sub_left_forearm_joint, m_sub_waist_collider, m_sub_neck_joint, m_sub_lumbar_spine_5_body, m_sub_left_leg_body, m_sub_left_thigh_body, m_sub_left_hand_collider, m_sub_waist_body, m_sub_left_ankle_collider, m_sub_right_ankle_joint, m_sub_right_leg_body, m_sub_head_collider, m_sub_left_hand_body, m_sub_right_clavicular_collider, m_sub_right_forearm_collider, m_sub_right_ankle_collider, m_sub_right_forearm_joint, m_sub_right_toes_joint, m_sub_left_thigh_joint, m_sub_waist_joint, m_sub_right_toes_collider, m_sub_left_clavicular_joint, m_sub_left_thigh_collider, m_sub_left_hand_joint, m_sub_head_body, m_sub_right_leg_collider, m_sub_left_arm_body, m_sub_right_ankle_body
			};
		}
		/// <summary>
		/// Gives the body-segment name for each entry of getSubComponents, index by index. A
		/// segment name repeats once for each of its body, joint and collider. For example,
		/// "right_thigh" appears at index 0 for the body and at index 2 for the joint. The list
		/// must stay 63 long and in the same order as getSubComponents.
		/// </summary>
		public override List<string> getSubComponentsEntities()
		{
			// Also a new list on each call. Each of the 21 segment names appears exactly three
			// times: once for its body, once for its joint and once for its collider.
			return new List<string>
			{
				"right_thigh", "right_hand", "right_thigh", "lumbar_spine_5", "left_arm", "left_forearm", "left_ankle", "right_arm", "left_clavicular", "right_forearm", "right_clavicular", "neck", "left_toes", "left_toes", "thoracic_spine_4", "right_hand", "left_toes", "right_hand", "left_forearm", "right_thigh", "thoracic_spine_4", "left_arm", "left_clavicular", "right_arm", "right_arm", "thoracic_spine_4", "right_toes", "neck", "lumbar_spine_5", "left_leg", "left_ankle", "right_clavicular", "head", "left_leg", "right_leg", "left_forearm", "waist", "neck", "lumbar_spine_5", "left_leg", "left_thigh", "left_hand", "waist", "left_ankle", "right_ankle", "right_leg", "head", "left_hand", "right_clavicular", "right_forearm", "right_ankle", "right_forearm", "right_toes", "left_thigh", "waist", "right_toes", "left_clavicular", "left_thigh", "left_hand", "head", "right_leg", "left_arm", "right_ankle"
			};
		}
		/// <summary>
		/// Computes the exact byte count that serialize writes, so callers can size the buffer
		/// before serializing. Every key string and value here must mirror serialize one for one.
		/// Any change to one must be made to the other, or serialize writes past the computed size.
		/// </summary>
		public override int size()
		{
			/***origin size***/
			int __origin_size__ = 0;
			// A map header for 5 entries: component_data, parent, references, sub_components and
			// parameters.
			__origin_size__ += xsm_headers.headerSize3(5);
			/***size : component_data***/
			string component_data = "component_data";
			// xde_string.size and the other size helpers take their argument by ref. That is why
			// every key is first copied into a local variable here, while serialize passes the
			// same text as a literal.
			__origin_size__ += xde_types.xde_string.size(ref component_data);
			// Measures whatever m_xsm_component_data holds now, as set by FillComponentData or
			// deserialize. If it changes before serialize runs, the two byte counts no longer
			// agree.
			__origin_size__ += xde_types.xde_component_data.size(ref m_xsm_component_data);
			/***size***/
			string parent = "parent";
			__origin_size__ += xde_types.xde_string.size(ref parent);
			// The "parent" entry holds the base class's whole serialized form, so its size is
			// added as one nested block.
			__origin_size__ += base.size();
			/***size***/
			string references = "references";
			// references, sub_components and parameters are each a key followed by a nested map,
			// so each of them adds a map header on top of its own entries.
			__origin_size__ += xde_types.xde_string.size(ref references);
			// The references map holds one entry, so its header is sized for 1. Adding another
			// reference means changing this count, the count serialize writes, and the reads in
			// deserialize.
			__origin_size__ += xsm_headers.headerSize3(1);
			string morphological_parameters_key = "morphological_parameters";
			// morphological_parameters is the only key in references. deserialize reads it into
			// references_key and does not use it further.
			__origin_size__ += xde_types.xde_string.size(ref morphological_parameters_key);
			// A missing morphological_parameters is encoded as the reference -1. Its size must be
			// computed from that same value, because serialize writes it the same way.
			long __ref_morphological_parameters = (morphological_parameters != null) ? morphological_parameters.getId() : -1;
			// The helper is given the value itself, so the count can depend on it. Computing it
			// with the same expression as serialize keeps both sides on the same value.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_morphological_parameters);
			/***size***/
			string sub_components = "sub_components";
			// The sub_components key opens the largest part of the map: 63 key strings and 63 refs
			// follow it.
			__origin_size__ += xde_types.xde_string.size(ref sub_components);
			// The header for the 63 sub_components entries. The count must equal the number of
			// key/ref pairs that follow.
			__origin_size__ += xsm_headers.headerSize3(63);
			/***size : right_thigh_body***/
			string right_thigh_body = "right_thigh_body";
			// Entry 0 of 63. Each entry adds the encoded key plus the encoded id, so this part of
			// the total grows with the key lengths and can vary with the ids.
			__origin_size__ += xde_types.xde_string.size(ref right_thigh_body);
			
			// Each sub-component is stored by id only, as a reference. The component's own data is
			// not part of this map. A null sub-component field makes this line throw
			// NullReferenceException.
			long __ref_m_sub_right_thigh_body = ((IClientComponent)m_sub_right_thigh_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_thigh_body);
			
			
			/***size : right_hand_body***/
			string right_hand_body = "right_hand_body";
			// Entry 1, the right hand body. Only its id is counted here, not its link to the right
			// hand joint.
			__origin_size__ += xde_types.xde_string.size(ref right_hand_body);
			
			long __ref_m_sub_right_hand_body = ((IClientComponent)m_sub_right_hand_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_hand_body);
			
			
			/***size : right_thigh_joint***/
			string right_thigh_joint = "right_thigh_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_thigh_joint);
			
			long __ref_m_sub_right_thigh_joint = ((IClientComponent)m_sub_right_thigh_joint).getId();
			// Entry 2. A joint is counted the same way as a body: its parent and child links are
			// not part of this map.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_thigh_joint);
			
			/***size : lumbar_spine_5_joint***/
			string lumbar_spine_5_joint = "lumbar_spine_5_joint";
			__origin_size__ += xde_types.xde_string.size(ref lumbar_spine_5_joint);
			
			long __ref_m_sub_lumbar_spine_5_joint = ((IClientComponent)m_sub_lumbar_spine_5_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_lumbar_spine_5_joint);
			
			/***size : left_arm_joint***/
			string left_arm_joint = "left_arm_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_arm_joint);
			
			long __ref_m_sub_left_arm_joint = ((IClientComponent)m_sub_left_arm_joint).getId();
			// Entry 4, the left arm joint, the SerialHinge3 between the left clavicular and left
			// arm bodies.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_arm_joint);
			
			/***size : left_forearm_collider***/
			string left_forearm_collider = "left_forearm_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_forearm_collider);
			
			long __ref_m_sub_left_forearm_collider = ((IClientComponent)m_sub_left_forearm_collider).getId();
			// Entry 5. Colliders are references too, so a collider's rigid_body link adds no bytes
			// here.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_forearm_collider);
			
			/***size : left_ankle_body***/
			string left_ankle_body = "left_ankle_body";
			__origin_size__ += xde_types.xde_string.size(ref left_ankle_body);
			
			long __ref_m_sub_left_ankle_body = ((IClientComponent)m_sub_left_ankle_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_ankle_body);
			
			/***size : right_arm_body***/
			string right_arm_body = "right_arm_body";
			__origin_size__ += xde_types.xde_string.size(ref right_arm_body);
			
			long __ref_m_sub_right_arm_body = ((IClientComponent)m_sub_right_arm_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_arm_body);
			
			/***size : left_clavicular_collider***/
			string left_clavicular_collider = "left_clavicular_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_clavicular_collider);
			
			long __ref_m_sub_left_clavicular_collider = ((IClientComponent)m_sub_left_clavicular_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_clavicular_collider);
			
			/***size : right_forearm_body***/
			string right_forearm_body = "right_forearm_body";
			__origin_size__ += xde_types.xde_string.size(ref right_forearm_body);
			
			long __ref_m_sub_right_forearm_body = ((IClientComponent)m_sub_right_forearm_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_forearm_body);
			
			/***size : right_clavicular_joint***/
			string right_clavicular_joint = "right_clavicular_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_clavicular_joint);
			
			long __ref_m_sub_right_clavicular_joint = ((IClientComponent)m_sub_right_clavicular_joint).getId();
			// Entry 10, the first SerialHinge2 in this map. The joint type does not change how an
			// entry is counted, because only its id is measured.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_clavicular_joint);
			
			/***size : neck_body***/
			string neck_body = "neck_body";
			__origin_size__ += xde_types.xde_string.size(ref neck_body);
			
			long __ref_m_sub_neck_body = ((IClientComponent)m_sub_neck_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_neck_body);
			
			/***size : left_toes_body***/
			string left_toes_body = "left_toes_body";
			__origin_size__ += xde_types.xde_string.size(ref left_toes_body);
			
			long __ref_m_sub_left_toes_body = ((IClientComponent)m_sub_left_toes_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_toes_body);
			
			/***size : left_toes_joint***/
			string left_toes_joint = "left_toes_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_toes_joint);
			
			long __ref_m_sub_left_toes_joint = ((IClientComponent)m_sub_left_toes_joint).getId();
			// Entry 13, the left toes HingeJoint. Keys differ in length, so each key is sized
			// separately rather than as a fixed amount per entry.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_toes_joint);
			
			/***size : thoracic_spine_4_collider***/
			string thoracic_spine_4_collider = "thoracic_spine_4_collider";
			__origin_size__ += xde_types.xde_string.size(ref thoracic_spine_4_collider);
			
			long __ref_m_sub_thoracic_spine_4_collider = ((IClientComponent)m_sub_thoracic_spine_4_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_thoracic_spine_4_collider);
			
			/***size : right_hand_collider***/
			string right_hand_collider = "right_hand_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_hand_collider);
			
			long __ref_m_sub_right_hand_collider = ((IClientComponent)m_sub_right_hand_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_hand_collider);
			
			/***size : left_toes_collider***/
			string left_toes_collider = "left_toes_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_toes_collider);
			
			long __ref_m_sub_left_toes_collider = ((IClientComponent)m_sub_left_toes_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_toes_collider);
			
			/***size : right_hand_joint***/
			string right_hand_joint = "right_hand_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_hand_joint);
			
			long __ref_m_sub_right_hand_joint = ((IClientComponent)m_sub_right_hand_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_hand_joint);
			
			/***size : left_forearm_body***/
			string left_forearm_body = "left_forearm_body";
			__origin_size__ += xde_types.xde_string.size(ref left_forearm_body);
			
			long __ref_m_sub_left_forearm_body = ((IClientComponent)m_sub_left_forearm_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_forearm_body);
			
			/***size : right_thigh_collider***/
			string right_thigh_collider = "right_thigh_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_thigh_collider);
			
			long __ref_m_sub_right_thigh_collider = ((IClientComponent)m_sub_right_thigh_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_thigh_collider);
			
			/***size : thoracic_spine_4_body***/
			string thoracic_spine_4_body = "thoracic_spine_4_body";
			__origin_size__ += xde_types.xde_string.size(ref thoracic_spine_4_body);
			
			long __ref_m_sub_thoracic_spine_4_body = ((IClientComponent)m_sub_thoracic_spine_4_body).getId();
			// Entry 20, the thoracic_spine_4 body, parent of three joints. That fan-out does not
			// show here, where it is one id like any other.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_thoracic_spine_4_body);
			
			/***size : left_arm_collider***/
			string left_arm_collider = "left_arm_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_arm_collider);
			
			long __ref_m_sub_left_arm_collider = ((IClientComponent)m_sub_left_arm_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_arm_collider);
			
			/***size : left_clavicular_body***/
			string left_clavicular_body = "left_clavicular_body";
			__origin_size__ += xde_types.xde_string.size(ref left_clavicular_body);
			
			long __ref_m_sub_left_clavicular_body = ((IClientComponent)m_sub_left_clavicular_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_clavicular_body);
			
			/***size : right_arm_joint***/
			string right_arm_joint = "right_arm_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_arm_joint);
			
			long __ref_m_sub_right_arm_joint = ((IClientComponent)m_sub_right_arm_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_arm_joint);
			
			/***size : right_arm_collider***/
			string right_arm_collider = "right_arm_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_arm_collider);
			
			long __ref_m_sub_right_arm_collider = ((IClientComponent)m_sub_right_arm_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_arm_collider);
			
			/***size : thoracic_spine_4_joint***/
			string thoracic_spine_4_joint = "thoracic_spine_4_joint";
			__origin_size__ += xde_types.xde_string.size(ref thoracic_spine_4_joint);
			
			long __ref_m_sub_thoracic_spine_4_joint = ((IClientComponent)m_sub_thoracic_spine_4_joint).getId();
			// Entry 25, the joint that links lumbar_spine_5 to thoracic_spine_4.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_thoracic_spine_4_joint);
			
			/***size : right_toes_body***/
			string right_toes_body = "right_toes_body";
			__origin_size__ += xde_types.xde_string.size(ref right_toes_body);
			
			long __ref_m_sub_right_toes_body = ((IClientComponent)m_sub_right_toes_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_toes_body);
			
			/***size : neck_collider***/
			string neck_collider = "neck_collider";
			__origin_size__ += xde_types.xde_string.size(ref neck_collider);
			
			long __ref_m_sub_neck_collider = ((IClientComponent)m_sub_neck_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_neck_collider);
			
			/***size : lumbar_spine_5_collider***/
			string lumbar_spine_5_collider = "lumbar_spine_5_collider";
			__origin_size__ += xde_types.xde_string.size(ref lumbar_spine_5_collider);
			
			long __ref_m_sub_lumbar_spine_5_collider = ((IClientComponent)m_sub_lumbar_spine_5_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_lumbar_spine_5_collider);
			
			/***size : left_leg_joint***/
			string left_leg_joint = "left_leg_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_leg_joint);
			
			long __ref_m_sub_left_leg_joint = ((IClientComponent)m_sub_left_leg_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_leg_joint);
			
			/***size : left_ankle_joint***/
			string left_ankle_joint = "left_ankle_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_ankle_joint);
			
			long __ref_m_sub_left_ankle_joint = ((IClientComponent)m_sub_left_ankle_joint).getId();
			// Entry 30, the left ankle joint. Every entry keeps the same key-then-ref shape, and
			// giving any entry more than an id would need the matching change in serialize and
			// deserialize.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_ankle_joint);
			
			/***size : right_clavicular_body***/
			string right_clavicular_body = "right_clavicular_body";
			__origin_size__ += xde_types.xde_string.size(ref right_clavicular_body);
			
			long __ref_m_sub_right_clavicular_body = ((IClientComponent)m_sub_right_clavicular_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_clavicular_body);
			
			/***size : head_joint***/
			string head_joint = "head_joint";
			__origin_size__ += xde_types.xde_string.size(ref head_joint);
			
			long __ref_m_sub_head_joint = ((IClientComponent)m_sub_head_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_head_joint);
			
			/***size : left_leg_collider***/
			string left_leg_collider = "left_leg_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_leg_collider);
			
			long __ref_m_sub_left_leg_collider = ((IClientComponent)m_sub_left_leg_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_leg_collider);
			
			/***size : right_leg_joint***/
			string right_leg_joint = "right_leg_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_leg_joint);
			
			long __ref_m_sub_right_leg_joint = ((IClientComponent)m_sub_right_leg_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_leg_joint);
			
			/***size : left_forearm_joint***/
			string left_forearm_joint = "left_forearm_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_forearm_joint);
			
			long __ref_m_sub_left_forearm_joint = ((IClientComponent)m_sub_left_forearm_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_forearm_joint);
			
			/***size : waist_collider***/
			string waist_collider = "waist_collider";
			__origin_size__ += xde_types.xde_string.size(ref waist_collider);
			
			long __ref_m_sub_waist_collider = ((IClientComponent)m_sub_waist_collider).getId();
			// Entry 36, the waist collider, attached to the root body.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_waist_collider);
			
			/***size : neck_joint***/
			string neck_joint = "neck_joint";
			__origin_size__ += xde_types.xde_string.size(ref neck_joint);
			
			long __ref_m_sub_neck_joint = ((IClientComponent)m_sub_neck_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_neck_joint);
			
			/***size : lumbar_spine_5_body***/
			string lumbar_spine_5_body = "lumbar_spine_5_body";
			__origin_size__ += xde_types.xde_string.size(ref lumbar_spine_5_body);
			
			long __ref_m_sub_lumbar_spine_5_body = ((IClientComponent)m_sub_lumbar_spine_5_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_lumbar_spine_5_body);
			
			/***size : left_leg_body***/
			string left_leg_body = "left_leg_body";
			__origin_size__ += xde_types.xde_string.size(ref left_leg_body);
			
			long __ref_m_sub_left_leg_body = ((IClientComponent)m_sub_left_leg_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_leg_body);
			
			/***size : left_thigh_body***/
			string left_thigh_body = "left_thigh_body";
			__origin_size__ += xde_types.xde_string.size(ref left_thigh_body);
			
			long __ref_m_sub_left_thigh_body = ((IClientComponent)m_sub_left_thigh_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_thigh_body);
			
			/***size : left_hand_collider***/
			string left_hand_collider = "left_hand_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_hand_collider);
			
			long __ref_m_sub_left_hand_collider = ((IClientComponent)m_sub_left_hand_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_hand_collider);
			
			/***size : waist_body***/
			string waist_body = "waist_body";
			__origin_size__ += xde_types.xde_string.size(ref waist_body);
			
			long __ref_m_sub_waist_body = ((IClientComponent)m_sub_waist_body).getId();
			// Entry 42, the waist body. Its id here is the same value deserialize later stores in
			// m_sub_waist_body_id.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_waist_body);
			
			/***size : left_ankle_collider***/
			string left_ankle_collider = "left_ankle_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_ankle_collider);
			
			long __ref_m_sub_left_ankle_collider = ((IClientComponent)m_sub_left_ankle_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_ankle_collider);
			
			/***size : right_ankle_joint***/
			string right_ankle_joint = "right_ankle_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_ankle_joint);
			
			long __ref_m_sub_right_ankle_joint = ((IClientComponent)m_sub_right_ankle_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_ankle_joint);
			
			/***size : right_leg_body***/
			string right_leg_body = "right_leg_body";
			__origin_size__ += xde_types.xde_string.size(ref right_leg_body);
			
			long __ref_m_sub_right_leg_body = ((IClientComponent)m_sub_right_leg_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_leg_body);
			
			/***size : head_collider***/
			string head_collider = "head_collider";
			__origin_size__ += xde_types.xde_string.size(ref head_collider);
			
			long __ref_m_sub_head_collider = ((IClientComponent)m_sub_head_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_head_collider);
			
			/***size : left_hand_body***/
			string left_hand_body = "left_hand_body";
			__origin_size__ += xde_types.xde_string.size(ref left_hand_body);
			
			long __ref_m_sub_left_hand_body = ((IClientComponent)m_sub_left_hand_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_hand_body);
			
			/***size : right_clavicular_collider***/
			string right_clavicular_collider = "right_clavicular_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_clavicular_collider);
			
			long __ref_m_sub_right_clavicular_collider = ((IClientComponent)m_sub_right_clavicular_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_clavicular_collider);
			
			/***size : right_forearm_collider***/
			string right_forearm_collider = "right_forearm_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_forearm_collider);
			
			long __ref_m_sub_right_forearm_collider = ((IClientComponent)m_sub_right_forearm_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_forearm_collider);
			
			/***size : right_ankle_collider***/
			string right_ankle_collider = "right_ankle_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_ankle_collider);
			
			long __ref_m_sub_right_ankle_collider = ((IClientComponent)m_sub_right_ankle_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_ankle_collider);
			
			/***size : right_forearm_joint***/
			string right_forearm_joint = "right_forearm_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_forearm_joint);
			
			long __ref_m_sub_right_forearm_joint = ((IClientComponent)m_sub_right_forearm_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_forearm_joint);
			
			/***size : right_toes_joint***/
			string right_toes_joint = "right_toes_joint";
			__origin_size__ += xde_types.xde_string.size(ref right_toes_joint);
			
			long __ref_m_sub_right_toes_joint = ((IClientComponent)m_sub_right_toes_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_toes_joint);
			
			/***size : left_thigh_joint***/
			string left_thigh_joint = "left_thigh_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_thigh_joint);
			
			long __ref_m_sub_left_thigh_joint = ((IClientComponent)m_sub_left_thigh_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_thigh_joint);
			
			/***size : waist_joint***/
			string waist_joint = "waist_joint";
			__origin_size__ += xde_types.xde_string.size(ref waist_joint);
			
			long __ref_m_sub_waist_joint = ((IClientComponent)m_sub_waist_joint).getId();
			// Entry 54, the waist FreeJoint, the only joint with no parent body. That does not
			// change its entry, which is still one key and one ref.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_waist_joint);
			
			/***size : right_toes_collider***/
			string right_toes_collider = "right_toes_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_toes_collider);
			
			long __ref_m_sub_right_toes_collider = ((IClientComponent)m_sub_right_toes_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_toes_collider);
			
			/***size : left_clavicular_joint***/
			string left_clavicular_joint = "left_clavicular_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_clavicular_joint);
			
			long __ref_m_sub_left_clavicular_joint = ((IClientComponent)m_sub_left_clavicular_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_clavicular_joint);
			
			/***size : left_thigh_collider***/
			string left_thigh_collider = "left_thigh_collider";
			__origin_size__ += xde_types.xde_string.size(ref left_thigh_collider);
			
			long __ref_m_sub_left_thigh_collider = ((IClientComponent)m_sub_left_thigh_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_thigh_collider);
			
			/***size : left_hand_joint***/
			string left_hand_joint = "left_hand_joint";
			__origin_size__ += xde_types.xde_string.size(ref left_hand_joint);
			
			long __ref_m_sub_left_hand_joint = ((IClientComponent)m_sub_left_hand_joint).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_hand_joint);
			
			/***size : head_body***/
			string head_body = "head_body";
			__origin_size__ += xde_types.xde_string.size(ref head_body);
			
			long __ref_m_sub_head_body = ((IClientComponent)m_sub_head_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_head_body);
			
			/***size : right_leg_collider***/
			string right_leg_collider = "right_leg_collider";
			__origin_size__ += xde_types.xde_string.size(ref right_leg_collider);
			
			long __ref_m_sub_right_leg_collider = ((IClientComponent)m_sub_right_leg_collider).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_leg_collider);
			
			/***size : left_arm_body***/
			string left_arm_body = "left_arm_body";
			__origin_size__ += xde_types.xde_string.size(ref left_arm_body);
			
			long __ref_m_sub_left_arm_body = ((IClientComponent)m_sub_left_arm_body).getId();
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_left_arm_body);
			
			/***size : right_ankle_body***/
			string right_ankle_body = "right_ankle_body";
			__origin_size__ += xde_types.xde_string.size(ref right_ankle_body);
			
			long __ref_m_sub_right_ankle_body = ((IClientComponent)m_sub_right_ankle_body).getId();
			// Entry 62, the last of the 63 key/ref pairs announced by the header. The parameters
			// key follows directly.
			__origin_size__ += xde_types.xde_ref.size(ref __ref_m_sub_right_ankle_body);
			
			/***size***/
			string parameters = "parameters";
			// parameters is the fifth and last top-level entry, matching the count of 5 in the
			// outer header.
			__origin_size__ += xde_types.xde_string.size(ref parameters);
			// The parameters map holds one entry, useInternalHands.
			__origin_size__ += xsm_headers.headerSize3(1);
			string useInternalHands = "useInternalHands";
			__origin_size__ += xde_types.xde_string.size(ref useInternalHands);
			// The bool is sized from the current p_useInternalHands, the same value serialize
			// writes last.
			__origin_size__ += xde_types.xde_bool.size(ref p_useInternalHands);

			// For example, if the outer header took 1 byte, component_data 40, parent 200,
			// references 30, sub_components 900 and parameters 25, the result is 1196. serialize
			// must then return that same 1196 for the same state.
			return __origin_size__;
		}


		/// <summary>
		/// Writes the map into dest starting at offset and returns the number of bytes written.
		/// dest must hold at least size() bytes from offset. The keys and their order are the wire
		/// layout that deserialize reads back by position.
		/// </summary>
		public override int serialize(byte[] dest, int offset)
		{
			/***origin : serialise the size of the map***/
			int __origin__ = offset;

			/***serialise the size of the map***/
			__origin__ += xsm_headers.serializeMapHeader(dest,5,__origin__);

			/***serialise : component_data ***/
			__origin__ += xde_types.xde_string.serialize(dest,"component_data", __origin__);
			// Each serialize call returns the bytes it wrote, and the running offset advances by
			// that amount. The next field then starts right after the previous one.
			__origin__ += xde_types.xde_component_data.serialize(dest,m_xsm_component_data, __origin__);

			/***serialise : parent ***/
			__origin__ += xde_types.xde_string.serialize(dest,"parent", __origin__);
			// The base class writes its whole serialized form here, nested as the value of
			// "parent".
			__origin__ += base.serialize(dest, __origin__);

			/***serialise : references ***/
			__origin__ += xde_types.xde_string.serialize(dest,"references", __origin__);
			/***start serialising the size of the references struct***/
			__origin__ += xsm_headers.serializeMapHeader( dest, 1,__origin__);
			// Keys are passed as literals here, while size() copies them into locals first. The
			// literal text must stay identical to those locals, or the byte counts drift apart.
			__origin__ += xde_types.xde_string.serialize(dest,"morphological_parameters", __origin__);
			// A null reference is written as -1. On reading, that value ends up in
			// m_morphological_parameters_id.
			long __ref_morphological_parameters = (morphological_parameters != null) ? morphological_parameters.getId() : -1;
			// For example, with morphological_parameters null, -1 is written. After deserialize
			// that -1 sits in m_morphological_parameters_id, and setup_references passes it to
			// getComponent.
			__origin__ += xde_types.xde_ref.serialize(dest, __ref_morphological_parameters, __origin__);

			/***serialise : sub_components ***/
			__origin__ += xde_types.xde_string.serialize(dest,"sub_components", __origin__);
			/***start serialising the size of the sub_components struct***/
			__origin__ += xsm_headers.serializeMapHeader( dest, 63,__origin__);
			//serialise right_thigh_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_thigh_body", __origin__);
			{
			    // Only the id is written. The sub-component must be serialized separately for the
			    // reader to resolve it in setup_references.
			    long __ref_m_sub_right_thigh_body = ((IClientComponent)m_sub_right_thigh_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_thigh_body, __origin__);
			}
			//serialise right_hand_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_hand_body", __origin__);
			{
			    long __ref_m_sub_right_hand_body = ((IClientComponent)m_sub_right_hand_body).getId();
			    // Entry 1. Each block reads the id when serialize runs, so the ids should be the
			    // same ones size() measured.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_hand_body, __origin__);
			}
			//serialise right_thigh_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_thigh_joint", __origin__);
			{
			    long __ref_m_sub_right_thigh_joint = ((IClientComponent)m_sub_right_thigh_joint).getId();
			    // Entry 2, the right thigh joint. The braces give each local its own scope, so the
			    // repeated pattern cannot clash between blocks.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_thigh_joint, __origin__);
			}
			//serialise lumbar_spine_5_joint
			__origin__ += xde_types.xde_string.serialize(dest,"lumbar_spine_5_joint", __origin__);
			{
			    long __ref_m_sub_lumbar_spine_5_joint = ((IClientComponent)m_sub_lumbar_spine_5_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_lumbar_spine_5_joint, __origin__);
			}
			//serialise left_arm_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_arm_joint", __origin__);
			{
			    long __ref_m_sub_left_arm_joint = ((IClientComponent)m_sub_left_arm_joint).getId();
			    // Entry 4, the left arm joint. Its link to the left clavicular body is not
			    // written, so a reader of this map gets only ids and must rely on the
			    // constructor-side structure for the links.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_arm_joint, __origin__);
			}
			//serialise left_forearm_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_forearm_collider", __origin__);
			{
			    long __ref_m_sub_left_forearm_collider = ((IClientComponent)m_sub_left_forearm_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_forearm_collider, __origin__);
			}
			//serialise left_ankle_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_ankle_body", __origin__);
			{
			    long __ref_m_sub_left_ankle_body = ((IClientComponent)m_sub_left_ankle_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_ankle_body, __origin__);
			}
			//serialise right_arm_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_arm_body", __origin__);
			{
			    long __ref_m_sub_right_arm_body = ((IClientComponent)m_sub_right_arm_body).getId();
			    // Entry 7, the right arm body, child of the right arm joint and parent of the
			    // right forearm joint. Only its id reaches the buffer.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_arm_body, __origin__);
			}
			//serialise left_clavicular_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_clavicular_collider", __origin__);
			{
			    long __ref_m_sub_left_clavicular_collider = ((IClientComponent)m_sub_left_clavicular_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_clavicular_collider, __origin__);
			}
			//serialise right_forearm_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_forearm_body", __origin__);
			{
			    long __ref_m_sub_right_forearm_body = ((IClientComponent)m_sub_right_forearm_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_forearm_body, __origin__);
			}
			//serialise right_clavicular_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_clavicular_joint", __origin__);
			{
			    long __ref_m_sub_right_clavicular_joint = ((IClientComponent)m_sub_right_clavicular_joint).getId();
			    // Entry 10, the right clavicular SerialHinge2. Joint types are not written either,
			    // so the reader relies on setup_references casting each id to the type fixed for
			    // its position.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_clavicular_joint, __origin__);
			}
			//serialise neck_body
			__origin__ += xde_types.xde_string.serialize(dest,"neck_body", __origin__);
			{
			    long __ref_m_sub_neck_body = ((IClientComponent)m_sub_neck_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_neck_body, __origin__);
			}
			//serialise left_toes_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_toes_body", __origin__);
			{
			    long __ref_m_sub_left_toes_body = ((IClientComponent)m_sub_left_toes_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_toes_body, __origin__);
			}
			//serialise left_toes_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_toes_joint", __origin__);
			{
			    long __ref_m_sub_left_toes_joint = ((IClientComponent)m_sub_left_toes_joint).getId();
			    // Entry 13. The left toes joint follows the left toes body (entry 12), but the
			    // order comes from the member list, not from the tree.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_toes_joint, __origin__);
			}
			//serialise thoracic_spine_4_collider
			__origin__ += xde_types.xde_string.serialize(dest,"thoracic_spine_4_collider", __origin__);
			{
			    long __ref_m_sub_thoracic_spine_4_collider = ((IClientComponent)m_sub_thoracic_spine_4_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_thoracic_spine_4_collider, __origin__);
			}
			//serialise right_hand_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_hand_collider", __origin__);
			{
			    long __ref_m_sub_right_hand_collider = ((IClientComponent)m_sub_right_hand_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_hand_collider, __origin__);
			}
			//serialise left_toes_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_toes_collider", __origin__);
			{
			    long __ref_m_sub_left_toes_collider = ((IClientComponent)m_sub_left_toes_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_toes_collider, __origin__);
			}
			//serialise right_hand_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_hand_joint", __origin__);
			{
			    long __ref_m_sub_right_hand_joint = ((IClientComponent)m_sub_right_hand_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_hand_joint, __origin__);
			}
			//serialise left_forearm_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_forearm_body", __origin__);
			{
			    long __ref_m_sub_left_forearm_body = ((IClientComponent)m_sub_left_forearm_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_forearm_body, __origin__);
			}
			//serialise right_thigh_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_thigh_collider", __origin__);
			{
			    long __ref_m_sub_right_thigh_collider = ((IClientComponent)m_sub_right_thigh_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_thigh_collider, __origin__);
			}
			//serialise thoracic_spine_4_body
			__origin__ += xde_types.xde_string.serialize(dest,"thoracic_spine_4_body", __origin__);
			{
			    long __ref_m_sub_thoracic_spine_4_body = ((IClientComponent)m_sub_thoracic_spine_4_body).getId();
			    // Entry 20, the thoracic_spine_4 body. No separate record of its three child
			    // joints is written beyond their own entries.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_thoracic_spine_4_body, __origin__);
			}
			//serialise left_arm_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_arm_collider", __origin__);
			{
			    long __ref_m_sub_left_arm_collider = ((IClientComponent)m_sub_left_arm_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_arm_collider, __origin__);
			}
			//serialise left_clavicular_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_clavicular_body", __origin__);
			{
			    long __ref_m_sub_left_clavicular_body = ((IClientComponent)m_sub_left_clavicular_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_clavicular_body, __origin__);
			}
			//serialise right_arm_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_arm_joint", __origin__);
			{
			    long __ref_m_sub_right_arm_joint = ((IClientComponent)m_sub_right_arm_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_arm_joint, __origin__);
			}
			//serialise right_arm_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_arm_collider", __origin__);
			{
			    long __ref_m_sub_right_arm_collider = ((IClientComponent)m_sub_right_arm_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_arm_collider, __origin__);
			}
			//serialise thoracic_spine_4_joint
			__origin__ += xde_types.xde_string.serialize(dest,"thoracic_spine_4_joint", __origin__);
			{
			    long __ref_m_sub_thoracic_spine_4_joint = ((IClientComponent)m_sub_thoracic_spine_4_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_thoracic_spine_4_joint, __origin__);
			}
			//serialise right_toes_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_toes_body", __origin__);
			{
			    long __ref_m_sub_right_toes_body = ((IClientComponent)m_sub_right_toes_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_toes_body, __origin__);
			}
			//serialise neck_collider
			__origin__ += xde_types.xde_string.serialize(dest,"neck_collider", __origin__);
			{
			    long __ref_m_sub_neck_collider = ((IClientComponent)m_sub_neck_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_neck_collider, __origin__);
			}
			//serialise lumbar_spine_5_collider
			__origin__ += xde_types.xde_string.serialize(dest,"lumbar_spine_5_collider", __origin__);
			{
			    long __ref_m_sub_lumbar_spine_5_collider = ((IClientComponent)m_sub_lumbar_spine_5_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_lumbar_spine_5_collider, __origin__);
			}
			//serialise left_leg_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_leg_joint", __origin__);
			{
			    long __ref_m_sub_left_leg_joint = ((IClientComponent)m_sub_left_leg_joint).getId();
			    // Entry 29, the left leg joint, between the left thigh and left leg bodies.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_leg_joint, __origin__);
			}
			//serialise left_ankle_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_ankle_joint", __origin__);
			{
			    long __ref_m_sub_left_ankle_joint = ((IClientComponent)m_sub_left_ankle_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_ankle_joint, __origin__);
			}
			//serialise right_clavicular_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_clavicular_body", __origin__);
			{
			    long __ref_m_sub_right_clavicular_body = ((IClientComponent)m_sub_right_clavicular_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_clavicular_body, __origin__);
			}
			//serialise head_joint
			__origin__ += xde_types.xde_string.serialize(dest,"head_joint", __origin__);
			{
			    long __ref_m_sub_head_joint = ((IClientComponent)m_sub_head_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_head_joint, __origin__);
			}
			//serialise left_leg_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_leg_collider", __origin__);
			{
			    long __ref_m_sub_left_leg_collider = ((IClientComponent)m_sub_left_leg_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_leg_collider, __origin__);
			}
			//serialise right_leg_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_leg_joint", __origin__);
			{
			    long __ref_m_sub_right_leg_joint = ((IClientComponent)m_sub_right_leg_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_leg_joint, __origin__);
			}
			//serialise left_forearm_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_forearm_joint", __origin__);
			{
			    long __ref_m_sub_left_forearm_joint = ((IClientComponent)m_sub_left_forearm_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_forearm_joint, __origin__);
			}
			//serialise waist_collider
			__origin__ += xde_types.xde_string.serialize(dest,"waist_collider", __origin__);
			{
			    long __ref_m_sub_waist_collider = ((IClientComponent)m_sub_waist_collider).getId();
			    // Entry 36, the waist collider on the root body.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_waist_collider, __origin__);
			}
			//serialise neck_joint
			__origin__ += xde_types.xde_string.serialize(dest,"neck_joint", __origin__);
			{
			    long __ref_m_sub_neck_joint = ((IClientComponent)m_sub_neck_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_neck_joint, __origin__);
			}
			//serialise lumbar_spine_5_body
			__origin__ += xde_types.xde_string.serialize(dest,"lumbar_spine_5_body", __origin__);
			{
			    long __ref_m_sub_lumbar_spine_5_body = ((IClientComponent)m_sub_lumbar_spine_5_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_lumbar_spine_5_body, __origin__);
			}
			//serialise left_leg_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_leg_body", __origin__);
			{
			    long __ref_m_sub_left_leg_body = ((IClientComponent)m_sub_left_leg_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_leg_body, __origin__);
			}
			//serialise left_thigh_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_thigh_body", __origin__);
			{
			    long __ref_m_sub_left_thigh_body = ((IClientComponent)m_sub_left_thigh_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_thigh_body, __origin__);
			}
			//serialise left_hand_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_hand_collider", __origin__);
			{
			    long __ref_m_sub_left_hand_collider = ((IClientComponent)m_sub_left_hand_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_hand_collider, __origin__);
			}
			//serialise waist_body
			__origin__ += xde_types.xde_string.serialize(dest,"waist_body", __origin__);
			{
			    long __ref_m_sub_waist_body = ((IClientComponent)m_sub_waist_body).getId();
			    // Entry 42, the waist body. deserialize reads this slot into m_sub_waist_body_id
			    // by position alone.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_waist_body, __origin__);
			}
			//serialise left_ankle_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_ankle_collider", __origin__);
			{
			    long __ref_m_sub_left_ankle_collider = ((IClientComponent)m_sub_left_ankle_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_ankle_collider, __origin__);
			}
			//serialise right_ankle_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_ankle_joint", __origin__);
			{
			    long __ref_m_sub_right_ankle_joint = ((IClientComponent)m_sub_right_ankle_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_ankle_joint, __origin__);
			}
			//serialise right_leg_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_leg_body", __origin__);
			{
			    long __ref_m_sub_right_leg_body = ((IClientComponent)m_sub_right_leg_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_leg_body, __origin__);
			}
			//serialise head_collider
			__origin__ += xde_types.xde_string.serialize(dest,"head_collider", __origin__);
			{
			    long __ref_m_sub_head_collider = ((IClientComponent)m_sub_head_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_head_collider, __origin__);
			}
			//serialise left_hand_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_hand_body", __origin__);
			{
			    long __ref_m_sub_left_hand_body = ((IClientComponent)m_sub_left_hand_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_hand_body, __origin__);
			}
			//serialise right_clavicular_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_clavicular_collider", __origin__);
			{
			    long __ref_m_sub_right_clavicular_collider = ((IClientComponent)m_sub_right_clavicular_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_clavicular_collider, __origin__);
			}
			//serialise right_forearm_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_forearm_collider", __origin__);
			{
			    long __ref_m_sub_right_forearm_collider = ((IClientComponent)m_sub_right_forearm_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_forearm_collider, __origin__);
			}
			//serialise right_ankle_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_ankle_collider", __origin__);
			{
			    long __ref_m_sub_right_ankle_collider = ((IClientComponent)m_sub_right_ankle_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_ankle_collider, __origin__);
			}
			//serialise right_forearm_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_forearm_joint", __origin__);
			{
			    long __ref_m_sub_right_forearm_joint = ((IClientComponent)m_sub_right_forearm_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_forearm_joint, __origin__);
			}
			//serialise right_toes_joint
			__origin__ += xde_types.xde_string.serialize(dest,"right_toes_joint", __origin__);
			{
			    long __ref_m_sub_right_toes_joint = ((IClientComponent)m_sub_right_toes_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_toes_joint, __origin__);
			}
			//serialise left_thigh_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_thigh_joint", __origin__);
			{
			    long __ref_m_sub_left_thigh_joint = ((IClientComponent)m_sub_left_thigh_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_thigh_joint, __origin__);
			}
			//serialise waist_joint
			__origin__ += xde_types.xde_string.serialize(dest,"waist_joint", __origin__);
			{
			    long __ref_m_sub_waist_joint = ((IClientComponent)m_sub_waist_joint).getId();
			    // Entry 54, the waist FreeJoint, written exactly like the hinge joints.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_waist_joint, __origin__);
			}
			//serialise right_toes_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_toes_collider", __origin__);
			{
			    long __ref_m_sub_right_toes_collider = ((IClientComponent)m_sub_right_toes_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_toes_collider, __origin__);
			}
			//serialise left_clavicular_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_clavicular_joint", __origin__);
			{
			    long __ref_m_sub_left_clavicular_joint = ((IClientComponent)m_sub_left_clavicular_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_clavicular_joint, __origin__);
			}
			//serialise left_thigh_collider
			__origin__ += xde_types.xde_string.serialize(dest,"left_thigh_collider", __origin__);
			{
			    long __ref_m_sub_left_thigh_collider = ((IClientComponent)m_sub_left_thigh_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_thigh_collider, __origin__);
			}
			//serialise left_hand_joint
			__origin__ += xde_types.xde_string.serialize(dest,"left_hand_joint", __origin__);
			{
			    long __ref_m_sub_left_hand_joint = ((IClientComponent)m_sub_left_hand_joint).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_hand_joint, __origin__);
			}
			//serialise head_body
			__origin__ += xde_types.xde_string.serialize(dest,"head_body", __origin__);
			{
			    long __ref_m_sub_head_body = ((IClientComponent)m_sub_head_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_head_body, __origin__);
			}
			//serialise right_leg_collider
			__origin__ += xde_types.xde_string.serialize(dest,"right_leg_collider", __origin__);
			{
			    long __ref_m_sub_right_leg_collider = ((IClientComponent)m_sub_right_leg_collider).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_leg_collider, __origin__);
			}
			//serialise left_arm_body
			__origin__ += xde_types.xde_string.serialize(dest,"left_arm_body", __origin__);
			{
			    long __ref_m_sub_left_arm_body = ((IClientComponent)m_sub_left_arm_body).getId();
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_left_arm_body, __origin__);
			}
			//serialise right_ankle_body
			__origin__ += xde_types.xde_string.serialize(dest,"right_ankle_body", __origin__);
			{
			    long __ref_m_sub_right_ankle_body = ((IClientComponent)m_sub_right_ankle_body).getId();
			    // Entry 62, the last in the sub_components map. Right after it the write position
			    // is at the parameters key, with nothing written in between.
			    __origin__ += xde_types.xde_ref.serialize(dest, __ref_m_sub_right_ankle_body, __origin__);
			}
			/***serialise : parameters ***/
			__origin__ += xde_types.xde_string.serialize(dest,"parameters", __origin__);
			/***start serialising the size of the parameters struct***/
			__origin__ += xsm_headers.serializeMapHeader( dest, 1,__origin__);
			// Key and value must keep this order. deserialize reads the key string first, then the
			// bool.
			__origin__ += xde_types.xde_string.serialize(dest,"useInternalHands", __origin__);
			// Last write. For example, with offset 10 and the position ending at 1206, serialize
			// returns 1196, which must equal size() for the same state.
			__origin__ += xde_types.xde_bool.serialize(dest,p_useInternalHands, __origin__);

			/***origin : compute the size***/
			return __origin__ - offset;
		}

		/// <summary>
		/// Reads a map written by serialize, by position. Key strings are read and discarded, not
		/// matched, and the map-header counts are read but not checked. A map with different order
		/// or counts is therefore misread. The method returns the number of bytes consumed. Object
		/// references are not resolved here; setup_references must run afterwards.
		/// </summary>
		public override int deserialize(byte[] src, int offset)
		{

			/***origin : deserialise the size of the header***/
			int __origin__ = offset;
			/***deserialise the size of the map***/
			int __component_size__ = 0;
			// attribute_name only absorbs top-level keys so the read position advances past them.
			// Its value is never used.
			string attribute_name="";
			// Every header read puts its count into __component_size__, and each later header read
			// overwrites it. After this method it holds only the parameters map's count.
			__origin__ += xsm_headers.deserializeMapHeader(src, __origin__,ref __component_size__);

			/***deserialise attribute : component_data ***/
			__origin__ += xde_types.xde_string.deserialize(src,ref attribute_name, __origin__);
			// The component data is overwritten directly from the buffer.
			__origin__ += xde_types.xde_component_data.deserialize(src,ref m_xsm_component_data, __origin__);

			/***deserialise attribute : parent ***/
			__origin__ += xde_types.xde_string.deserialize(src,ref attribute_name, __origin__);
			// The base class reads its own nested form, and its byte count moves the offset past
			// it.
			__origin__ += base.deserialize(src, __origin__);

			/***deserialise attribute : references ***/
			__origin__ += xde_types.xde_string.deserialize(src,ref attribute_name, __origin__);
			/***start deserialising the size of the references struct***/
			__origin__ += xsm_headers.deserializeMapHeader(src, __origin__,ref __component_size__);

			// references_key only skips the "morphological_parameters" key string. The reference
			// itself goes into the id field.
			string references_key="";
			// The key is read only to move the position past it. Without this read, the ref read
			// would start inside the key bytes.
			__origin__ += xde_types.xde_string.deserialize(src,ref references_key, __origin__);
			// Stores only the id. The morphological_parameters object is looked up in
			// setup_references.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_morphological_parameters_id, __origin__);

			/***end deserialising the size of the references struct***/

			/***deserialise attribute : sub_components ***/
			__origin__ += xde_types.xde_string.deserialize(src,ref attribute_name, __origin__);
			/***start deserialising the size of the sub_components struct***/
			__origin__ += xsm_headers.deserializeMapHeader(src, __origin__,ref __component_size__);

			// The same throwaway key variable is reused for all 63 entries. Each value is then
			// assigned to a fixed id field according to its position.
			string sub_component_key="";
			//deserialise right_thigh_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// The entries must be read in exactly the order serialize writes them. Reordering
			// either side assigns ids to the wrong fields.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_thigh_body_id, __origin__);
			//deserialise right_hand_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 1 lands in the right hand body id. This method fills only id fields; the
			// m_sub_ object fields keep the constructor's objects until setup_references replaces
			// them.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_hand_body_id, __origin__);
			//deserialise right_thigh_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_thigh_joint_id, __origin__);
			//deserialise lumbar_spine_5_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_lumbar_spine_5_joint_id, __origin__);
			//deserialise left_arm_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_arm_joint_id, __origin__);
			//deserialise left_forearm_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_forearm_collider_id, __origin__);
			//deserialise left_ankle_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_ankle_body_id, __origin__);
			//deserialise right_arm_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_arm_body_id, __origin__);
			//deserialise left_clavicular_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_clavicular_collider_id, __origin__);
			//deserialise right_forearm_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_forearm_body_id, __origin__);
			//deserialise right_clavicular_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_clavicular_joint_id, __origin__);
			//deserialise neck_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 11, the neck body id, which setup_references later casts to RigidBody.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_neck_body_id, __origin__);
			//deserialise left_toes_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_toes_body_id, __origin__);
			//deserialise left_toes_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 13, the left toes joint id. setup_references casts it to HingeJoint, so a
			// non-null component the client returns for this id must be of that type.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_toes_joint_id, __origin__);
			//deserialise thoracic_spine_4_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_thoracic_spine_4_collider_id, __origin__);
			//deserialise right_hand_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_hand_collider_id, __origin__);
			//deserialise left_toes_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_toes_collider_id, __origin__);
			//deserialise right_hand_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_hand_joint_id, __origin__);
			//deserialise left_forearm_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_forearm_body_id, __origin__);
			//deserialise right_thigh_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_thigh_collider_id, __origin__);
			//deserialise thoracic_spine_4_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_thoracic_spine_4_body_id, __origin__);
			//deserialise left_arm_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_arm_collider_id, __origin__);
			//deserialise left_clavicular_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_clavicular_body_id, __origin__);
			//deserialise right_arm_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_arm_joint_id, __origin__);
			//deserialise right_arm_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_arm_collider_id, __origin__);
			//deserialise thoracic_spine_4_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 25, the thoracic_spine_4 joint id, later cast to SerialHinge3.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_thoracic_spine_4_joint_id, __origin__);
			//deserialise right_toes_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_toes_body_id, __origin__);
			//deserialise neck_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_neck_collider_id, __origin__);
			//deserialise lumbar_spine_5_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_lumbar_spine_5_collider_id, __origin__);
			//deserialise left_leg_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_leg_joint_id, __origin__);
			//deserialise left_ankle_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_ankle_joint_id, __origin__);
			//deserialise right_clavicular_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_clavicular_body_id, __origin__);
			//deserialise head_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 32, the head joint id, later cast to SerialHinge2.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_head_joint_id, __origin__);
			//deserialise left_leg_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_leg_collider_id, __origin__);
			//deserialise right_leg_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_leg_joint_id, __origin__);
			//deserialise left_forearm_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_forearm_joint_id, __origin__);
			//deserialise waist_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 36, the waist collider id, later cast to Collider.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_waist_collider_id, __origin__);
			//deserialise neck_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_neck_joint_id, __origin__);
			//deserialise lumbar_spine_5_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_lumbar_spine_5_body_id, __origin__);
			//deserialise left_leg_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_leg_body_id, __origin__);
			//deserialise left_thigh_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_thigh_body_id, __origin__);
			//deserialise left_hand_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_hand_collider_id, __origin__);
			//deserialise waist_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 42, the waist body id. The waist body is the root of the tree the constructor
			// built.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_waist_body_id, __origin__);
			//deserialise left_ankle_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_ankle_collider_id, __origin__);
			//deserialise right_ankle_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_ankle_joint_id, __origin__);
			//deserialise right_leg_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_leg_body_id, __origin__);
			//deserialise head_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_head_collider_id, __origin__);
			//deserialise left_hand_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_hand_body_id, __origin__);
			//deserialise right_clavicular_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_clavicular_collider_id, __origin__);
			//deserialise right_forearm_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_forearm_collider_id, __origin__);
			//deserialise right_ankle_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_ankle_collider_id, __origin__);
			//deserialise right_forearm_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_forearm_joint_id, __origin__);
			//deserialise right_toes_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_toes_joint_id, __origin__);
			//deserialise left_thigh_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_thigh_joint_id, __origin__);
			//deserialise waist_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 54, the waist joint id, cast to FreeJoint in setup_references. A non-null
			// component here that is not a FreeJoint makes that cast throw.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_waist_joint_id, __origin__);
			//deserialise right_toes_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_toes_collider_id, __origin__);
			//deserialise left_clavicular_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_clavicular_joint_id, __origin__);
			//deserialise left_thigh_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_thigh_collider_id, __origin__);
			//deserialise left_hand_joint
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_hand_joint_id, __origin__);
			//deserialise head_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_head_body_id, __origin__);
			//deserialise right_leg_collider
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_leg_collider_id, __origin__);
			//deserialise left_arm_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_left_arm_body_id, __origin__);
			//deserialise right_ankle_body
			__origin__ += xde_types.xde_string.deserialize(src,ref sub_component_key, __origin__);
			// Entry 62, the last id. Nothing checks that 63 entries were present; the position
			// simply moves on to the parameters key.
			__origin__ += xde_types.xde_ref.deserialize(src,ref m_sub_right_ankle_body_id, __origin__);

			/***end deserialising the size of the sub_components struct***/

			/***deserialise attribute : parameters ***/
			__origin__ += xde_types.xde_string.deserialize(src,ref attribute_name, __origin__);
			/***start deserialising the size of the parameters struct***/
			__origin__ += xsm_headers.deserializeMapHeader(src, __origin__,ref __component_size__);

			// parameters_key skips the "useInternalHands" key string.
			string parameters_key="";
			// Skips the useInternalHands key so that the bool read starts at the value.
			__origin__ += xde_types.xde_string.deserialize(src,ref parameters_key, __origin__);
			// Overwrites p_useInternalHands directly. For example, starting at offset 10 and
			// ending at 1206 gives 1196 bytes consumed, the same count serialize returned when it
			// wrote this map.
			__origin__ += xde_types.xde_bool.deserialize(src,ref p_useInternalHands, __origin__);

			/***end deserialising the size of the parameters struct***/


			/***origin : compute the size***/
			return __origin__ - offset;

		}

		/// <summary>
		/// Resolves the ids read by deserialize into component objects, and runs the base class's
		/// resolution first. Every sub-component field is replaced by the object the client holds
		/// for the stored id, including the ones the constructor created. The joint and collider
		/// links made in the constructor are not reapplied here. Ids that are still -1 are passed
		/// to getComponent as they are.
		/// </summary>
		public override void setup_references()
		{
			// The base class resolves its own references first, before any field of this class is
			// replaced.
			base.setup_references();
			// The cast throws InvalidCastException if the id names a component of another type.
			morphological_parameters	=	(MorphologicalParameters)m_client.getComponent(m_morphological_parameters_id);
		
		
			// Each cast below must match the type used in the constructor for the same field.
			m_sub_right_thigh_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_thigh_body_id);
			// The right hand body is resolved as RigidBody. getComponent is called once per field
			// in this method, 64 lookups in all counting morphological_parameters.
			m_sub_right_hand_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_hand_body_id);
			m_sub_right_thigh_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_right_thigh_joint_id);
			m_sub_lumbar_spine_5_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_lumbar_spine_5_joint_id);
			m_sub_left_arm_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_left_arm_joint_id);
			m_sub_left_forearm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_forearm_collider_id);
			m_sub_left_ankle_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_ankle_body_id);
			m_sub_right_arm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_arm_body_id);
			m_sub_left_clavicular_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_clavicular_collider_id);
			m_sub_right_forearm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_forearm_body_id);
			m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_clavicular_joint_id);
			m_sub_neck_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_neck_body_id);
			m_sub_left_toes_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_toes_body_id);
			// The left toes joint is resolved as HingeJoint, the type the constructor requested
			// for it.
			m_sub_left_toes_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_left_toes_joint_id);
			m_sub_thoracic_spine_4_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thoracic_spine_4_collider_id);
			m_sub_right_hand_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_hand_collider_id);
			m_sub_left_toes_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_toes_collider_id);
			m_sub_right_hand_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_right_hand_joint_id);
			m_sub_left_forearm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_forearm_body_id);
			m_sub_right_thigh_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_thigh_collider_id);
			m_sub_thoracic_spine_4_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thoracic_spine_4_body_id);
			m_sub_left_arm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_arm_collider_id);
			m_sub_left_clavicular_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_clavicular_body_id);
			m_sub_right_arm_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_right_arm_joint_id);
			m_sub_right_arm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_arm_collider_id);
			m_sub_thoracic_spine_4_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_thoracic_spine_4_joint_id);
			m_sub_right_toes_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_toes_body_id);
			m_sub_neck_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_neck_collider_id);
			m_sub_lumbar_spine_5_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_lumbar_spine_5_collider_id);
			m_sub_left_leg_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_leg_joint_id);
			m_sub_left_ankle_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_ankle_joint_id);
			m_sub_right_clavicular_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_clavicular_body_id);
			m_sub_head_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_head_joint_id);
			m_sub_left_leg_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_leg_collider_id);
			m_sub_right_leg_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_leg_joint_id);
			m_sub_left_forearm_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_forearm_joint_id);
			m_sub_waist_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_waist_collider_id);
			// The neck joint is one of nine SerialHinge3 casts here, matching the nine
			// SerialHinge3 joints the constructor creates.
			m_sub_neck_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_neck_joint_id);
			m_sub_lumbar_spine_5_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_lumbar_spine_5_body_id);
			m_sub_left_leg_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_leg_body_id);
			m_sub_left_thigh_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_thigh_body_id);
			m_sub_left_hand_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_hand_collider_id);
			// The waist body is looked up like any other body; nothing here marks it as the root.
			m_sub_waist_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_waist_body_id);
			m_sub_left_ankle_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_ankle_collider_id);
			m_sub_right_ankle_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_ankle_joint_id);
			m_sub_right_leg_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_leg_body_id);
			m_sub_head_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_head_collider_id);
			m_sub_left_hand_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_hand_body_id);
			m_sub_right_clavicular_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_clavicular_collider_id);
			m_sub_right_forearm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_forearm_collider_id);
			m_sub_right_ankle_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_ankle_collider_id);
			m_sub_right_forearm_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_right_forearm_joint_id);
			// The right toes joint, the second HingeJoint cast.
			m_sub_right_toes_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_right_toes_joint_id);
			m_sub_left_thigh_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_left_thigh_joint_id);
			// The only FreeJoint cast in this method, matching the single FreeJoint the
			// constructor creates.
			m_sub_waist_joint = (xde.client.core.FreeJoint)m_client.getComponent(m_sub_waist_joint_id);
			m_sub_right_toes_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_toes_collider_id);
			m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2)m_client.getComponent(m_sub_left_clavicular_joint_id);
			m_sub_left_thigh_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_left_thigh_collider_id);
			m_sub_left_hand_joint = (xde.client.core.SerialHinge3)m_client.getComponent(m_sub_left_hand_joint_id);
			m_sub_head_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_head_body_id);
			m_sub_right_leg_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_right_leg_collider_id);
			m_sub_left_arm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_left_arm_body_id);
			// Last lookup. After it, every m_sub_ field holds what getComponent returned for its
			// id, and getSubComponents returns those objects.
			m_sub_right_ankle_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_right_ankle_body_id);

		}
		/// <summary>
		/// Reads no state from buffer and reports 0 bytes.
		/// </summary>
		public override int update_state(byte[] buffer, int offset)
		{
			// Returning 0 means a caller that advances an offset by the result stays at the same
			// position.
			return 0;
		}
		/// <summary>
		/// Backing field for Published. It starts false and changes only through the setter.
		/// </summary>
		bool new_published=false;
		/// <summary>
		/// A plain wrapper over new_published. No other member of this class reads or writes it.
		/// </summary>
		public bool Published
		{
			get
			{
				return new_published;
			}
			set
			{
				new_published=value;
			}
		}


		//service FullBody
		 string op_key_updateMorphology;
		
		/// <summary>
		/// Asks the remote simulator to run updateMorphology on this body, keyed by
		/// op_key_updateMorphology. The started and ended callbacks are raised around the call with
		/// the operation name. The remote call's int result is returned unchanged.
		/// </summary>
		public async Task<int> call_updateMorphologyAsync(bool arg_1)
		{
			// The callbacks are invoked without a null check, so both must be set on the client
			// before this is called.
			m_client.onOperationStarted.Invoke("updateMorphology");
			// Passes op_key_updateMorphology and arg_1 to call_operation, with int as the result
			// type and bool as the argument type. Control returns to the caller until the remote
			// call completes.
			int __ret__ = await m_client.XsmClient.call_operation<int,bool>(op_key_updateMorphology,arg_1);
			// Runs only when the awaited call completes without throwing. If call_operation
			// throws, onOperationEnded is not raised and the exception reaches the awaiting
			// caller.
			m_client.onOperationEnded.Invoke("updateMorphology");
				return __ret__;  
		}
	}
}
