/*
 * Builds a client-side humanoid skeleton from 69 sub-components: a rigid body, a joint and a
 * collider for each of 23 body parts, plus three parameters. The constructor asks the client to
 * create every part, then links each joint to a child and a parent body and each collider to a
 * body, forming a tree rooted at the waist. size, serialize and deserialize share one fixed layout
 * of nested maps, in which sub-components travel only as ids. After deserialize, setup_references
 * swaps each field for the client's object with the stored id. call_updateMorphologyAsync forwards
 * an operation to the server under a key built from this component's id.
 */
using almedor;
using almedor.serialization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.client.core;
using xde_types;
using almedor.serialization.msgpack;

namespace xde.client.human
{
    /// <summary>
    /// Client-side skeleton made of 23 rigid bodies, 23 joints and 23 colliders, with each body
    /// part having one of each. It also holds three parameters (arthuman_file, body_mass,
    /// useInternalHands) that are serialized alongside the parts.
    /// </summary>
    public class ARTHumanSkeleton : Humanoid
    {
        /// <summary>
        /// Type string used to identify this component kind; getType returns the same value.
        /// </summary>
        public static string Type
        {
            get
            {
                // The value is a literal, so every read returns an equal string and needs no
                // instance state. That is what lets the static Type and the instance getType
                // agree.
                return "human/ARTHumanSkeleton";
            }
        }

        /// <summary>
        /// Returning the static Type gives code that holds only an instance the same kind string
        /// that code holding only the class reads through ARTHumanSkeleton.Type.
        /// </summary>
        public override string getType()
        {
            return Type;
        }

        /// <summary>
        /// Stores the given reference as this component's component_data, which is written first by
        /// serialize.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            // The stored value is what size measures and serialize writes under the
            // "component_data" key. deserialize overwrites this field with the value read from the
            // buffer, so a value set here lasts only until the next deserialize.
            m_xsm_component_data = data;
        }

        /// <summary>
        /// The three p_ fields start at their type's default and are the values written into, and
        /// read back from, the 3-entry parameters map. size measures p_arthuman_file's current
        /// contents, so any change to it must be made before size is called for the buffer that
        /// serialize will fill.
        /// </summary>
        public string p_arthuman_file = xde_string.default_value();
        /// <summary>
        /// body_mass is written and read as a double under the "body_mass" key. No range check is
        /// made here, so any double, including a negative value or NaN, passes through serialize
        /// and deserialize unchanged.
        /// </summary>
        public double p_body_mass = xde_double.default_value();
        /// <summary>
        /// useInternalHands is the third and last entry of the parameters map. deserialize assigns
        /// it from the third value read, whatever key text comes before it.
        /// </summary>
        public bool p_useInternalHands = xde_bool.default_value();
        /// <summary>
        /// Each sub-component is held as a pair: an object field, set by the constructor and again
        /// by setup_references, and a long _id field, set only by deserialize. Nothing keeps the
        /// two in step. serialize and size use the object's getId(), while setup_references uses
        /// the stored _id.
        /// </summary>
        public RigidBody m_sub_right_thigh_body;
        /// <summary>
        /// The _id fields start at the long default of 0 and get real values only from deserialize.
        /// Calling setup_references before any deserialize passes 0 to every getComponent lookup.
        /// </summary>
        public long m_sub_right_thigh_body_id;
        public RigidBody m_sub_right_hand_body;
        public long m_sub_right_hand_body_id;
        /// <summary>
        /// Joints come in four kinds. SerialHinge3 is used for lumbar_spine_5, lumbar_spine_1,
        /// thoracic_spine_4, thoracic_spine_1, the head, both arms, both hands and both thighs (11
        /// joints). SerialHinge2 is used for both clavicles, the neck, both forearms, both legs and
        /// both ankles (9). The toes use FixedJoint (2) and the waist uses FreeJoint (1).
        /// </summary>
        public SerialHinge3 m_sub_lumbar_spine_5_joint;
        public long m_sub_lumbar_spine_5_joint_id;
        public RigidBody m_sub_left_ankle_body;
        public long m_sub_left_ankle_body_id;
        public RigidBody m_sub_right_arm_body;
        public long m_sub_right_arm_body_id;
        /// <summary>
        /// The left clavicular joint is a SerialHinge2. Its parent is thoracic_spine_1_body and its
        /// child is left_clavicular_body, and left_arm_joint in turn hangs from that child.
        /// </summary>
        public SerialHinge2 m_sub_left_clavicular_joint;
        public long m_sub_left_clavicular_joint_id;
        public SerialHinge3 m_sub_thoracic_spine_1_joint;
        public long m_sub_thoracic_spine_1_joint_id;
        public RigidBody m_sub_left_toes_body;
        public long m_sub_left_toes_body_id;
        /// <summary>
        /// A Collider gets exactly one link, its rigid_body, set in the constructor to the body
        /// with the same part name. Colliders have no parent or child links of their own.
        /// </summary>
        public Collider m_sub_head_collider;
        public long m_sub_head_collider_id;
        public Collider m_sub_right_hand_collider;
        public long m_sub_right_hand_collider_id;
        public SerialHinge3 m_sub_right_hand_joint;
        public long m_sub_right_hand_joint_id;
        public SerialHinge3 m_sub_right_arm_joint;
        public long m_sub_right_arm_joint_id;
        /// <summary>
        /// The neck collider sits on neck_body. That body is the child of the SerialHinge2 neck
        /// joint and the parent of the head joint.
        /// </summary>
        public Collider m_sub_neck_collider;
        public long m_sub_neck_collider_id;
        public SerialHinge3 m_sub_head_joint;
        public long m_sub_head_joint_id;
        public Collider m_sub_left_leg_collider;
        public long m_sub_left_leg_collider_id;
        public SerialHinge2 m_sub_right_leg_joint;
        public long m_sub_right_leg_joint_id;
        public SerialHinge2 m_sub_left_forearm_joint;
        public long m_sub_left_forearm_joint_id;
        public Collider m_sub_lumbar_spine_1_collider;
        public long m_sub_lumbar_spine_1_collider_id;
        public SerialHinge3 m_sub_lumbar_spine_1_joint;
        public long m_sub_lumbar_spine_1_joint_id;
        /// <summary>
        /// The waist collider is attached to waist_body, the body the root FreeJoint moves and the
        /// parent of three other joints.
        /// </summary>
        public Collider m_sub_waist_collider;
        public long m_sub_waist_collider_id;
        public RigidBody m_sub_left_leg_body;
        public long m_sub_left_leg_body_id;
        public RigidBody m_sub_left_thigh_body;
        public long m_sub_left_thigh_body_id;
        public RigidBody m_sub_lumbar_spine_1_body;
        public long m_sub_lumbar_spine_1_body_id;
        public SerialHinge2 m_sub_right_ankle_joint;
        public long m_sub_right_ankle_joint_id;
        public RigidBody m_sub_right_leg_body;
        public long m_sub_right_leg_body_id;
        public Collider m_sub_right_clavicular_collider;
        public long m_sub_right_clavicular_collider_id;
        public Collider m_sub_right_forearm_collider;
        public long m_sub_right_forearm_collider_id;
        public SerialHinge2 m_sub_right_forearm_joint;
        public long m_sub_right_forearm_joint_id;
        /// <summary>
        /// The right toes joint is a FixedJoint, not a hinge. setup_references casts the looked-up
        /// component back to FixedJoint, so the component the client holds under this id must be of
        /// that class.
        /// </summary>
        public FixedJoint m_sub_right_toes_joint;
        public long m_sub_right_toes_joint_id;
        public Collider m_sub_left_thigh_collider;
        public long m_sub_left_thigh_collider_id;
        /// <summary>
        /// head_body is the child of the SerialHinge3 head joint and carries head_collider. It has
        /// no joint below it.
        /// </summary>
        public RigidBody m_sub_head_body;
        public long m_sub_head_body_id;
        public SerialHinge3 m_sub_right_thigh_joint;
        public long m_sub_right_thigh_joint_id;
        public Collider m_sub_left_forearm_collider;
        public long m_sub_left_forearm_collider_id;
        public Collider m_sub_left_arm_collider;
        public long m_sub_left_arm_collider_id;
        public Collider m_sub_left_clavicular_collider;
        public long m_sub_left_clavicular_collider_id;
        public RigidBody m_sub_right_forearm_body;
        public long m_sub_right_forearm_body_id;
        /// <summary>
        /// neck_body is both the child of neck_joint and the parent of head_joint, which makes it
        /// the one link between thoracic_spine_1 and the head.
        /// </summary>
        public RigidBody m_sub_neck_body;
        public long m_sub_neck_body_id;
        public FixedJoint m_sub_left_toes_joint;
        public long m_sub_left_toes_joint_id;
        public Collider m_sub_thoracic_spine_4_collider;
        public long m_sub_thoracic_spine_4_collider_id;
        /// <summary>
        /// waist_body is the body every path in the tree starts from. lumbar_spine_5_joint,
        /// right_thigh_joint and left_thigh_joint all name it as parent, and waist_joint names it
        /// as child.
        /// </summary>
        public RigidBody m_sub_waist_body;
        public long m_sub_waist_body_id;
        public Collider m_sub_left_toes_collider;
        public long m_sub_left_toes_collider_id;
        public SerialHinge3 m_sub_left_arm_joint;
        public long m_sub_left_arm_joint_id;
        public RigidBody m_sub_left_forearm_body;
        public long m_sub_left_forearm_body_id;
        public Collider m_sub_right_thigh_collider;
        public long m_sub_right_thigh_collider_id;
        public RigidBody m_sub_left_clavicular_body;
        public long m_sub_left_clavicular_body_id;
        public Collider m_sub_right_arm_collider;
        public long m_sub_right_arm_collider_id;
        public SerialHinge3 m_sub_thoracic_spine_4_joint;
        public long m_sub_thoracic_spine_4_joint_id;
        public RigidBody m_sub_right_toes_body;
        public long m_sub_right_toes_body_id;
        public Collider m_sub_lumbar_spine_5_collider;
        public long m_sub_lumbar_spine_5_collider_id;
        public SerialHinge2 m_sub_left_leg_joint;
        public long m_sub_left_leg_joint_id;
        public Collider m_sub_thoracic_spine_1_collider;
        public long m_sub_thoracic_spine_1_collider_id;
        /// <summary>
        /// The left ankle joint is a SerialHinge2 between left_leg_body (parent) and
        /// left_ankle_body (child), and left_toes_joint then fixes the toes to that ankle body.
        /// </summary>
        public SerialHinge2 m_sub_left_ankle_joint;
        public long m_sub_left_ankle_joint_id;
        public RigidBody m_sub_right_clavicular_body;
        public long m_sub_right_clavicular_body_id;
        public SerialHinge2 m_sub_right_clavicular_joint;
        public long m_sub_right_clavicular_joint_id;
        public RigidBody m_sub_right_ankle_body;
        public long m_sub_right_ankle_body_id;
        public RigidBody m_sub_thoracic_spine_4_body;
        public long m_sub_thoracic_spine_4_body_id;
        /// <summary>
        /// The neck joint is a SerialHinge2, one of three joints whose parent is
        /// thoracic_spine_1_body.
        /// </summary>
        public SerialHinge2 m_sub_neck_joint;
        public long m_sub_neck_joint_id;
        public RigidBody m_sub_lumbar_spine_5_body;
        public long m_sub_lumbar_spine_5_body_id;
        public Collider m_sub_right_toes_collider;
        public long m_sub_right_toes_collider_id;
        public Collider m_sub_left_hand_collider;
        public long m_sub_left_hand_collider_id;
        public Collider m_sub_left_ankle_collider;
        public long m_sub_left_ankle_collider_id;
        public Collider m_sub_right_leg_collider;
        public long m_sub_right_leg_collider_id;
        public RigidBody m_sub_left_hand_body;
        public long m_sub_left_hand_body_id;
        public Collider m_sub_right_ankle_collider;
        public long m_sub_right_ankle_collider_id;
        /// <summary>
        /// thoracic_spine_1_body is the upper end of the spine chain and the shared parent of
        /// neck_joint and both clavicular joints.
        /// </summary>
        public RigidBody m_sub_thoracic_spine_1_body;
        public long m_sub_thoracic_spine_1_body_id;
        public SerialHinge3 m_sub_left_thigh_joint;
        public long m_sub_left_thigh_joint_id;
        /// <summary>
        /// waist_joint is the only FreeJoint and the only joint that the constructor leaves without
        /// a parent_body.
        /// </summary>
        public FreeJoint m_sub_waist_joint;
        public long m_sub_waist_joint_id;
        public SerialHinge3 m_sub_left_hand_joint;
        public long m_sub_left_hand_joint_id;
        /// <summary>
        /// left_arm_body is the child of left_arm_joint and the parent of left_forearm_joint. It is
        /// also the last entry in every ordered list this class builds.
        /// </summary>
        public RigidBody m_sub_left_arm_body;
        public long m_sub_left_arm_body_id;
        /// <summary>
        /// The operation key is built once in the constructor from this component's id.
        /// </summary>
        private string op_key_updateMorphology;

        /// <summary>
        /// The flag is only read and written through Published; nothing in this class sets it on
        /// its own.
        /// </summary>
        private bool new_published = false;

        #region Constructor_Destructor
        /// <summary>
        /// Creates every sub-component through the client, then wires each joint to its child and
        /// parent bodies, and each collider to its body. Creation must come before the wiring,
        /// since the wiring reads the fields assigned here.
        /// </summary>
        public ARTHumanSkeleton(XdeClient client, long id)
            : base(client, id)
        {
            // Each call passes a "core/..." kind string and casts the result to the matching
            // class. If the client returned an object of another class, the cast would throw
            // InvalidCastException and construction would stop at that line.
            this.m_sub_right_thigh_body = (RigidBody)client.CreateComponent("core/RigidBody");
            // These creation calls follow the field declaration order, which is also the order of
            // getSubComponents. The wiring below does not depend on this order, because every
            // field is assigned before any link is made.
            this.m_sub_right_hand_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_lumbar_spine_5_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_left_ankle_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_arm_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_left_clavicular_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_thoracic_spine_1_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_left_toes_body = (RigidBody)client.CreateComponent("core/RigidBody");
            // Colliders are created here but get their body only in the wiring step, once every
            // body field has been filled.
            this.m_sub_head_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_right_hand_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_right_hand_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_right_arm_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_neck_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_head_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_left_leg_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_right_leg_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_left_forearm_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_lumbar_spine_1_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_lumbar_spine_1_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_waist_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_leg_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_left_thigh_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_lumbar_spine_1_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_ankle_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_right_leg_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_clavicular_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_right_forearm_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_right_forearm_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            // The two toe joints are created as FixedJoint, the only fixed joints in the skeleton.
            this.m_sub_right_toes_joint = (FixedJoint)client.CreateComponent("core/FixedJoint");
            this.m_sub_left_thigh_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_head_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_thigh_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_left_forearm_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_arm_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_clavicular_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_right_forearm_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_neck_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_left_toes_joint = (FixedJoint)client.CreateComponent("core/FixedJoint");
            this.m_sub_thoracic_spine_4_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_waist_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_left_toes_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_arm_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_left_forearm_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_thigh_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_clavicular_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_arm_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_thoracic_spine_4_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_right_toes_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_lumbar_spine_5_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_leg_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_thoracic_spine_1_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_ankle_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_right_clavicular_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_clavicular_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_right_ankle_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_thoracic_spine_4_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_neck_joint = (SerialHinge2)client.CreateComponent("core/SerialHinge2");
            this.m_sub_lumbar_spine_5_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_toes_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_hand_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_ankle_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_right_leg_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_left_hand_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_right_ankle_collider = (Collider)client.CreateComponent("core/Collider");
            this.m_sub_thoracic_spine_1_body = (RigidBody)client.CreateComponent("core/RigidBody");
            this.m_sub_left_thigh_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            // The waist joint is a FreeJoint and the root of the tree. It is given a child body
            // but no parent body, while every other joint gets both.
            this.m_sub_waist_joint = (FreeJoint)client.CreateComponent("core/FreeJoint");
            this.m_sub_left_hand_joint = (SerialHinge3)client.CreateComponent("core/SerialHinge3");
            this.m_sub_left_arm_body = (RigidBody)client.CreateComponent("core/RigidBody");
            // The joints form a tree rooted at the waist. One branch runs from the waist up
            // through lumbar_spine_5, lumbar_spine_1, thoracic_spine_4 and thoracic_spine_1. From
            // thoracic_spine_1 the tree branches to the neck and head and to each clavicle, arm,
            // forearm and hand. From the waist it also branches to each thigh, leg, ankle and
            // toes.
            this.m_sub_lumbar_spine_5_joint.child_body = this.m_sub_lumbar_spine_5_body;
            // lumbar_spine_5 is the first spine link above the waist. Its parent is the waist
            // body, the same parent both thigh joints use, so three joints hang directly from
            // waist_body.
            this.m_sub_lumbar_spine_5_joint.parent_body = this.m_sub_waist_body;
            this.m_sub_left_clavicular_joint.child_body = this.m_sub_left_clavicular_body;
            // The left clavicular, right clavicular and neck joints all take thoracic_spine_1_body
            // as parent, so it is the branch point for the whole upper body.
            this.m_sub_left_clavicular_joint.parent_body = this.m_sub_thoracic_spine_1_body;
            this.m_sub_thoracic_spine_1_joint.child_body = this.m_sub_thoracic_spine_1_body;
            // Each joint's child body is the body with the joint's own part name, and its parent
            // is the adjacent body one step closer to the waist. A new part must point both ends
            // at bodies created above.
            this.m_sub_thoracic_spine_1_joint.parent_body = this.m_sub_thoracic_spine_4_body;
            // Each collider's rigid_body is the body with the same part name, so the 23 colliders
            // map one to one onto the 23 bodies.
            this.m_sub_head_collider.rigid_body = this.m_sub_head_body;
            this.m_sub_right_hand_collider.rigid_body = this.m_sub_right_hand_body;
            this.m_sub_right_hand_joint.child_body = this.m_sub_right_hand_body;
            // The hand joint hangs from the forearm body. On each side the arm chain runs
            // clavicular, arm, forearm, hand, and each joint's parent is the previous part's body.
            this.m_sub_right_hand_joint.parent_body = this.m_sub_right_forearm_body;
            this.m_sub_right_arm_joint.child_body = this.m_sub_right_arm_body;
            this.m_sub_right_arm_joint.parent_body = this.m_sub_right_clavicular_body;
            this.m_sub_neck_collider.rigid_body = this.m_sub_neck_body;
            this.m_sub_head_joint.child_body = this.m_sub_head_body;
            // The head joint's parent is neck_body, not thoracic_spine_1_body, so the head sits
            // one joint beyond the neck.
            this.m_sub_head_joint.parent_body = this.m_sub_neck_body;
            this.m_sub_left_leg_collider.rigid_body = this.m_sub_left_leg_body;
            this.m_sub_right_leg_joint.child_body = this.m_sub_right_leg_body;
            // Leg joints take the thigh body as parent and ankle joints take the leg body. Each
            // lower limb therefore chains waist, thigh, leg, ankle and toes.
            this.m_sub_right_leg_joint.parent_body = this.m_sub_right_thigh_body;
            this.m_sub_left_forearm_joint.child_body = this.m_sub_left_forearm_body;
            this.m_sub_left_forearm_joint.parent_body = this.m_sub_left_arm_body;
            this.m_sub_lumbar_spine_1_collider.rigid_body = this.m_sub_lumbar_spine_1_body;
            this.m_sub_lumbar_spine_1_joint.child_body = this.m_sub_lumbar_spine_1_body;
            // lumbar_spine_1's parent is lumbar_spine_5_body, not the waist, which keeps the spine
            // a single chain rather than a fan from the waist.
            this.m_sub_lumbar_spine_1_joint.parent_body = this.m_sub_lumbar_spine_5_body;
            this.m_sub_waist_collider.rigid_body = this.m_sub_waist_body;
            this.m_sub_right_ankle_joint.child_body = this.m_sub_right_ankle_body;
            this.m_sub_right_ankle_joint.parent_body = this.m_sub_right_leg_body;
            this.m_sub_right_clavicular_collider.rigid_body = this.m_sub_right_clavicular_body;
            this.m_sub_right_forearm_collider.rigid_body = this.m_sub_right_forearm_body;
            this.m_sub_right_forearm_joint.child_body = this.m_sub_right_forearm_body;
            this.m_sub_right_forearm_joint.parent_body = this.m_sub_right_arm_body;
            // The toes attach to the ankles through FixedJoints, so they have no degrees of
            // freedom of their own relative to the ankle.
            this.m_sub_right_toes_joint.child_body = this.m_sub_right_toes_body;
            this.m_sub_right_toes_joint.parent_body = this.m_sub_right_ankle_body;
            this.m_sub_left_thigh_collider.rigid_body = this.m_sub_left_thigh_body;
            this.m_sub_right_thigh_joint.child_body = this.m_sub_right_thigh_body;
            // The right thigh attaches straight to the waist body, with no spine segment between
            // them.
            this.m_sub_right_thigh_joint.parent_body = this.m_sub_waist_body;
            this.m_sub_left_forearm_collider.rigid_body = this.m_sub_left_forearm_body;
            this.m_sub_left_arm_collider.rigid_body = this.m_sub_left_arm_body;
            this.m_sub_left_clavicular_collider.rigid_body = this.m_sub_left_clavicular_body;
            this.m_sub_left_toes_joint.child_body = this.m_sub_left_toes_body;
            this.m_sub_left_toes_joint.parent_body = this.m_sub_left_ankle_body;
            this.m_sub_thoracic_spine_4_collider.rigid_body = this.m_sub_thoracic_spine_4_body;
            this.m_sub_left_toes_collider.rigid_body = this.m_sub_left_toes_body;
            this.m_sub_left_arm_joint.child_body = this.m_sub_left_arm_body;
            // left_arm's parent is left_clavicular_body, mirroring the right side, where right_arm
            // hangs from right_clavicular_body.
            this.m_sub_left_arm_joint.parent_body = this.m_sub_left_clavicular_body;
            this.m_sub_right_thigh_collider.rigid_body = this.m_sub_right_thigh_body;
            this.m_sub_right_arm_collider.rigid_body = this.m_sub_right_arm_body;
            this.m_sub_thoracic_spine_4_joint.child_body = this.m_sub_thoracic_spine_4_body;
            // thoracic_spine_4 takes lumbar_spine_1_body as parent, continuing the spine chain
            // upward.
            this.m_sub_thoracic_spine_4_joint.parent_body = this.m_sub_lumbar_spine_1_body;
            this.m_sub_lumbar_spine_5_collider.rigid_body = this.m_sub_lumbar_spine_5_body;
            this.m_sub_left_leg_joint.child_body = this.m_sub_left_leg_body;
            this.m_sub_left_leg_joint.parent_body = this.m_sub_left_thigh_body;
            this.m_sub_thoracic_spine_1_collider.rigid_body = this.m_sub_thoracic_spine_1_body;
            this.m_sub_left_ankle_joint.child_body = this.m_sub_left_ankle_body;
            this.m_sub_left_ankle_joint.parent_body = this.m_sub_left_leg_body;
            this.m_sub_right_clavicular_joint.child_body = this.m_sub_right_clavicular_body;
            this.m_sub_right_clavicular_joint.parent_body = this.m_sub_thoracic_spine_1_body;
            this.m_sub_neck_joint.child_body = this.m_sub_neck_body;
            this.m_sub_neck_joint.parent_body = this.m_sub_thoracic_spine_1_body;
            this.m_sub_right_toes_collider.rigid_body = this.m_sub_right_toes_body;
            this.m_sub_left_hand_collider.rigid_body = this.m_sub_left_hand_body;
            this.m_sub_left_ankle_collider.rigid_body = this.m_sub_left_ankle_body;
            this.m_sub_right_leg_collider.rigid_body = this.m_sub_right_leg_body;
            this.m_sub_right_ankle_collider.rigid_body = this.m_sub_right_ankle_body;
            this.m_sub_left_thigh_joint.child_body = this.m_sub_left_thigh_body;
            this.m_sub_left_thigh_joint.parent_body = this.m_sub_waist_body;
            // Only child_body is set on the waist joint. Its parent_body keeps whatever value the
            // FreeJoint object had after CreateComponent.
            this.m_sub_waist_joint.child_body = this.m_sub_waist_body;
            this.m_sub_left_hand_joint.child_body = this.m_sub_left_hand_body;
            // This is the last link. At this point all 22 non-root joints name both a child and a
            // parent body, and all 23 colliders name a body.
            this.m_sub_left_hand_joint.parent_body = this.m_sub_left_forearm_body;
            // Built after base construction so that getId() returns this component's id. The key
            // has the form "xsm.human.ARTHumanSkeleton.<id>.operation.updateMorphology".
            this.op_key_updateMorphology = "xsm.human.ARTHumanSkeleton." + getId() + ".operation.updateMorphology";
        }
        #endregion

        /// <summary>
        /// The order of this list matches getSubComponentsEntities entry for entry, so the two
        /// lists are paired by index. Both hold 69 entries, the same order used in size, serialize
        /// and deserialize.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            // A new list is built on each call, so a caller can add or remove entries without
            // touching the skeleton's fields. The entries are the current field objects, though,
            // so a list taken before setup_references still holds the constructor's instances.
            return new List<IClientComponent>{
            m_sub_right_thigh_body,
            m_sub_right_hand_body,
            m_sub_lumbar_spine_5_joint,
            m_sub_left_ankle_body,
            m_sub_right_arm_body,
            m_sub_left_clavicular_joint,
            m_sub_thoracic_spine_1_joint,
            m_sub_left_toes_body,
            m_sub_head_collider,
            m_sub_right_hand_collider,
            m_sub_right_hand_joint,
            m_sub_right_arm_joint,
            m_sub_neck_collider,
            m_sub_head_joint,
            m_sub_left_leg_collider,
            m_sub_right_leg_joint,
            m_sub_left_forearm_joint,
            m_sub_lumbar_spine_1_collider,
            m_sub_lumbar_spine_1_joint,
            m_sub_waist_collider,
            m_sub_left_leg_body,
            m_sub_left_thigh_body,
            m_sub_lumbar_spine_1_body,
            m_sub_right_ankle_joint,
            m_sub_right_leg_body,
            m_sub_right_clavicular_collider,
            m_sub_right_forearm_collider,
            m_sub_right_forearm_joint,
            m_sub_right_toes_joint,
            m_sub_left_thigh_collider,
            m_sub_head_body,
            m_sub_right_thigh_joint,
            m_sub_left_forearm_collider,
            m_sub_left_arm_collider,
            m_sub_left_clavicular_collider,
            m_sub_right_forearm_body,
            m_sub_neck_body,
            m_sub_left_toes_joint,
            m_sub_thoracic_spine_4_collider,
            m_sub_waist_body,
            m_sub_left_toes_collider,
            m_sub_left_arm_joint,
            m_sub_left_forearm_body,
            m_sub_right_thigh_collider,
            m_sub_left_clavicular_body,
            m_sub_right_arm_collider,
            m_sub_thoracic_spine_4_joint,
            m_sub_right_toes_body,
            m_sub_lumbar_spine_5_collider,
            m_sub_left_leg_joint,
            m_sub_thoracic_spine_1_collider,
            m_sub_left_ankle_joint,
            m_sub_right_clavicular_body,
            m_sub_right_clavicular_joint,
            m_sub_right_ankle_body,
            m_sub_thoracic_spine_4_body,
            m_sub_neck_joint,
            m_sub_lumbar_spine_5_body,
            m_sub_right_toes_collider,
            m_sub_left_hand_collider,
            m_sub_left_ankle_collider,
            m_sub_right_leg_collider,
            m_sub_left_hand_body,
            m_sub_right_ankle_collider,
            m_sub_thoracic_spine_1_body,
            m_sub_left_thigh_joint,
            m_sub_waist_joint,
            m_sub_left_hand_joint,
            m_sub_left_arm_body};
        }

        /// <summary>
        /// Gives the body-part name of each sub-component, paired by index with getSubComponents.
        /// Names repeat because a part's body, joint and collider share one name. For example,
        /// index 9 (right_hand_collider) and index 10 (right_hand_joint) are both "right_hand".
        /// </summary>
        public override List<string> getSubComponentsEntities()
        {
            // This is also a fresh list per call. Each of the 23 names appears exactly three
            // times. If a sub-component is added or removed, a name must be added or removed at
            // the same index here, or every later name is paired with the wrong component.
            return new List<string>{
            "right_thigh",
            "right_hand",
            "lumbar_spine_5",
            "left_ankle",
            "right_arm",
            "left_clavicular",
            "thoracic_spine_1",
            "left_toes",
            "head",
            "right_hand",
            "right_hand",
            "right_arm",
            "neck",
            "head",
            "left_leg",
            "right_leg",
            "left_forearm",
            "lumbar_spine_1",
            "lumbar_spine_1",
            "waist",
            "left_leg",
            "left_thigh",
            "lumbar_spine_1",
            "right_ankle",
            "right_leg",
            "right_clavicular",
            "right_forearm",
            "right_forearm",
            "right_toes",
            "left_thigh",
            "head",
            "right_thigh",
            "left_forearm",
            "left_arm",
            "left_clavicular",
            "right_forearm",
            "neck",
            "left_toes",
            "thoracic_spine_4",
            "waist",
            "left_toes",
            "left_arm",
            "left_forearm",
            "right_thigh",
            "left_clavicular",
            "right_arm",
            "thoracic_spine_4",
            "right_toes",
            "lumbar_spine_5",
            "left_leg",
            "thoracic_spine_1",
            "left_ankle",
            "right_clavicular",
            "right_clavicular",
            "right_ankle",
            "thoracic_spine_4",
            "neck",
            "lumbar_spine_5",
            "right_toes",
            "left_hand",
            "left_ankle",
            "right_leg",
            "left_hand",
            "right_ankle",
            "thoracic_spine_1",
            "left_thigh",
            "waist",
            "left_hand",
            "left_arm"};
        }

        #region Serialization
        /// <summary>
        /// Computes the exact byte count that serialize writes, so a caller can size the buffer.
        /// Every header count, key and value here must mirror serialize one for one, or the buffer
        /// will be too small or leave trailing bytes.
        /// </summary>
        public override int size()
        {
            // The total is a sum of independent pieces: each map header, plus each key's size plus
            // its value's size. The order of additions does not change the result, but keeping it
            // aligned with serialize makes a mismatch easy to spot.
            int total_size = 0;
            // size of the map header
            total_size += xsm_headers.headerSize3(5);
            {
                // The key is copied into a local because xde_string.size takes its argument by
                // ref, and C# does not allow a string literal to be passed by ref.
                string k = "component_data";
                // The component_data size depends on the value currently stored by
                // FillComponentData or deserialize, so it is recomputed on every call.
                total_size += xde_string.size(ref k) + xde_component_data.size(ref m_xsm_component_data);
            }
            {
                string k = "parent";
                // base.size() must describe the same bytes that base.serialize writes at the
                // "parent" slot.
                total_size += xde_string.size(ref k) + base.size();
            }
            {
                string k = "references";
                // Only the key is counted here; its value is the empty map header that follows.
                total_size += xde_string.size(ref k);
            }
            // size of the map header
            total_size += xsm_headers.headerSize3(0);
            {
                // The value of sub_components is the 69-entry map whose header is counted next,
                // followed by 69 key and ref pairs.
                string k = "sub_components";
                total_size += xde_string.size(ref k);
            }
            // size of the map header
            total_size += xsm_headers.headerSize3(69);
            {
                // Keys in this map are the field names without the m_sub_ prefix. serialize must
                // write the very same strings, since a different spelling changes the byte count.
                string k = "right_thigh_body";
                // The size of a ref can depend on the id value, so the current id is measured
                // rather than a constant being assumed.
                long id = m_sub_right_thigh_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                // Every entry follows the same pattern, so the map body is 69 key sizes plus 69
                // ref sizes. For example, if each key took 20 bytes and each ref 9, the body would
                // add 69 × 29 = 2001 bytes.
                string k = "right_hand_body";
                long id = m_sub_right_hand_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "lumbar_spine_5_joint";
                long id = m_sub_lumbar_spine_5_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_ankle_body";
                long id = m_sub_left_ankle_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_arm_body";
                long id = m_sub_right_arm_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_clavicular_joint";
                long id = m_sub_left_clavicular_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "thoracic_spine_1_joint";
                long id = m_sub_thoracic_spine_1_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_toes_body";
                long id = m_sub_left_toes_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "head_collider";
                long id = m_sub_head_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_hand_collider";
                long id = m_sub_right_hand_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                // The joint, body and collider of one part are three separate entries with three
                // separate ids. Only the key text tells them apart.
                string k = "right_hand_joint";
                long id = m_sub_right_hand_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_arm_joint";
                long id = m_sub_right_arm_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "neck_collider";
                long id = m_sub_neck_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "head_joint";
                long id = m_sub_head_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_leg_collider";
                long id = m_sub_left_leg_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_leg_joint";
                long id = m_sub_right_leg_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_forearm_joint";
                long id = m_sub_left_forearm_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "lumbar_spine_1_collider";
                long id = m_sub_lumbar_spine_1_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "lumbar_spine_1_joint";
                long id = m_sub_lumbar_spine_1_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "waist_collider";
                long id = m_sub_waist_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_leg_body";
                long id = m_sub_left_leg_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_thigh_body";
                long id = m_sub_left_thigh_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "lumbar_spine_1_body";
                long id = m_sub_lumbar_spine_1_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_ankle_joint";
                long id = m_sub_right_ankle_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_leg_body";
                long id = m_sub_right_leg_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_clavicular_collider";
                long id = m_sub_right_clavicular_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_forearm_collider";
                long id = m_sub_right_forearm_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_forearm_joint";
                long id = m_sub_right_forearm_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                // The FixedJoint entries are measured exactly like the hinges. The layout records
                // only the id, not the joint kind.
                string k = "right_toes_joint";
                long id = m_sub_right_toes_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_thigh_collider";
                long id = m_sub_left_thigh_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "head_body";
                long id = m_sub_head_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_thigh_joint";
                long id = m_sub_right_thigh_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_forearm_collider";
                long id = m_sub_left_forearm_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_arm_collider";
                long id = m_sub_left_arm_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_clavicular_collider";
                long id = m_sub_left_clavicular_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_forearm_body";
                long id = m_sub_right_forearm_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "neck_body";
                long id = m_sub_neck_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_toes_joint";
                long id = m_sub_left_toes_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "thoracic_spine_4_collider";
                long id = m_sub_thoracic_spine_4_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                // waist_body is measured like any other body. Its role as the tree's root leaves
                // no mark in the serialized form.
                string k = "waist_body";
                long id = m_sub_waist_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_toes_collider";
                long id = m_sub_left_toes_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_arm_joint";
                long id = m_sub_left_arm_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_forearm_body";
                long id = m_sub_left_forearm_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_thigh_collider";
                long id = m_sub_right_thigh_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_clavicular_body";
                long id = m_sub_left_clavicular_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_arm_collider";
                long id = m_sub_right_arm_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "thoracic_spine_4_joint";
                long id = m_sub_thoracic_spine_4_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_toes_body";
                long id = m_sub_right_toes_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "lumbar_spine_5_collider";
                long id = m_sub_lumbar_spine_5_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_leg_joint";
                long id = m_sub_left_leg_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "thoracic_spine_1_collider";
                long id = m_sub_thoracic_spine_1_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_ankle_joint";
                long id = m_sub_left_ankle_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_clavicular_body";
                long id = m_sub_right_clavicular_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_clavicular_joint";
                long id = m_sub_right_clavicular_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_ankle_body";
                long id = m_sub_right_ankle_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "thoracic_spine_4_body";
                long id = m_sub_thoracic_spine_4_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "neck_joint";
                long id = m_sub_neck_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "lumbar_spine_5_body";
                long id = m_sub_lumbar_spine_5_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_toes_collider";
                long id = m_sub_right_toes_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_hand_collider";
                long id = m_sub_left_hand_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_ankle_collider";
                long id = m_sub_left_ankle_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_leg_collider";
                long id = m_sub_right_leg_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_hand_body";
                long id = m_sub_left_hand_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "right_ankle_collider";
                long id = m_sub_right_ankle_collider.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "thoracic_spine_1_body";
                long id = m_sub_thoracic_spine_1_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_thigh_joint";
                long id = m_sub_left_thigh_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                // The root FreeJoint is measured like every other entry. Nothing in the layout
                // marks it as the root.
                string k = "waist_joint";
                long id = m_sub_waist_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                string k = "left_hand_joint";
                long id = m_sub_left_hand_joint.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                // This is the 69th and last sub-component block. The number of blocks here must
                // equal the 69 passed to headerSize3, or the header count and the entries
                // disagree.
                string k = "left_arm_body";
                long id = m_sub_left_arm_body.getId();
                total_size += xde_string.size(ref k) + xde_ref.size(ref id);
            }
            {
                // The value of this key is the 3-entry parameters map, whose header is counted
                // right after.
                string k = "parameters";
                total_size += xde_string.size(ref k);
            }
            // size of the map header
            total_size += xsm_headers.headerSize3(3);
            {
                string k = "arthuman_file";
                // The string's size depends on its current contents, so size() must be called
                // again after p_arthuman_file changes.
                total_size += xde_string.size(ref k) + xde_string.size(ref p_arthuman_file);
            }
            {
                // A double's size is taken from the current value through the same ref pattern, so
                // both the key local and the field are passed by ref.
                string k = "body_mass";
                total_size += xde_string.size(ref k) + xde_double.size(ref p_body_mass);
            }
            {
                // "useInternalHands" is camel case, unlike the other keys. serialize must write
                // the identical string for the two byte counts to agree.
                string k = "useInternalHands";
                total_size += xde_string.size(ref k) + xde_bool.size(ref p_useInternalHands);
            }
            // The result is a byte count only and does not include any offset. serialize returns
            // the same count as long as the two stay in step.
            return total_size;
        }

        /// <summary>
        /// Writes the component as nested maps: component_data, parent, an empty references map, a
        /// 69-entry sub_components map from name to id, and a 3-entry parameters map. The dest
        /// buffer must hold at least size() bytes starting at offset.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            // total_size is used as the write cursor, starting at offset. It is not a length until
            // offset is subtracted at the end.
            int total_size = offset;
            // The top-level map declares 5 entries, written in this order: component_data, parent,
            // references, sub_components and parameters.
            total_size += xsm_headers.serializeMapHeader(dest, 5, total_size);
            // Unlike in size, the literals are passed directly here, because serialize takes the
            // string by value. Each call returns the bytes it wrote, and adding that to the cursor
            // makes the next write start right after it.
            total_size += xde_string.serialize(dest, "component_data", total_size);
            // This writes whatever component_data is stored now, so it must be the same value that
            // size measured.
            total_size += xde_component_data.serialize(dest, this.m_xsm_component_data, total_size);
            // The parent key comes before base.serialize, so the base class's bytes form this
            // entry's value.
            total_size += xde_string.serialize(dest, "parent", total_size);
            // The base class writes its own nested data as the value of the "parent" entry.
            total_size += base.serialize(dest, total_size);
            total_size += xde_string.serialize(dest, "references", total_size);
            // References is always written as an empty map.
            total_size += xsm_headers.serializeMapHeader(dest, 0, total_size);
            // The value of this key is the 69-entry map that follows. Its entries must come in the
            // order deserialize reads them.
            total_size += xde_string.serialize(dest, "sub_components", total_size);
            // The key names written here are not read back by deserialize; only their order
            // matters there.
            total_size += xsm_headers.serializeMapHeader(dest, 69, total_size);
            // The key strings match size byte for byte. A different spelling here would move every
            // later write away from where size planned it.
            total_size += xde_string.serialize(dest, "right_thigh_body", total_size);
            // Sub-components are written as ids only. A reader needs setup_references to recover
            // the objects.
            total_size += xde_ref.serialize(dest, this.m_sub_right_thigh_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_hand_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_hand_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "lumbar_spine_5_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_lumbar_spine_5_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_ankle_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_ankle_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_arm_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_arm_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_clavicular_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_clavicular_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "thoracic_spine_1_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_thoracic_spine_1_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_toes_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_toes_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "head_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_head_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_hand_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_hand_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_hand_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_hand_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_arm_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_arm_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "neck_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_neck_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "head_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_head_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_leg_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_leg_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_leg_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_leg_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_forearm_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_forearm_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "lumbar_spine_1_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_lumbar_spine_1_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "lumbar_spine_1_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_lumbar_spine_1_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "waist_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_waist_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_leg_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_leg_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_thigh_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_thigh_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "lumbar_spine_1_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_lumbar_spine_1_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_ankle_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_ankle_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_leg_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_leg_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_clavicular_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_clavicular_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_forearm_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_forearm_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_forearm_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_forearm_joint.getId(), total_size);
            // The FixedJoint ids are written with the same xde_ref call as every other entry, so
            // the reader cannot tell joint kinds apart from the bytes.
            total_size += xde_string.serialize(dest, "right_toes_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_toes_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_thigh_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_thigh_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "head_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_head_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_thigh_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_thigh_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_forearm_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_forearm_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_arm_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_arm_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_clavicular_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_clavicular_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_forearm_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_forearm_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "neck_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_neck_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_toes_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_toes_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "thoracic_spine_4_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_thoracic_spine_4_collider.getId(), total_size);
            // The id written is the current waist_body object's getId(). After setup_references
            // this is the client's object, not the constructor's.
            total_size += xde_string.serialize(dest, "waist_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_waist_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_toes_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_toes_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_arm_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_arm_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_forearm_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_forearm_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_thigh_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_thigh_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_clavicular_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_clavicular_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_arm_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_arm_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "thoracic_spine_4_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_thoracic_spine_4_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_toes_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_toes_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "lumbar_spine_5_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_lumbar_spine_5_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_leg_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_leg_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "thoracic_spine_1_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_thoracic_spine_1_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_ankle_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_ankle_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_clavicular_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_clavicular_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_clavicular_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_clavicular_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_ankle_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_ankle_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "thoracic_spine_4_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_thoracic_spine_4_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "neck_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_neck_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "lumbar_spine_5_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_lumbar_spine_5_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_toes_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_toes_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_hand_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_hand_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_ankle_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_ankle_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_leg_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_leg_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_hand_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_hand_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "right_ankle_collider", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_right_ankle_collider.getId(), total_size);
            total_size += xde_string.serialize(dest, "thoracic_spine_1_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_thoracic_spine_1_body.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_thigh_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_thigh_joint.getId(), total_size);
            // The root FreeJoint's id is written like the rest. Only its position among the
            // entries identifies it to deserialize.
            total_size += xde_string.serialize(dest, "waist_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_waist_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_hand_joint", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_hand_joint.getId(), total_size);
            total_size += xde_string.serialize(dest, "left_arm_body", total_size);
            total_size += xde_ref.serialize(dest, this.m_sub_left_arm_body.getId(), total_size);
            // After the last sub-component entry comes the parameters key, then its own map
            // header.
            total_size += xde_string.serialize(dest, "parameters", total_size);
            // The parameter count here must stay in step with the 3 used in size() and with the
            // three reads in deserialize.
            total_size += xsm_headers.serializeMapHeader(dest, 3, total_size);
            total_size += xde_string.serialize(dest, "arthuman_file", total_size);
            // p_arthuman_file is written as it stands now. It must be the same string size
            // measured, or the write overruns or falls short of the space that was planned.
            total_size += xde_string.serialize(dest, this.p_arthuman_file, total_size);
            total_size += xde_string.serialize(dest, "body_mass", total_size);
            // The double goes through xde_double.serialize, matching the xde_double.size call used
            // to plan its space.
            total_size += xde_double.serialize(dest, this.p_body_mass, total_size);
            total_size += xde_string.serialize(dest, "useInternalHands", total_size);
            // This bool is the final value written, so the cursor after this line marks the end of
            // the component's bytes.
            total_size += xde_bool.serialize(dest, this.p_useInternalHands, total_size);
            // Returns the number of bytes written. For example, with offset 10 and a final cursor
            // of 410, this returns 400.
            return total_size - offset;
        }

        /// <summary>
        /// Reads the layout written by serialize strictly by position. Map sizes and key strings
        /// are read into locals and never checked, so entries must arrive in exactly the order
        /// serialize writes them. A reordered, missing or extra entry shifts every later read.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            // total_size is the read cursor. It starts at offset and is advanced by each call's
            // returned byte count.
            int total_size = offset;
            // map_size and key receive the values read but are never compared with the expected
            // counts or names.
            int map_size = 0;
            string key = "";
            // This first header is the top-level map of 5 entries. Its count lands in map_size and
            // is overwritten by each later header without being used.
            total_size += xsm_headers.deserializeMapHeader(src, total_size, ref map_size);
            // The key strings are consumed only to advance the offset; their text is discarded.
            total_size += xde_string.deserialize(src, ref key, total_size);
            // component_data is read into the same field FillComponentData sets, replacing any
            // value given earlier.
            total_size += xde_component_data.deserialize(src, ref this.m_xsm_component_data, total_size);
            // This reads the "parent" key. The base class's data follows it directly.
            total_size += xde_string.deserialize(src, ref key, total_size);
            // base.deserialize must consume exactly the bytes base.serialize wrote, or every later
            // read in this method starts at the wrong byte.
            total_size += base.deserialize(src, total_size);
            // This reads the "references" key. Its empty map header is read next.
            total_size += xde_string.deserialize(src, ref key, total_size);
            // This reads the empty "references" map, whose entry count is 0.
            total_size += xsm_headers.deserializeMapHeader(src, total_size, ref map_size);
            // This reads the "sub_components" key.
            total_size += xde_string.deserialize(src, ref key, total_size);
            // This reads the 69-entry "sub_components" map. The 69 id reads below follow the same
            // order as serialize and getSubComponents.
            total_size += xsm_headers.deserializeMapHeader(src, total_size, ref map_size);
            // Each sub-component name is read into this one local and overwritten. Only the ids
            // are kept, which setup_references later turns back into objects.
            string subclient_name = "";
            // The first of 69 name reads. Each name is skipped over, and only the id that follows
            // it is stored.
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            // Only the *_id fields are set here. The component fields still hold the objects built
            // by the constructor until setup_references replaces them.
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_thigh_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            // Ids are assigned by position, so the second id always lands in
            // m_sub_right_hand_body_id, whatever name came before it in the buffer.
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_hand_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_lumbar_spine_5_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_ankle_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_arm_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_clavicular_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_thoracic_spine_1_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_toes_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_head_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_hand_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_hand_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_arm_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_neck_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_head_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_leg_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_leg_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_forearm_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_lumbar_spine_1_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_lumbar_spine_1_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_waist_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_leg_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_thigh_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_lumbar_spine_1_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_ankle_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_leg_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_clavicular_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_forearm_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_forearm_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            // A FixedJoint id is read with the same xde_ref call as any other. The type is checked
            // only later, by the cast in setup_references.
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_toes_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_thigh_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_head_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_thigh_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_forearm_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_arm_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_clavicular_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_forearm_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_neck_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_toes_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_thoracic_spine_4_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            // waist_body's id is stored here. setup_references later resolves it to the client's
            // object.
            total_size += xde_ref.deserialize(src, ref this.m_sub_waist_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_toes_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_arm_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_forearm_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_thigh_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_clavicular_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_arm_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_thoracic_spine_4_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_toes_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_lumbar_spine_5_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_leg_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_thoracic_spine_1_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_ankle_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_clavicular_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_clavicular_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_ankle_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_thoracic_spine_4_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_neck_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_lumbar_spine_5_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_toes_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_hand_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_ankle_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_leg_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_hand_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_right_ankle_collider_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_thoracic_spine_1_body_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_thigh_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            // The root joint's id is read by position, like every other.
            total_size += xde_ref.deserialize(src, ref this.m_sub_waist_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_hand_joint_id, total_size);
            total_size += xde_string.deserialize(src, ref subclient_name, total_size);
            // This is the 69th and last id. Reading fewer or more here would shift the parameters
            // section.
            total_size += xde_ref.deserialize(src, ref this.m_sub_left_arm_body_id, total_size);
            // This reads the "parameters" key, followed by its 3-entry map.
            total_size += xde_string.deserialize(src, ref key, total_size);
            // The parameters header count lands in map_size and is not checked, so a map with more
            // or fewer than 3 entries is misread.
            total_size += xsm_headers.deserializeMapHeader(src, total_size, ref map_size);
            string parameter_name = "";
            // parameter_name takes each key in turn and is then discarded.
            total_size += xde_string.deserialize(src, ref parameter_name, total_size);
            // Parameters are assigned by position, not by name: arthuman_file, then body_mass,
            // then useInternalHands.
            total_size += xde_string.deserialize(src, ref this.p_arthuman_file, total_size);
            total_size += xde_string.deserialize(src, ref parameter_name, total_size);
            // body_mass is read as a double, whatever the key before it said.
            total_size += xde_double.deserialize(src, ref this.p_body_mass, total_size);
            total_size += xde_string.deserialize(src, ref parameter_name, total_size);
            // This is the last read. The cursor now sits just past the bytes serialize wrote.
            total_size += xde_bool.deserialize(src, ref this.p_useInternalHands, total_size);
            // Returns the number of bytes consumed from offset, not the end position.
            return total_size - offset;
        }
        #endregion

        /// <summary>
        /// Re-links every sub-component field to the client's instance with the id read by
        /// deserialize. It must run after deserialize and after those components are known to the
        /// client. If a lookup returns an object of another type, the cast throws; a null lookup
        /// leaves the field null.
        /// </summary>
        public override void setup_references()
        {
            // The base class links its own references first.
            base.setup_references();
            // This assigns each field the client-held object for its stored id, replacing the
            // instance the constructor created. The child/parent and rigid_body wiring is not
            // redone here.
            this.m_sub_right_thigh_body = (RigidBody)m_client.getComponent(this.m_sub_right_thigh_body_id);
            // Each lookup uses the _id field filled by deserialize, not the current object's
            // getId(), so the field ends up holding whatever the client has under that id.
            this.m_sub_right_hand_body = (RigidBody)m_client.getComponent(this.m_sub_right_hand_body_id);
            // The cast must match the class the constructor created. If the client holds, say, a
            // SerialHinge2 under this id, the cast throws InvalidCastException and later fields
            // are not reassigned.
            this.m_sub_lumbar_spine_5_joint = (SerialHinge3)m_client.getComponent(this.m_sub_lumbar_spine_5_joint_id);
            this.m_sub_left_ankle_body = (RigidBody)m_client.getComponent(this.m_sub_left_ankle_body_id);
            this.m_sub_right_arm_body = (RigidBody)m_client.getComponent(this.m_sub_right_arm_body_id);
            this.m_sub_left_clavicular_joint = (SerialHinge2)m_client.getComponent(this.m_sub_left_clavicular_joint_id);
            this.m_sub_thoracic_spine_1_joint = (SerialHinge3)m_client.getComponent(this.m_sub_thoracic_spine_1_joint_id);
            this.m_sub_left_toes_body = (RigidBody)m_client.getComponent(this.m_sub_left_toes_body_id);
            this.m_sub_head_collider = (Collider)m_client.getComponent(this.m_sub_head_collider_id);
            this.m_sub_right_hand_collider = (Collider)m_client.getComponent(this.m_sub_right_hand_collider_id);
            this.m_sub_right_hand_joint = (SerialHinge3)m_client.getComponent(this.m_sub_right_hand_joint_id);
            this.m_sub_right_arm_joint = (SerialHinge3)m_client.getComponent(this.m_sub_right_arm_joint_id);
            this.m_sub_neck_collider = (Collider)m_client.getComponent(this.m_sub_neck_collider_id);
            this.m_sub_head_joint = (SerialHinge3)m_client.getComponent(this.m_sub_head_joint_id);
            this.m_sub_left_leg_collider = (Collider)m_client.getComponent(this.m_sub_left_leg_collider_id);
            this.m_sub_right_leg_joint = (SerialHinge2)m_client.getComponent(this.m_sub_right_leg_joint_id);
            this.m_sub_left_forearm_joint = (SerialHinge2)m_client.getComponent(this.m_sub_left_forearm_joint_id);
            this.m_sub_lumbar_spine_1_collider = (Collider)m_client.getComponent(this.m_sub_lumbar_spine_1_collider_id);
            this.m_sub_lumbar_spine_1_joint = (SerialHinge3)m_client.getComponent(this.m_sub_lumbar_spine_1_joint_id);
            this.m_sub_waist_collider = (Collider)m_client.getComponent(this.m_sub_waist_collider_id);
            this.m_sub_left_leg_body = (RigidBody)m_client.getComponent(this.m_sub_left_leg_body_id);
            this.m_sub_left_thigh_body = (RigidBody)m_client.getComponent(this.m_sub_left_thigh_body_id);
            this.m_sub_lumbar_spine_1_body = (RigidBody)m_client.getComponent(this.m_sub_lumbar_spine_1_body_id);
            this.m_sub_right_ankle_joint = (SerialHinge2)m_client.getComponent(this.m_sub_right_ankle_joint_id);
            this.m_sub_right_leg_body = (RigidBody)m_client.getComponent(this.m_sub_right_leg_body_id);
            this.m_sub_right_clavicular_collider = (Collider)m_client.getComponent(this.m_sub_right_clavicular_collider_id);
            this.m_sub_right_forearm_collider = (Collider)m_client.getComponent(this.m_sub_right_forearm_collider_id);
            this.m_sub_right_forearm_joint = (SerialHinge2)m_client.getComponent(this.m_sub_right_forearm_joint_id);
            // The toe joints are cast to FixedJoint, so the ids read for them must belong to
            // FixedJoint components.
            this.m_sub_right_toes_joint = (FixedJoint)m_client.getComponent(this.m_sub_right_toes_joint_id);
            this.m_sub_left_thigh_collider = (Collider)m_client.getComponent(this.m_sub_left_thigh_collider_id);
            this.m_sub_head_body = (RigidBody)m_client.getComponent(this.m_sub_head_body_id);
            this.m_sub_right_thigh_joint = (SerialHinge3)m_client.getComponent(this.m_sub_right_thigh_joint_id);
            this.m_sub_left_forearm_collider = (Collider)m_client.getComponent(this.m_sub_left_forearm_collider_id);
            this.m_sub_left_arm_collider = (Collider)m_client.getComponent(this.m_sub_left_arm_collider_id);
            this.m_sub_left_clavicular_collider = (Collider)m_client.getComponent(this.m_sub_left_clavicular_collider_id);
            this.m_sub_right_forearm_body = (RigidBody)m_client.getComponent(this.m_sub_right_forearm_body_id);
            this.m_sub_neck_body = (RigidBody)m_client.getComponent(this.m_sub_neck_body_id);
            this.m_sub_left_toes_joint = (FixedJoint)m_client.getComponent(this.m_sub_left_toes_joint_id);
            this.m_sub_thoracic_spine_4_collider = (Collider)m_client.getComponent(this.m_sub_thoracic_spine_4_collider_id);
            // The new joints and colliders are the client's own objects. Their child, parent and
            // rigid_body links are whatever those objects already carry, not the links the
            // constructor set on the replaced instances.
            this.m_sub_waist_body = (RigidBody)m_client.getComponent(this.m_sub_waist_body_id);
            this.m_sub_left_toes_collider = (Collider)m_client.getComponent(this.m_sub_left_toes_collider_id);
            this.m_sub_left_arm_joint = (SerialHinge3)m_client.getComponent(this.m_sub_left_arm_joint_id);
            this.m_sub_left_forearm_body = (RigidBody)m_client.getComponent(this.m_sub_left_forearm_body_id);
            this.m_sub_right_thigh_collider = (Collider)m_client.getComponent(this.m_sub_right_thigh_collider_id);
            this.m_sub_left_clavicular_body = (RigidBody)m_client.getComponent(this.m_sub_left_clavicular_body_id);
            this.m_sub_right_arm_collider = (Collider)m_client.getComponent(this.m_sub_right_arm_collider_id);
            this.m_sub_thoracic_spine_4_joint = (SerialHinge3)m_client.getComponent(this.m_sub_thoracic_spine_4_joint_id);
            this.m_sub_right_toes_body = (RigidBody)m_client.getComponent(this.m_sub_right_toes_body_id);
            this.m_sub_lumbar_spine_5_collider = (Collider)m_client.getComponent(this.m_sub_lumbar_spine_5_collider_id);
            this.m_sub_left_leg_joint = (SerialHinge2)m_client.getComponent(this.m_sub_left_leg_joint_id);
            this.m_sub_thoracic_spine_1_collider = (Collider)m_client.getComponent(this.m_sub_thoracic_spine_1_collider_id);
            this.m_sub_left_ankle_joint = (SerialHinge2)m_client.getComponent(this.m_sub_left_ankle_joint_id);
            this.m_sub_right_clavicular_body = (RigidBody)m_client.getComponent(this.m_sub_right_clavicular_body_id);
            this.m_sub_right_clavicular_joint = (SerialHinge2)m_client.getComponent(this.m_sub_right_clavicular_joint_id);
            this.m_sub_right_ankle_body = (RigidBody)m_client.getComponent(this.m_sub_right_ankle_body_id);
            this.m_sub_thoracic_spine_4_body = (RigidBody)m_client.getComponent(this.m_sub_thoracic_spine_4_body_id);
            this.m_sub_neck_joint = (SerialHinge2)m_client.getComponent(this.m_sub_neck_joint_id);
            this.m_sub_lumbar_spine_5_body = (RigidBody)m_client.getComponent(this.m_sub_lumbar_spine_5_body_id);
            this.m_sub_right_toes_collider = (Collider)m_client.getComponent(this.m_sub_right_toes_collider_id);
            this.m_sub_left_hand_collider = (Collider)m_client.getComponent(this.m_sub_left_hand_collider_id);
            this.m_sub_left_ankle_collider = (Collider)m_client.getComponent(this.m_sub_left_ankle_collider_id);
            this.m_sub_right_leg_collider = (Collider)m_client.getComponent(this.m_sub_right_leg_collider_id);
            this.m_sub_left_hand_body = (RigidBody)m_client.getComponent(this.m_sub_left_hand_body_id);
            this.m_sub_right_ankle_collider = (Collider)m_client.getComponent(this.m_sub_right_ankle_collider_id);
            this.m_sub_thoracic_spine_1_body = (RigidBody)m_client.getComponent(this.m_sub_thoracic_spine_1_body_id);
            this.m_sub_left_thigh_joint = (SerialHinge3)m_client.getComponent(this.m_sub_left_thigh_joint_id);
            // The root joint is cast to FreeJoint, matching the class the constructor created for
            // it.
            this.m_sub_waist_joint = (FreeJoint)m_client.getComponent(this.m_sub_waist_joint_id);
            this.m_sub_left_hand_joint = (SerialHinge3)m_client.getComponent(this.m_sub_left_hand_joint_id);
            // This is the last reassignment. After it, getSubComponents and serialize reflect the
            // client's objects for all 69 fields.
            this.m_sub_left_arm_body = (RigidBody)m_client.getComponent(this.m_sub_left_arm_body_id);
        }

        /// <summary>
        /// This component carries no streamed state, so it consumes no bytes from the buffer and
        /// returns 0.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            // A caller that adds this return value to its offset leaves the offset unchanged for
            // this component.
            return 0;
        }

        /// <summary>
        /// The getter and setter have no side effects. Reading returns the last value set, or false
        /// before any set.
        /// </summary>
        public Boolean Published
        {
            get
            {
                return this.new_published;
            }
            set
            {
                this.new_published = value;
            }
        }

        /// <summary>
        /// Asks the simulation server to run the updateMorphology operation on this skeleton and
        /// returns the integer the server sends back. The three arguments are passed in order, with
        /// their types matching the generic arguments of call_operation.
        /// </summary>
        public async Task<int> call_updateMorphologyAsync(string arg_1, double arg_2, bool arg_3)
        {
            // onOperationStarted receives the bare operation name, not the full key, and is called
            // before the await.
            m_client.onOperationStarted("updateMorphology");
            // The operation is addressed by op_key_updateMorphology, which the constructor builds
            // from this component's id. The key therefore follows whatever id getId() returned at
            // construction time.
            int result = await m_client.XsmClient.call_operation<int, string, double, bool>(op_key_updateMorphology, arg_1, arg_2, arg_3);
            // This line runs only after the awaited call finishes without throwing. An exception
            // from call_operation propagates to the caller without reaching it.
            m_client.onOperationEnded("updateMorphology");
            // The server's int result is returned unchanged. This method gives no meaning to its
            // value.
            return result;
        }
    }
};
