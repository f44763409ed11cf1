/*
 * Builds a simulated hand as a skeleton of 73 sub components: 26 rigid bodies, 20 hinge joints, 5
 * fixed joints, one free joint and 21 colliders. The constructor creates them through the client
 * and wires them into five finger chains that hang off a palm body. The constructor, the two list
 * methods, size, serialize, deserialize and setup_references each repeat the same component order
 * by hand, and the byte layout depends on it. To write an instance, call size for the buffer
 * length and then serialize. To read one, call deserialize, which stores only ids, and then
 * setup_references once the client holds the referenced components.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor;

namespace xde.client.hand
{
    /// <summary>
    /// Puts the hand's own data on top of the base skeleton. size, serialize, deserialize and
    /// setup_references each call their base version, so the base state is nested inside the hand's
    /// message and is resolved in the same pass as the hand's references.
    /// </summary>
    public class ParametricHand : xde.client.core.Skeleton
    {
        /// <summary>
        /// The registry type name for this class, in the same slash-separated form as the
        /// "core/..." names the constructor passes to CreateComponent. It is static, so it can be
        /// read without an instance.
        /// </summary>
        public static string Type { get { return "hand/ParametricHand"; } }
        /// <summary>
        /// Overrides the base so that code holding only a Skeleton reference gets this class's
        /// name, which is the same string for every instance.
        /// </summary>
        public override string getType() { return Type;}

        /// <summary>
        /// Stores the given object in the inherited m_xsm_component_data field as it is, with no
        /// check. size and serialize read that field for the first top-level entry, and a later
        /// deserialize replaces it with the data the message carries.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            this.m_xsm_component_data = data;
        }
        
                            /// <summary>
                            /// Null from construction until setup_references resolves it from
                            /// m_hand_parameters_id. It is public, so outside code can assign it
                            /// too, and the next size and serialize then use that object's current
                            /// id instead of -1.
                            /// </summary>
                            public HandParameters hand_parameters;
        /// <summary>
        /// Each sub component is held twice. The object field is set by the constructor and
        /// replaced by setup_references. The long *_id field is written only by deserialize and
        /// read only by setup_references. The *_id fields start at 0, the default for long, and
        /// size and serialize never read them.
        /// </summary>
        public xde.client.core.HingeJoint m_sub_index_1_joint;
        public long m_sub_index_1_joint_id;
        /// <summary>
        /// middle_0_body is the first numbered body of the middle finger. middle_0_joint makes it
        /// the child of middle_body, middle_1_joint makes it the parent of middle_1_body, and
        /// middle_0_collider is bound to it.
        /// </summary>
        public xde.client.core.RigidBody m_sub_middle_0_body;
        public long m_sub_middle_0_body_id;
        public xde.client.core.RigidBody m_sub_thumb_1_body;
        public long m_sub_thumb_1_body_id;
        public xde.client.core.Collider m_sub_little_0_collider;
        public long m_sub_little_0_collider_id;
        public xde.client.core.HingeJoint m_sub_index_2_joint;
        public long m_sub_index_2_joint_id;
        public xde.client.core.RigidBody m_sub_middle_1_body;
        public long m_sub_middle_1_body_id;
        public xde.client.core.RigidBody m_sub_middle_2_body;
        public long m_sub_middle_2_body_id;
        /// <summary>
        /// Declared as FixedJoint, so setup_references casts whatever component is stored under
        /// m_sub_annular_joint_id to FixedJoint. A message whose id here names another kind of
        /// component fails at that cast.
        /// </summary>
        public xde.client.core.FixedJoint m_sub_annular_joint;
        public long m_sub_annular_joint_id;
        /// <summary>
        /// The only FreeJoint field. It is therefore the only sub component that setup_references
        /// casts to FreeJoint, and its one link in the constructor sets palm_body as its child.
        /// </summary>
        public xde.client.core.FreeJoint m_sub_palm_joint;
        public long m_sub_palm_joint_id;
        public xde.client.core.HingeJoint m_sub_index_0_joint;
        public long m_sub_index_0_joint_id;
        public xde.client.core.RigidBody m_sub_index_2_body;
        public long m_sub_index_2_body_id;
        public xde.client.core.Collider m_sub_little_2_collider;
        public long m_sub_little_2_collider_id;
        public xde.client.core.HingeJoint m_sub_annular_1_joint;
        public long m_sub_annular_1_joint_id;
        public xde.client.core.Collider m_sub_index_1_collider;
        public long m_sub_index_1_collider_id;
        public xde.client.core.HingeJoint m_sub_annular_0_joint;
        public long m_sub_annular_0_joint_id;
        public xde.client.core.Collider m_sub_thumb_2_collider;
        public long m_sub_thumb_2_collider_id;
        public xde.client.core.Collider m_sub_little_3_collider;
        public long m_sub_little_3_collider_id;
        /// <summary>
        /// palm_body is the hub of the structure. It is the parent of all five fixed joints, the
        /// child of palm_joint and the body of palm_collider, so it appears in seven link
        /// assignments in the constructor.
        /// </summary>
        public xde.client.core.RigidBody m_sub_palm_body;
        public long m_sub_palm_body_id;
        public xde.client.core.FixedJoint m_sub_thumb_joint;
        public long m_sub_thumb_joint_id;
        public xde.client.core.RigidBody m_sub_thumb_2_body;
        public long m_sub_thumb_2_body_id;
        public xde.client.core.Collider m_sub_annular_1_collider;
        public long m_sub_annular_1_collider_id;
        public xde.client.core.Collider m_sub_thumb_3_collider;
        public long m_sub_thumb_3_collider_id;
        /// <summary>
        /// index_body is the index finger's base body and has no collider of its own. index_joint
        /// fixes it to palm_body, and index_0_joint hinges index_0_body to it. The thumb, middle,
        /// annular and little base bodies are linked the same way.
        /// </summary>
        public xde.client.core.RigidBody m_sub_index_body;
        public long m_sub_index_body_id;
        public xde.client.core.Collider m_sub_annular_2_collider;
        public long m_sub_annular_2_collider_id;
        public xde.client.core.Collider m_sub_middle_0_collider;
        public long m_sub_middle_0_collider_id;
        public xde.client.core.RigidBody m_sub_little_3_body;
        public long m_sub_little_3_body_id;
        public xde.client.core.FixedJoint m_sub_little_joint;
        public long m_sub_little_joint_id;
        public xde.client.core.RigidBody m_sub_thumb_body;
        public long m_sub_thumb_body_id;
        public xde.client.core.RigidBody m_sub_middle_3_body;
        public long m_sub_middle_3_body_id;
        public xde.client.core.HingeJoint m_sub_little_3_joint;
        public long m_sub_little_3_joint_id;
        public xde.client.core.HingeJoint m_sub_thumb_0_joint;
        public long m_sub_thumb_0_joint_id;
        public xde.client.core.RigidBody m_sub_index_0_body;
        public long m_sub_index_0_body_id;
        public xde.client.core.HingeJoint m_sub_thumb_3_joint;
        public long m_sub_thumb_3_joint_id;
        public xde.client.core.RigidBody m_sub_index_1_body;
        public long m_sub_index_1_body_id;
        public xde.client.core.HingeJoint m_sub_little_1_joint;
        public long m_sub_little_1_joint_id;
        public xde.client.core.Collider m_sub_index_0_collider;
        public long m_sub_index_0_collider_id;
        public xde.client.core.Collider m_sub_thumb_1_collider;
        public long m_sub_thumb_1_collider_id;
        public xde.client.core.HingeJoint m_sub_little_2_joint;
        public long m_sub_little_2_joint_id;
        public xde.client.core.FixedJoint m_sub_middle_joint;
        public long m_sub_middle_joint_id;
        public xde.client.core.RigidBody m_sub_annular_3_body;
        public long m_sub_annular_3_body_id;
        public xde.client.core.RigidBody m_sub_annular_2_body;
        public long m_sub_annular_2_body_id;
        public xde.client.core.Collider m_sub_middle_2_collider;
        public long m_sub_middle_2_collider_id;
        public xde.client.core.HingeJoint m_sub_annular_2_joint;
        public long m_sub_annular_2_joint_id;
        public xde.client.core.HingeJoint m_sub_middle_0_joint;
        public long m_sub_middle_0_joint_id;
        public xde.client.core.HingeJoint m_sub_little_0_joint;
        public long m_sub_little_0_joint_id;
        public xde.client.core.RigidBody m_sub_little_2_body;
        public long m_sub_little_2_body_id;
        /// <summary>
        /// palm_collider is the only collider bound to a body without a number. Each of the other
        /// 20 colliders pairs with a numbered finger body.
        /// </summary>
        public xde.client.core.Collider m_sub_palm_collider;
        public long m_sub_palm_collider_id;
        public xde.client.core.HingeJoint m_sub_thumb_2_joint;
        public long m_sub_thumb_2_joint_id;
        public xde.client.core.Collider m_sub_little_1_collider;
        public long m_sub_little_1_collider_id;
        public xde.client.core.Collider m_sub_index_3_collider;
        public long m_sub_index_3_collider_id;
        public xde.client.core.RigidBody m_sub_annular_1_body;
        public long m_sub_annular_1_body_id;
        public xde.client.core.RigidBody m_sub_annular_body;
        public long m_sub_annular_body_id;
        public xde.client.core.HingeJoint m_sub_annular_3_joint;
        public long m_sub_annular_3_joint_id;
        public xde.client.core.RigidBody m_sub_little_body;
        public long m_sub_little_body_id;
        public xde.client.core.Collider m_sub_index_2_collider;
        public long m_sub_index_2_collider_id;
        public xde.client.core.FixedJoint m_sub_index_joint;
        public long m_sub_index_joint_id;
        public xde.client.core.RigidBody m_sub_index_3_body;
        public long m_sub_index_3_body_id;
        public xde.client.core.Collider m_sub_annular_0_collider;
        public long m_sub_annular_0_collider_id;
        public xde.client.core.HingeJoint m_sub_middle_1_joint;
        public long m_sub_middle_1_joint_id;
        public xde.client.core.RigidBody m_sub_middle_body;
        public long m_sub_middle_body_id;
        public xde.client.core.RigidBody m_sub_thumb_0_body;
        public long m_sub_thumb_0_body_id;
        public xde.client.core.HingeJoint m_sub_middle_3_joint;
        public long m_sub_middle_3_joint_id;
        public xde.client.core.Collider m_sub_middle_1_collider;
        public long m_sub_middle_1_collider_id;
        public xde.client.core.Collider m_sub_middle_3_collider;
        public long m_sub_middle_3_collider_id;
        public xde.client.core.HingeJoint m_sub_index_3_joint;
        public long m_sub_index_3_joint_id;
        public xde.client.core.HingeJoint m_sub_middle_2_joint;
        public long m_sub_middle_2_joint_id;
        public xde.client.core.RigidBody m_sub_thumb_3_body;
        public long m_sub_thumb_3_body_id;
        public xde.client.core.Collider m_sub_thumb_0_collider;
        public long m_sub_thumb_0_collider_id;
        public xde.client.core.RigidBody m_sub_little_0_body;
        public long m_sub_little_0_body_id;
        public xde.client.core.RigidBody m_sub_annular_0_body;
        public long m_sub_annular_0_body_id;
        public xde.client.core.RigidBody m_sub_little_1_body;
        public long m_sub_little_1_body_id;
        public xde.client.core.HingeJoint m_sub_thumb_1_joint;
        public long m_sub_thumb_1_joint_id;
        public xde.client.core.Collider m_sub_annular_3_collider;
        public long m_sub_annular_3_collider_id;
        /// <summary>
        /// Starts at -1, the value size and serialize write for an unset hand_parameters, so the
        /// stored id matches the serialized form before any deserialize. deserialize overwrites it
        /// with whatever the message holds.
        /// </summary>
        public long m_hand_parameters_id = -1;
        
        /// <summary>
        /// Private by default, built once in the constructor and read only by
        /// call_updateMorphologyAsync. For a hand whose id is 42 it holds
        /// "xsm.hand.ParametricHand.42.operation.updateMorphology".
        /// </summary>
        string op_key_updateMorphology;

        /// <summary>
        /// Creates every sub component through the client, links joints and colliders to their
        /// bodies, and builds the operation key. The hand parameters start unset; they are only
        /// linked later through setup_references.
        /// </summary>
        public ParametricHand(XdeClient client, long id)
            : base(                client, id)
        {
            // With this null, a size or serialize call made straight after construction writes the
            // -1 sentinel for the parameters reference.
            hand_parameters = null;
            // Every sub component created here must also appear, in the same order, in
            // getSubComponents, getSubComponentsEntities, size, serialize, deserialize and
            // setup_references. The wire format and the entity list depend on that shared order.
            m_sub_index_1_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            // Every creation follows the same pattern: ask the client for a new component by type
            // string, then cast it to the field's type. If the client returns another class for a
            // name, the cast throws InvalidCastException. Construction then stops part way, and
            // every later field stays null.
            m_sub_middle_0_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_thumb_1_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_little_0_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_index_2_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_middle_1_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_middle_2_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            // First of the five FixedJoint creations. The thumb, little, middle and index fixed
            // joints follow further down, mixed in with the other kinds in the shared order.
            m_sub_annular_joint = (xde.client.core.FixedJoint)client.CreateComponent("core/FixedJoint");
            // The one "core/FreeJoint" creation. Its position, ninth in the order, is also its
            // position in every list and in the serialized sub_components map.
            m_sub_palm_joint = (xde.client.core.FreeJoint)client.CreateComponent("core/FreeJoint");
            m_sub_index_0_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_index_2_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_little_2_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_annular_1_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_index_1_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_annular_0_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_thumb_2_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_little_3_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            // palm_body is created after some joints that will point at it. This causes no trouble
            // because no link is made until every component in this block exists.
            m_sub_palm_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_thumb_joint = (xde.client.core.FixedJoint)client.CreateComponent("core/FixedJoint");
            m_sub_thumb_2_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_annular_1_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_thumb_3_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_index_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_annular_2_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_middle_0_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_little_3_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_little_joint = (xde.client.core.FixedJoint)client.CreateComponent("core/FixedJoint");
            m_sub_thumb_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_middle_3_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_little_3_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_thumb_0_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_index_0_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_thumb_3_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_index_1_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_little_1_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_index_0_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_thumb_1_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_little_2_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_middle_joint = (xde.client.core.FixedJoint)client.CreateComponent("core/FixedJoint");
            m_sub_annular_3_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_annular_2_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_middle_2_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_annular_2_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_middle_0_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_little_0_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_little_2_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_palm_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_thumb_2_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_little_1_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_index_3_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_annular_1_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_annular_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_annular_3_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_little_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_index_2_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_index_joint = (xde.client.core.FixedJoint)client.CreateComponent("core/FixedJoint");
            m_sub_index_3_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_annular_0_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_middle_1_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_middle_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_thumb_0_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_middle_3_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_middle_1_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_middle_3_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_index_3_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_middle_2_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            m_sub_thumb_3_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_thumb_0_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");
            m_sub_little_0_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_annular_0_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_little_1_body = (xde.client.core.RigidBody)client.CreateComponent("core/RigidBody");
            m_sub_thumb_1_joint = (xde.client.core.HingeJoint)client.CreateComponent("core/HingeJoint");
            // Last of the 73 creations. The linking below reads the fields set in this block, so
            // any new link has to stay below this point, or it would copy a null reference.
            m_sub_annular_3_collider = (xde.client.core.Collider)client.CreateComponent("core/Collider");

            // The linking below sets up each finger as a chain: the finger base body, then bodies
            // 0, 1, 2 and 3. Each hinge joint has the earlier body as parent and the later body as
            // child, and each collider is bound to the body with the same prefix.
            m_sub_index_1_joint.child_body = m_sub_index_1_body;
            // Tracing the index finger through all its links: index_joint fixes index_body to
            // palm_body, and index_0_joint hinges index_0_body to index_body. index_1_joint,
            // index_2_joint and index_3_joint then each hinge the next body to the one before it,
            // ending at index_3_body.
            m_sub_index_1_joint.parent_body = m_sub_index_0_body;
            // Colliders take only one link, rigid_body, and no joint points at a collider.
            // little_0_collider is tied to little_0_body, which little_0_joint hinges to
            // little_body.
            m_sub_little_0_collider.rigid_body = m_sub_little_0_body;
            m_sub_index_2_joint.child_body = m_sub_index_2_body;
            // After this pair, index_2_body is both the child of index_2_joint and the parent of
            // index_3_joint, so it sits between two hinges.
            m_sub_index_2_joint.parent_body = m_sub_index_1_body;
            // The finger base bodies (annular, thumb, little, middle, index) are held to the palm
            // body by fixed joints. Only the hinge joints between the numbered bodies can bend.
            m_sub_annular_joint.child_body = m_sub_annular_body;
            // All five fixed joints take the same m_sub_palm_body field as their parent, so every
            // finger chain ends at that one palm body object.
            m_sub_annular_joint.parent_body = m_sub_palm_body;
            // The palm joint is the only joint given no parent body here. The palm is the root of
            // every chain.
            m_sub_palm_joint.child_body = m_sub_palm_body;
            m_sub_index_0_joint.child_body = m_sub_index_0_body;
            // index_0_joint joins a finger's base to its numbered bodies. Its parent index_body is
            // the child of index_joint, and its child index_0_body is the parent of index_1_joint.
            m_sub_index_0_joint.parent_body = m_sub_index_body;
            m_sub_little_2_collider.rigid_body = m_sub_little_2_body;
            m_sub_annular_1_joint.child_body = m_sub_annular_1_body;
            // annular_1_body is hinged to annular_0_body here, and annular_2_joint later takes
            // annular_1_body as its own parent, continuing the chain.
            m_sub_annular_1_joint.parent_body = m_sub_annular_0_body;
            m_sub_index_1_collider.rigid_body = m_sub_index_1_body;
            m_sub_annular_0_joint.child_body = m_sub_annular_0_body;
            m_sub_annular_0_joint.parent_body = m_sub_annular_body;
            m_sub_thumb_2_collider.rigid_body = m_sub_thumb_2_body;
            m_sub_little_3_collider.rigid_body = m_sub_little_3_body;
            // The thumb uses the same layout as the other fingers: a fixed joint to the palm, then
            // hinges from thumb_0 to thumb_3.
            m_sub_thumb_joint.child_body = m_sub_thumb_body;
            m_sub_thumb_joint.parent_body = m_sub_palm_body;
            m_sub_annular_1_collider.rigid_body = m_sub_annular_1_body;
            m_sub_thumb_3_collider.rigid_body = m_sub_thumb_3_body;
            m_sub_annular_2_collider.rigid_body = m_sub_annular_2_body;
            m_sub_middle_0_collider.rigid_body = m_sub_middle_0_body;
            m_sub_little_joint.child_body = m_sub_little_body;
            // little_joint fixes little_body to palm_body. little_0_joint, linked further down, is
            // the hinge that takes little_body as its parent.
            m_sub_little_joint.parent_body = m_sub_palm_body;
            m_sub_little_3_joint.child_body = m_sub_little_3_body;
            m_sub_little_3_joint.parent_body = m_sub_little_2_body;
            m_sub_thumb_0_joint.child_body = m_sub_thumb_0_body;
            // thumb_0_joint links thumb_body to thumb_0_body, in the same place in its chain as
            // index_0_joint, middle_0_joint, annular_0_joint and little_0_joint.
            m_sub_thumb_0_joint.parent_body = m_sub_thumb_body;
            m_sub_thumb_3_joint.child_body = m_sub_thumb_3_body;
            m_sub_thumb_3_joint.parent_body = m_sub_thumb_2_body;
            m_sub_little_1_joint.child_body = m_sub_little_1_body;
            m_sub_little_1_joint.parent_body = m_sub_little_0_body;
            m_sub_index_0_collider.rigid_body = m_sub_index_0_body;
            m_sub_thumb_1_collider.rigid_body = m_sub_thumb_1_body;
            m_sub_little_2_joint.child_body = m_sub_little_2_body;
            m_sub_little_2_joint.parent_body = m_sub_little_1_body;
            m_sub_middle_joint.child_body = m_sub_middle_body;
            // middle_joint is the fourth fixed joint to take palm_body as parent, after annular,
            // thumb and little; index_joint follows.
            m_sub_middle_joint.parent_body = m_sub_palm_body;
            m_sub_middle_2_collider.rigid_body = m_sub_middle_2_body;
            m_sub_annular_2_joint.child_body = m_sub_annular_2_body;
            m_sub_annular_2_joint.parent_body = m_sub_annular_1_body;
            m_sub_middle_0_joint.child_body = m_sub_middle_0_body;
            m_sub_middle_0_joint.parent_body = m_sub_middle_body;
            m_sub_little_0_joint.child_body = m_sub_little_0_body;
            m_sub_little_0_joint.parent_body = m_sub_little_body;
            // palm_collider is bound to palm_body, the same body that palm_joint holds as its
            // child.
            m_sub_palm_collider.rigid_body = m_sub_palm_body;
            m_sub_thumb_2_joint.child_body = m_sub_thumb_2_body;
            m_sub_thumb_2_joint.parent_body = m_sub_thumb_1_body;
            m_sub_little_1_collider.rigid_body = m_sub_little_1_body;
            m_sub_index_3_collider.rigid_body = m_sub_index_3_body;
            m_sub_annular_3_joint.child_body = m_sub_annular_3_body;
            m_sub_annular_3_joint.parent_body = m_sub_annular_2_body;
            m_sub_index_2_collider.rigid_body = m_sub_index_2_body;
            m_sub_index_joint.child_body = m_sub_index_body;
            // With this assignment, each of the five fixed joints has palm_body as its parent.
            m_sub_index_joint.parent_body = m_sub_palm_body;
            m_sub_annular_0_collider.rigid_body = m_sub_annular_0_body;
            m_sub_middle_1_joint.child_body = m_sub_middle_1_body;
            m_sub_middle_1_joint.parent_body = m_sub_middle_0_body;
            m_sub_middle_3_joint.child_body = m_sub_middle_3_body;
            m_sub_middle_3_joint.parent_body = m_sub_middle_2_body;
            m_sub_middle_1_collider.rigid_body = m_sub_middle_1_body;
            m_sub_middle_3_collider.rigid_body = m_sub_middle_3_body;
            m_sub_index_3_joint.child_body = m_sub_index_3_body;
            m_sub_index_3_joint.parent_body = m_sub_index_2_body;
            m_sub_middle_2_joint.child_body = m_sub_middle_2_body;
            m_sub_middle_2_joint.parent_body = m_sub_middle_1_body;
            m_sub_thumb_0_collider.rigid_body = m_sub_thumb_0_body;
            m_sub_thumb_1_joint.child_body = m_sub_thumb_1_body;
            m_sub_thumb_1_joint.parent_body = m_sub_thumb_0_body;
            // Last link. At this point all 20 hinges and all 5 fixed joints have both a child and
            // a parent, palm_joint has only a child, and all 21 colliders have a body.
            m_sub_annular_3_collider.rigid_body = m_sub_annular_3_body;
            // The key embeds getId() as read during construction. If the id were changed
            // afterwards, this key would not follow it, and updateMorphology calls would target
            // the old id.
            op_key_updateMorphology = "xsm.hand.ParametricHand." + getId().ToString() + ".operation.updateMorphology";
        }



        /// <summary>
        /// Returns a new list on every call. The order must match getSubComponentsEntities one to
        /// one, since the two lists are paired by index.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            // Lists the fields' current objects, so the result changes once setup_references
            // replaces them. The 73 entries are 26 RigidBody, 20 HingeJoint, 21 Collider, 5
            // FixedJoint and 1 FreeJoint, in the constructor's creation order.
            return new List<IClientComponent> 
            {
                m_sub_index_1_joint, m_sub_middle_0_body, m_sub_thumb_1_body, m_sub_little_0_collider, m_sub_index_2_joint, m_sub_middle_1_body, m_sub_middle_2_body, m_sub_annular_joint, m_sub_palm_joint, m_sub_index_0_joint, m_sub_index_2_body, m_sub_little_2_collider, m_sub_annular_1_joint, m_sub_index_1_collider, m_sub_annular_0_joint, m_sub_thumb_2_collider, m_sub_little_3_collider, m_sub_palm_body, m_sub_thumb_joint, m_sub_thumb_2_body, m_sub_annular_1_collider, m_sub_thumb_3_collider, m_sub_index_body, m_sub_annular_2_collider, m_sub_middle_0_collider, m_sub_little_3_body, m_sub_little_joint, m_sub_thumb_body, m_sub_middle_3_body, m_sub_little_3_joint, m_sub_thumb_0_joint, m_sub_index_0_body, m_sub_thumb_3_joint, m_sub_index_1_body, m_sub_little_1_joint, m_sub_index_0_collider, m_sub_thumb_1_collider, m_sub_little_2_joint, m_sub_middle_joint, m_sub_annular_3_body, m_sub_annular_2_body, m_sub_middle_2_collider, m_sub_annular_2_joint, m_sub_middle_0_joint, m_sub_little_0_joint, m_sub_little_2_body, m_sub_palm_collider, m_sub_thumb_2_joint, m_sub_little_1_collider, m_sub_index_3_collider, m_sub_annular_1_body, m_sub_annular_body, m_sub_annular_3_joint, m_sub_little_body, m_sub_index_2_collider, m_sub_index_joint, m_sub_index_3_body, m_sub_annular_0_collider, m_sub_middle_1_joint, m_sub_middle_body, m_sub_thumb_0_body, m_sub_middle_3_joint, m_sub_middle_1_collider, m_sub_middle_3_collider, m_sub_index_3_joint, m_sub_middle_2_joint, m_sub_thumb_3_body, m_sub_thumb_0_collider, m_sub_little_0_body, m_sub_annular_0_body, m_sub_little_1_body, m_sub_thumb_1_joint, m_sub_annular_3_collider
            };
        }

        /// <summary>
        /// Holds one entity name per sub component, at the same index as getSubComponents. Repeats
        /// are expected: a body, its collider and the hinge that moves it all share one entity
        /// name. For example, "index_1" appears for index_1_joint, index_1_body and
        /// index_1_collider.
        /// </summary>
        public override List<string> getSubComponentsEntities()
        {
            // Holds 26 distinct names, one per rigid body. The 73 entries split into three groups.
            // Each of 5 finger bases has two components, a body and a fixed joint. Each of 20
            // numbered segments has three, a body, a hinge and a collider. The palm has three, a
            // body, the free joint and a collider. That gives 10 + 60 + 3 = 73. For example,
            // "palm" sits at indices 8, 17 and 46, which hold palm_joint, palm_body and
            // palm_collider in getSubComponents.
            return new List<string> 
            {
                "index_1","middle_0","thumb_1","little_0","index_2","middle_1","middle_2","annular","palm","index_0","index_2","little_2","annular_1","index_1","annular_0","thumb_2","little_3","palm","thumb","thumb_2","annular_1","thumb_3","index","annular_2","middle_0","little_3","little","thumb","middle_3","little_3","thumb_0","index_0","thumb_3","index_1","little_1","index_0","thumb_1","little_2","middle","annular_3","annular_2","middle_2","annular_2","middle_0","little_0","little_2","palm","thumb_2","little_1","index_3","annular_1","annular","annular_3","little","index_2","index","index_3","annular_0","middle_1","middle","thumb_0","middle_3","middle_1","middle_3","index_3","middle_2","thumb_3","thumb_0","little_0","annular_0","little_1","thumb_1","annular_3"
            };
        }

        /// <summary>
        /// Must return exactly the number of bytes serialize writes, in the same order. Callers
        /// size the destination buffer from this, so any drift leads to a short buffer or trailing
        /// garbage.
        /// </summary>
        public override int size()
        {
            // s is a plain byte count starting at zero, unlike serialize, where s starts at the
            // write offset and is turned into a count only at the end.
            int s = 0;
            // The top-level map has five entries: component_data, parent, references,
            // sub_components and parameters. This count has to change whenever an entry is added
            // or removed, both here and in serialize.
            s += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            // The key goes into a local because xde_string.size takes its argument by ref, and a
            // ref argument must be an assignable variable, not a literal.
            string component_data_key = "component_data";
            s += xde_types.xde_string.size(ref component_data_key);
            // The measured size depends on what m_xsm_component_data holds at call time. size and
            // serialize must see the same data between the two calls for their byte counts to
            // agree.
            s += xde_types.xde_component_data.size(ref m_xsm_component_data);
            string parent_key = "parent";
            s += xde_types.xde_string.size(ref parent_key);
            // The base skeleton is nested as the value of the "parent" key. Its own size is added
            // here so the layout matches serialize.
            s += base.size();
            string references_key = "references";
            s += xde_types.xde_string.size(ref references_key);
            // The references map holds exactly one entry, hand_parameters. This 1 must match the
            // map header that serialize writes.
            s += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            string hand_parameters_key = "hand_parameters";
            s += xde_types.xde_string.size(ref hand_parameters_key);
            // An unset parameters reference is written as -1. The same rule appears in serialize,
            // so the sizes agree.
            long hand_parameters_id = hand_parameters != null ? hand_parameters.getId() : -1;
            s += xde_types.xde_ref.size(ref hand_parameters_id);
            string sub_components_key = "sub_components";
            s += xde_types.xde_string.size(ref sub_components_key);
            // The sub_components map holds 71 + 1 + 1 = 73 entries, one per sub component field.
            // The total must equal the number of key and ref pairs written below. Adding a
            // component means raising this number here and in serialize.
            s += almedor.serialization.msgpack.xsm_headers.headerSize3(71 + 1 + 1);
            // Each sub component costs one key string plus one ref. The key text must be identical
            // in serialize: if "index_1_joint" were spelled differently in only one of the two
            // methods, size() would no longer match the bytes serialize writes.
            string m_sub_index_1_joint_key = "index_1_joint";
            s += xde_types.xde_string.size(ref m_sub_index_1_joint_key);
            // Each entry's size depends on the component's current id, since the encoded size of a
            // ref can vary with its value. The id is therefore read live instead of from the
            // stored *_id field.
            long m_sub_index_1_joint_id = m_sub_index_1_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_1_joint_id);
            // Keys are the field names with the m_sub_ prefix dropped, so m_sub_middle_0_body is
            // written under "middle_0_body".
            string m_sub_middle_0_body_key = "middle_0_body";
            s += xde_types.xde_string.size(ref m_sub_middle_0_body_key);
            // This local has the same name as the field m_sub_middle_0_body_id and shadows it. It
            // is a separate variable, so the stored field keeps whatever deserialize last put
            // there.
            long m_sub_middle_0_body_id = m_sub_middle_0_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_0_body_id);
            string m_sub_thumb_1_body_key = "thumb_1_body";
            s += xde_types.xde_string.size(ref m_sub_thumb_1_body_key);
            long m_sub_thumb_1_body_id = m_sub_thumb_1_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_1_body_id);
            string m_sub_little_0_collider_key = "little_0_collider";
            s += xde_types.xde_string.size(ref m_sub_little_0_collider_key);
            long m_sub_little_0_collider_id = m_sub_little_0_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_0_collider_id);
            string m_sub_index_2_joint_key = "index_2_joint";
            s += xde_types.xde_string.size(ref m_sub_index_2_joint_key);
            long m_sub_index_2_joint_id = m_sub_index_2_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_2_joint_id);
            string m_sub_middle_1_body_key = "middle_1_body";
            s += xde_types.xde_string.size(ref m_sub_middle_1_body_key);
            long m_sub_middle_1_body_id = m_sub_middle_1_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_1_body_id);
            string m_sub_middle_2_body_key = "middle_2_body";
            s += xde_types.xde_string.size(ref m_sub_middle_2_body_key);
            long m_sub_middle_2_body_id = m_sub_middle_2_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_2_body_id);
            // Fixed joints are measured like every other entry: the map stores only each
            // component's id, never its type or its body links.
            string m_sub_annular_joint_key = "annular_joint";
            s += xde_types.xde_string.size(ref m_sub_annular_joint_key);
            long m_sub_annular_joint_id = m_sub_annular_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_joint_id);
            // palm_joint is the ninth of the 73 entries. The position matters because deserialize
            // assigns refs by position, not by key.
            string m_sub_palm_joint_key = "palm_joint";
            s += xde_types.xde_string.size(ref m_sub_palm_joint_key);
            long m_sub_palm_joint_id = m_sub_palm_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_palm_joint_id);
            string m_sub_index_0_joint_key = "index_0_joint";
            s += xde_types.xde_string.size(ref m_sub_index_0_joint_key);
            long m_sub_index_0_joint_id = m_sub_index_0_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_0_joint_id);
            string m_sub_index_2_body_key = "index_2_body";
            s += xde_types.xde_string.size(ref m_sub_index_2_body_key);
            long m_sub_index_2_body_id = m_sub_index_2_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_2_body_id);
            string m_sub_little_2_collider_key = "little_2_collider";
            s += xde_types.xde_string.size(ref m_sub_little_2_collider_key);
            long m_sub_little_2_collider_id = m_sub_little_2_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_2_collider_id);
            string m_sub_annular_1_joint_key = "annular_1_joint";
            s += xde_types.xde_string.size(ref m_sub_annular_1_joint_key);
            long m_sub_annular_1_joint_id = m_sub_annular_1_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_1_joint_id);
            string m_sub_index_1_collider_key = "index_1_collider";
            s += xde_types.xde_string.size(ref m_sub_index_1_collider_key);
            long m_sub_index_1_collider_id = m_sub_index_1_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_1_collider_id);
            string m_sub_annular_0_joint_key = "annular_0_joint";
            s += xde_types.xde_string.size(ref m_sub_annular_0_joint_key);
            long m_sub_annular_0_joint_id = m_sub_annular_0_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_0_joint_id);
            string m_sub_thumb_2_collider_key = "thumb_2_collider";
            s += xde_types.xde_string.size(ref m_sub_thumb_2_collider_key);
            long m_sub_thumb_2_collider_id = m_sub_thumb_2_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_2_collider_id);
            string m_sub_little_3_collider_key = "little_3_collider";
            s += xde_types.xde_string.size(ref m_sub_little_3_collider_key);
            long m_sub_little_3_collider_id = m_sub_little_3_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_3_collider_id);
            // palm_body is entry 18 of 73. It pairs with the 18th ref that deserialize reads into
            // m_sub_palm_body_id.
            string m_sub_palm_body_key = "palm_body";
            s += xde_types.xde_string.size(ref m_sub_palm_body_key);
            long m_sub_palm_body_id = m_sub_palm_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_palm_body_id);
            string m_sub_thumb_joint_key = "thumb_joint";
            s += xde_types.xde_string.size(ref m_sub_thumb_joint_key);
            long m_sub_thumb_joint_id = m_sub_thumb_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_joint_id);
            string m_sub_thumb_2_body_key = "thumb_2_body";
            s += xde_types.xde_string.size(ref m_sub_thumb_2_body_key);
            long m_sub_thumb_2_body_id = m_sub_thumb_2_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_2_body_id);
            string m_sub_annular_1_collider_key = "annular_1_collider";
            s += xde_types.xde_string.size(ref m_sub_annular_1_collider_key);
            long m_sub_annular_1_collider_id = m_sub_annular_1_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_1_collider_id);
            string m_sub_thumb_3_collider_key = "thumb_3_collider";
            s += xde_types.xde_string.size(ref m_sub_thumb_3_collider_key);
            long m_sub_thumb_3_collider_id = m_sub_thumb_3_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_3_collider_id);
            string m_sub_index_body_key = "index_body";
            s += xde_types.xde_string.size(ref m_sub_index_body_key);
            long m_sub_index_body_id = m_sub_index_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_body_id);
            string m_sub_annular_2_collider_key = "annular_2_collider";
            s += xde_types.xde_string.size(ref m_sub_annular_2_collider_key);
            long m_sub_annular_2_collider_id = m_sub_annular_2_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_2_collider_id);
            string m_sub_middle_0_collider_key = "middle_0_collider";
            s += xde_types.xde_string.size(ref m_sub_middle_0_collider_key);
            long m_sub_middle_0_collider_id = m_sub_middle_0_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_0_collider_id);
            string m_sub_little_3_body_key = "little_3_body";
            s += xde_types.xde_string.size(ref m_sub_little_3_body_key);
            long m_sub_little_3_body_id = m_sub_little_3_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_3_body_id);
            // little_joint is entry 27. Its size entry, its serialize pair and its deserialize
            // pair must all stay at the same position.
            string m_sub_little_joint_key = "little_joint";
            s += xde_types.xde_string.size(ref m_sub_little_joint_key);
            long m_sub_little_joint_id = m_sub_little_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_joint_id);
            string m_sub_thumb_body_key = "thumb_body";
            s += xde_types.xde_string.size(ref m_sub_thumb_body_key);
            long m_sub_thumb_body_id = m_sub_thumb_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_body_id);
            string m_sub_middle_3_body_key = "middle_3_body";
            s += xde_types.xde_string.size(ref m_sub_middle_3_body_key);
            long m_sub_middle_3_body_id = m_sub_middle_3_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_3_body_id);
            string m_sub_little_3_joint_key = "little_3_joint";
            s += xde_types.xde_string.size(ref m_sub_little_3_joint_key);
            long m_sub_little_3_joint_id = m_sub_little_3_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_3_joint_id);
            string m_sub_thumb_0_joint_key = "thumb_0_joint";
            s += xde_types.xde_string.size(ref m_sub_thumb_0_joint_key);
            long m_sub_thumb_0_joint_id = m_sub_thumb_0_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_0_joint_id);
            string m_sub_index_0_body_key = "index_0_body";
            s += xde_types.xde_string.size(ref m_sub_index_0_body_key);
            long m_sub_index_0_body_id = m_sub_index_0_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_0_body_id);
            string m_sub_thumb_3_joint_key = "thumb_3_joint";
            s += xde_types.xde_string.size(ref m_sub_thumb_3_joint_key);
            long m_sub_thumb_3_joint_id = m_sub_thumb_3_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_3_joint_id);
            string m_sub_index_1_body_key = "index_1_body";
            s += xde_types.xde_string.size(ref m_sub_index_1_body_key);
            long m_sub_index_1_body_id = m_sub_index_1_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_1_body_id);
            string m_sub_little_1_joint_key = "little_1_joint";
            s += xde_types.xde_string.size(ref m_sub_little_1_joint_key);
            long m_sub_little_1_joint_id = m_sub_little_1_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_1_joint_id);
            string m_sub_index_0_collider_key = "index_0_collider";
            s += xde_types.xde_string.size(ref m_sub_index_0_collider_key);
            long m_sub_index_0_collider_id = m_sub_index_0_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_0_collider_id);
            string m_sub_thumb_1_collider_key = "thumb_1_collider";
            s += xde_types.xde_string.size(ref m_sub_thumb_1_collider_key);
            long m_sub_thumb_1_collider_id = m_sub_thumb_1_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_1_collider_id);
            string m_sub_little_2_joint_key = "little_2_joint";
            s += xde_types.xde_string.size(ref m_sub_little_2_joint_key);
            long m_sub_little_2_joint_id = m_sub_little_2_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_2_joint_id);
            // middle_joint is entry 39, the fourth fixed joint in the shared order. The fifth,
            // index_joint, is entry 56.
            string m_sub_middle_joint_key = "middle_joint";
            s += xde_types.xde_string.size(ref m_sub_middle_joint_key);
            long m_sub_middle_joint_id = m_sub_middle_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_joint_id);
            string m_sub_annular_3_body_key = "annular_3_body";
            s += xde_types.xde_string.size(ref m_sub_annular_3_body_key);
            long m_sub_annular_3_body_id = m_sub_annular_3_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_3_body_id);
            string m_sub_annular_2_body_key = "annular_2_body";
            s += xde_types.xde_string.size(ref m_sub_annular_2_body_key);
            long m_sub_annular_2_body_id = m_sub_annular_2_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_2_body_id);
            string m_sub_middle_2_collider_key = "middle_2_collider";
            s += xde_types.xde_string.size(ref m_sub_middle_2_collider_key);
            long m_sub_middle_2_collider_id = m_sub_middle_2_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_2_collider_id);
            string m_sub_annular_2_joint_key = "annular_2_joint";
            s += xde_types.xde_string.size(ref m_sub_annular_2_joint_key);
            long m_sub_annular_2_joint_id = m_sub_annular_2_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_2_joint_id);
            string m_sub_middle_0_joint_key = "middle_0_joint";
            s += xde_types.xde_string.size(ref m_sub_middle_0_joint_key);
            long m_sub_middle_0_joint_id = m_sub_middle_0_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_0_joint_id);
            string m_sub_little_0_joint_key = "little_0_joint";
            s += xde_types.xde_string.size(ref m_sub_little_0_joint_key);
            long m_sub_little_0_joint_id = m_sub_little_0_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_0_joint_id);
            string m_sub_little_2_body_key = "little_2_body";
            s += xde_types.xde_string.size(ref m_sub_little_2_body_key);
            long m_sub_little_2_body_id = m_sub_little_2_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_2_body_id);
            // palm_collider is entry 47, matching index 46 in getSubComponents and the third
            // "palm" in getSubComponentsEntities.
            string m_sub_palm_collider_key = "palm_collider";
            s += xde_types.xde_string.size(ref m_sub_palm_collider_key);
            long m_sub_palm_collider_id = m_sub_palm_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_palm_collider_id);
            string m_sub_thumb_2_joint_key = "thumb_2_joint";
            s += xde_types.xde_string.size(ref m_sub_thumb_2_joint_key);
            long m_sub_thumb_2_joint_id = m_sub_thumb_2_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_2_joint_id);
            string m_sub_little_1_collider_key = "little_1_collider";
            s += xde_types.xde_string.size(ref m_sub_little_1_collider_key);
            long m_sub_little_1_collider_id = m_sub_little_1_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_1_collider_id);
            string m_sub_index_3_collider_key = "index_3_collider";
            s += xde_types.xde_string.size(ref m_sub_index_3_collider_key);
            long m_sub_index_3_collider_id = m_sub_index_3_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_3_collider_id);
            string m_sub_annular_1_body_key = "annular_1_body";
            s += xde_types.xde_string.size(ref m_sub_annular_1_body_key);
            long m_sub_annular_1_body_id = m_sub_annular_1_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_1_body_id);
            string m_sub_annular_body_key = "annular_body";
            s += xde_types.xde_string.size(ref m_sub_annular_body_key);
            long m_sub_annular_body_id = m_sub_annular_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_body_id);
            string m_sub_annular_3_joint_key = "annular_3_joint";
            s += xde_types.xde_string.size(ref m_sub_annular_3_joint_key);
            long m_sub_annular_3_joint_id = m_sub_annular_3_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_3_joint_id);
            string m_sub_little_body_key = "little_body";
            s += xde_types.xde_string.size(ref m_sub_little_body_key);
            long m_sub_little_body_id = m_sub_little_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_body_id);
            string m_sub_index_2_collider_key = "index_2_collider";
            s += xde_types.xde_string.size(ref m_sub_index_2_collider_key);
            long m_sub_index_2_collider_id = m_sub_index_2_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_2_collider_id);
            string m_sub_index_joint_key = "index_joint";
            s += xde_types.xde_string.size(ref m_sub_index_joint_key);
            long m_sub_index_joint_id = m_sub_index_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_joint_id);
            string m_sub_index_3_body_key = "index_3_body";
            s += xde_types.xde_string.size(ref m_sub_index_3_body_key);
            long m_sub_index_3_body_id = m_sub_index_3_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_3_body_id);
            string m_sub_annular_0_collider_key = "annular_0_collider";
            s += xde_types.xde_string.size(ref m_sub_annular_0_collider_key);
            long m_sub_annular_0_collider_id = m_sub_annular_0_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_0_collider_id);
            string m_sub_middle_1_joint_key = "middle_1_joint";
            s += xde_types.xde_string.size(ref m_sub_middle_1_joint_key);
            long m_sub_middle_1_joint_id = m_sub_middle_1_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_1_joint_id);
            // middle_body is entry 60. Like every other entry here, it costs the same number of
            // bytes whether or not its links are set, because only the id is counted.
            string m_sub_middle_body_key = "middle_body";
            s += xde_types.xde_string.size(ref m_sub_middle_body_key);
            long m_sub_middle_body_id = m_sub_middle_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_body_id);
            string m_sub_thumb_0_body_key = "thumb_0_body";
            s += xde_types.xde_string.size(ref m_sub_thumb_0_body_key);
            long m_sub_thumb_0_body_id = m_sub_thumb_0_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_0_body_id);
            string m_sub_middle_3_joint_key = "middle_3_joint";
            s += xde_types.xde_string.size(ref m_sub_middle_3_joint_key);
            long m_sub_middle_3_joint_id = m_sub_middle_3_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_3_joint_id);
            string m_sub_middle_1_collider_key = "middle_1_collider";
            s += xde_types.xde_string.size(ref m_sub_middle_1_collider_key);
            long m_sub_middle_1_collider_id = m_sub_middle_1_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_1_collider_id);
            string m_sub_middle_3_collider_key = "middle_3_collider";
            s += xde_types.xde_string.size(ref m_sub_middle_3_collider_key);
            long m_sub_middle_3_collider_id = m_sub_middle_3_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_3_collider_id);
            string m_sub_index_3_joint_key = "index_3_joint";
            s += xde_types.xde_string.size(ref m_sub_index_3_joint_key);
            long m_sub_index_3_joint_id = m_sub_index_3_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_index_3_joint_id);
            string m_sub_middle_2_joint_key = "middle_2_joint";
            s += xde_types.xde_string.size(ref m_sub_middle_2_joint_key);
            long m_sub_middle_2_joint_id = m_sub_middle_2_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_middle_2_joint_id);
            string m_sub_thumb_3_body_key = "thumb_3_body";
            s += xde_types.xde_string.size(ref m_sub_thumb_3_body_key);
            long m_sub_thumb_3_body_id = m_sub_thumb_3_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_3_body_id);
            string m_sub_thumb_0_collider_key = "thumb_0_collider";
            s += xde_types.xde_string.size(ref m_sub_thumb_0_collider_key);
            long m_sub_thumb_0_collider_id = m_sub_thumb_0_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_0_collider_id);
            string m_sub_little_0_body_key = "little_0_body";
            s += xde_types.xde_string.size(ref m_sub_little_0_body_key);
            long m_sub_little_0_body_id = m_sub_little_0_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_0_body_id);
            string m_sub_annular_0_body_key = "annular_0_body";
            s += xde_types.xde_string.size(ref m_sub_annular_0_body_key);
            long m_sub_annular_0_body_id = m_sub_annular_0_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_0_body_id);
            string m_sub_little_1_body_key = "little_1_body";
            s += xde_types.xde_string.size(ref m_sub_little_1_body_key);
            long m_sub_little_1_body_id = m_sub_little_1_body.getId();
            s += xde_types.xde_ref.size(ref m_sub_little_1_body_id);
            string m_sub_thumb_1_joint_key = "thumb_1_joint";
            s += xde_types.xde_string.size(ref m_sub_thumb_1_joint_key);
            long m_sub_thumb_1_joint_id = m_sub_thumb_1_joint.getId();
            s += xde_types.xde_ref.size(ref m_sub_thumb_1_joint_id);
            // annular_3_collider is entry 73, the last one. The 71 + 1 + 1 header above counts
            // exactly the pairs from "index_1_joint" down to here.
            string m_sub_annular_3_collider_key = "annular_3_collider";
            s += xde_types.xde_string.size(ref m_sub_annular_3_collider_key);
            long m_sub_annular_3_collider_id = m_sub_annular_3_collider.getId();
            s += xde_types.xde_ref.size(ref m_sub_annular_3_collider_id);
            // Parameters are written as an empty map (0 + 0 entries), so only a map header follows
            // the key.
            string parameters_key = "parameters";
            // The "parameters" key comes last in the top-level map, after the sub_components
            // entries.
            s += xde_types.xde_string.size(ref parameters_key);
            s += almedor.serialization.msgpack.xsm_headers.headerSize3(0 + 0);
			// This total includes base.size() for the nested parent data. When nothing changes
			// between the two calls, serialize returns the same figure.
			return s;
        }

        /// <summary>
        /// Writes into dest starting at offset and returns the number of bytes written. dest must
        /// already hold at least size() bytes from offset; this method does not check bounds.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            // start_offset keeps the caller's offset. From here s is an absolute position in dest,
            // moved forward by each writer's returned byte count.
            int start_offset = offset;
            int s = 0;
            // The earlier zero is overwritten at once. Each serializer below writes at s and
            // returns how many bytes it wrote.
            s = start_offset;
            // The entry count and key order must mirror size() and deserialize exactly.
            // deserialize reads by position, not by key.
            s += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, s);
            // Same key text as in size(); changing either method's text alone puts the two out of
            // step.
            string component_data_key = "component_data";
            s += xde_types.xde_string.serialize(dest, component_data_key, s);
            // Passed without ref, so this call cannot reassign the m_xsm_component_data field
            // itself, unlike the by-ref measurement in size().
            s += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, s);
            string parent_key = "parent";
            s += xde_types.xde_string.serialize(dest, parent_key, s);
            // The base skeleton's data is written as the value of "parent". It must come after the
            // key and before "references", matching deserialize.
            s += base.serialize(dest, s);
            string references_key = "references";
            s += xde_types.xde_string.serialize(dest, references_key, s);
            // The one-entry header for the references map, the counterpart of headerSize3(1) in
            // size().
            s += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, s);
            string hand_parameters_key = "hand_parameters";
            s += xde_types.xde_string.serialize(dest, hand_parameters_key, s);
            // A null hand_parameters is written as the ref -1.
            long hand_parameters_id = hand_parameters != null ? hand_parameters.getId() : -1;
            s += xde_types.xde_ref.serialize(dest, hand_parameters_id, s);
            string sub_components_key = "sub_components";
            s += xde_types.xde_string.serialize(dest, sub_components_key, s);
            // 73 entries: keep this in step with the header in size() and with the number of pairs
            // written below.
            s += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 71+1+1, s);
            // The 73 key and ref pairs follow in constructor order. Unlike size(), the ref is
            // passed straight from getId(), because this serializer takes it by value and needs no
            // local.
            string m_sub_index_1_joint_key = "index_1_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_index_1_joint_key, s);
            // Writes the live id of each sub component. After deserialize, these ids only reach
            // the fields once setup_references has run.
            s += xde_types.xde_ref.serialize(dest, m_sub_index_1_joint.getId(), s);
            string m_sub_middle_0_body_key = "middle_0_body";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_0_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_0_body.getId(), s);
            string m_sub_thumb_1_body_key = "thumb_1_body";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_1_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_1_body.getId(), s);
            string m_sub_little_0_collider_key = "little_0_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_little_0_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_0_collider.getId(), s);
            string m_sub_index_2_joint_key = "index_2_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_index_2_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_2_joint.getId(), s);
            string m_sub_middle_1_body_key = "middle_1_body";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_1_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_1_body.getId(), s);
            string m_sub_middle_2_body_key = "middle_2_body";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_2_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_2_body.getId(), s);
            string m_sub_annular_joint_key = "annular_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_joint.getId(), s);
            string m_sub_palm_joint_key = "palm_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_palm_joint_key, s);
            // palm_joint is pair 9. deserialize stores the 9th ref in m_sub_palm_joint_id, and
            // setup_references casts the component it names to FreeJoint.
            s += xde_types.xde_ref.serialize(dest, m_sub_palm_joint.getId(), s);
            string m_sub_index_0_joint_key = "index_0_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_index_0_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_0_joint.getId(), s);
            string m_sub_index_2_body_key = "index_2_body";
            s += xde_types.xde_string.serialize(dest, m_sub_index_2_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_2_body.getId(), s);
            string m_sub_little_2_collider_key = "little_2_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_little_2_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_2_collider.getId(), s);
            string m_sub_annular_1_joint_key = "annular_1_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_1_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_1_joint.getId(), s);
            string m_sub_index_1_collider_key = "index_1_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_index_1_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_1_collider.getId(), s);
            string m_sub_annular_0_joint_key = "annular_0_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_0_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_0_joint.getId(), s);
            string m_sub_thumb_2_collider_key = "thumb_2_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_2_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_2_collider.getId(), s);
            string m_sub_little_3_collider_key = "little_3_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_little_3_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_3_collider.getId(), s);
            string m_sub_palm_body_key = "palm_body";
            s += xde_types.xde_string.serialize(dest, m_sub_palm_body_key, s);
            // palm_body is pair 18, matching entry 18 in size() and the 18th ref that deserialize
            // reads.
            s += xde_types.xde_ref.serialize(dest, m_sub_palm_body.getId(), s);
            string m_sub_thumb_joint_key = "thumb_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_joint.getId(), s);
            string m_sub_thumb_2_body_key = "thumb_2_body";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_2_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_2_body.getId(), s);
            string m_sub_annular_1_collider_key = "annular_1_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_1_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_1_collider.getId(), s);
            string m_sub_thumb_3_collider_key = "thumb_3_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_3_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_3_collider.getId(), s);
            string m_sub_index_body_key = "index_body";
            s += xde_types.xde_string.serialize(dest, m_sub_index_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_body.getId(), s);
            string m_sub_annular_2_collider_key = "annular_2_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_2_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_2_collider.getId(), s);
            string m_sub_middle_0_collider_key = "middle_0_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_0_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_0_collider.getId(), s);
            string m_sub_little_3_body_key = "little_3_body";
            s += xde_types.xde_string.serialize(dest, m_sub_little_3_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_3_body.getId(), s);
            string m_sub_little_joint_key = "little_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_little_joint_key, s);
            // little_joint is pair 27. Keeping key, position and field in step across all three
            // methods is what lets a written message round-trip.
            s += xde_types.xde_ref.serialize(dest, m_sub_little_joint.getId(), s);
            string m_sub_thumb_body_key = "thumb_body";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_body.getId(), s);
            string m_sub_middle_3_body_key = "middle_3_body";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_3_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_3_body.getId(), s);
            string m_sub_little_3_joint_key = "little_3_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_little_3_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_3_joint.getId(), s);
            string m_sub_thumb_0_joint_key = "thumb_0_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_0_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_0_joint.getId(), s);
            string m_sub_index_0_body_key = "index_0_body";
            s += xde_types.xde_string.serialize(dest, m_sub_index_0_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_0_body.getId(), s);
            string m_sub_thumb_3_joint_key = "thumb_3_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_3_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_3_joint.getId(), s);
            string m_sub_index_1_body_key = "index_1_body";
            s += xde_types.xde_string.serialize(dest, m_sub_index_1_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_1_body.getId(), s);
            string m_sub_little_1_joint_key = "little_1_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_little_1_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_1_joint.getId(), s);
            string m_sub_index_0_collider_key = "index_0_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_index_0_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_0_collider.getId(), s);
            string m_sub_thumb_1_collider_key = "thumb_1_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_1_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_1_collider.getId(), s);
            string m_sub_little_2_joint_key = "little_2_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_little_2_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_2_joint.getId(), s);
            string m_sub_middle_joint_key = "middle_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_joint_key, s);
            // middle_joint is pair 39. The id written is the component's live id, so a message
            // written after setup_references carries the resolved component's id.
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_joint.getId(), s);
            string m_sub_annular_3_body_key = "annular_3_body";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_3_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_3_body.getId(), s);
            string m_sub_annular_2_body_key = "annular_2_body";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_2_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_2_body.getId(), s);
            string m_sub_middle_2_collider_key = "middle_2_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_2_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_2_collider.getId(), s);
            string m_sub_annular_2_joint_key = "annular_2_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_2_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_2_joint.getId(), s);
            string m_sub_middle_0_joint_key = "middle_0_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_0_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_0_joint.getId(), s);
            string m_sub_little_0_joint_key = "little_0_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_little_0_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_0_joint.getId(), s);
            string m_sub_little_2_body_key = "little_2_body";
            s += xde_types.xde_string.serialize(dest, m_sub_little_2_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_2_body.getId(), s);
            string m_sub_palm_collider_key = "palm_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_palm_collider_key, s);
            // palm_collider is pair 47.
            s += xde_types.xde_ref.serialize(dest, m_sub_palm_collider.getId(), s);
            string m_sub_thumb_2_joint_key = "thumb_2_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_2_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_2_joint.getId(), s);
            string m_sub_little_1_collider_key = "little_1_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_little_1_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_1_collider.getId(), s);
            string m_sub_index_3_collider_key = "index_3_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_index_3_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_3_collider.getId(), s);
            string m_sub_annular_1_body_key = "annular_1_body";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_1_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_1_body.getId(), s);
            string m_sub_annular_body_key = "annular_body";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_body.getId(), s);
            string m_sub_annular_3_joint_key = "annular_3_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_3_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_3_joint.getId(), s);
            string m_sub_little_body_key = "little_body";
            s += xde_types.xde_string.serialize(dest, m_sub_little_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_body.getId(), s);
            string m_sub_index_2_collider_key = "index_2_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_index_2_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_2_collider.getId(), s);
            string m_sub_index_joint_key = "index_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_index_joint_key, s);
            // index_joint is pair 56, the last fixed joint in the shared order.
            s += xde_types.xde_ref.serialize(dest, m_sub_index_joint.getId(), s);
            string m_sub_index_3_body_key = "index_3_body";
            s += xde_types.xde_string.serialize(dest, m_sub_index_3_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_3_body.getId(), s);
            string m_sub_annular_0_collider_key = "annular_0_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_0_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_0_collider.getId(), s);
            string m_sub_middle_1_joint_key = "middle_1_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_1_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_1_joint.getId(), s);
            string m_sub_middle_body_key = "middle_body";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_body.getId(), s);
            string m_sub_thumb_0_body_key = "thumb_0_body";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_0_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_0_body.getId(), s);
            string m_sub_middle_3_joint_key = "middle_3_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_3_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_3_joint.getId(), s);
            string m_sub_middle_1_collider_key = "middle_1_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_1_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_1_collider.getId(), s);
            string m_sub_middle_3_collider_key = "middle_3_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_3_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_3_collider.getId(), s);
            string m_sub_index_3_joint_key = "index_3_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_index_3_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_index_3_joint.getId(), s);
            string m_sub_middle_2_joint_key = "middle_2_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_middle_2_joint_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_middle_2_joint.getId(), s);
            string m_sub_thumb_3_body_key = "thumb_3_body";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_3_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_3_body.getId(), s);
            string m_sub_thumb_0_collider_key = "thumb_0_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_0_collider_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_0_collider.getId(), s);
            string m_sub_little_0_body_key = "little_0_body";
            s += xde_types.xde_string.serialize(dest, m_sub_little_0_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_0_body.getId(), s);
            string m_sub_annular_0_body_key = "annular_0_body";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_0_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_0_body.getId(), s);
            string m_sub_little_1_body_key = "little_1_body";
            s += xde_types.xde_string.serialize(dest, m_sub_little_1_body_key, s);
            s += xde_types.xde_ref.serialize(dest, m_sub_little_1_body.getId(), s);
            string m_sub_thumb_1_joint_key = "thumb_1_joint";
            s += xde_types.xde_string.serialize(dest, m_sub_thumb_1_joint_key, s);
            // thumb_1_joint is pair 72, the second-to-last.
            s += xde_types.xde_ref.serialize(dest, m_sub_thumb_1_joint.getId(), s);
            string m_sub_annular_3_collider_key = "annular_3_collider";
            s += xde_types.xde_string.serialize(dest, m_sub_annular_3_collider_key, s);
            // Pair 73, the last. Only the "parameters" entry remains after it.
            s += xde_types.xde_ref.serialize(dest, m_sub_annular_3_collider.getId(), s);
            string parameters_key = "parameters";
            // Same key text as the "parameters" key in size().
            s += xde_types.xde_string.serialize(dest, parameters_key, s);
            // An empty parameters map; deserialize still consumes its header.
            s += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0+0, s);
            // Returns the byte count relative to the caller's offset; s started at offset, not at
            // zero.
            return s - offset;
        }

        /// <summary>
        /// Reads fields strictly in the order serialize writes them. Key strings are read and
        /// discarded, and the map sizes read into map_size are never checked. A message with
        /// reordered, missing or extra entries is therefore misread without any error.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            // start fixes the read position at the caller's offset. s then moves forward by each
            // reader's returned byte count.
            int start = offset;
            int s = 0;
            // Shared by all four header reads. When the method ends it holds the last count read,
            // the one for the parameters map.
            int map_size = 0;
            // A single scratch string takes every key that is not kept.
            string key = "";
            s = start;
            // Reads the top-level header; serialize writes 5 here.
            s += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref map_size);
            // The "component_data" key goes into the scratch string and is dropped.
            s += xde_types.xde_string.deserialize(src, ref key, s);
            // The component data overwrites whatever FillComponentData stored before.
            s += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, s);
            // Consumes the "parent" key that comes before the nested base data.
            s += xde_types.xde_string.deserialize(src, ref key, s);
            // Nested base skeleton data, the value under "parent".
            s += base.deserialize(src, s);
            // Consumes the "references" key. Its one-entry map header follows.
            s += xde_types.xde_string.deserialize(src, ref key, s);
            s += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref map_size);
            string hand_parameters_key = "";
            s += xde_types.xde_string.deserialize(src, ref hand_parameters_key, s);
            // Only the id is stored here. The HandParameters object is looked up later in
            // setup_references, once every component in the message has been loaded.
            s += xde_types.xde_ref.deserialize(src, ref m_hand_parameters_id, s);
            // Consumes the "sub_components" key.
            s += xde_types.xde_string.deserialize(src, ref key, s);
            // This count is read but not used: exactly 73 key and ref pairs are always consumed,
            // whatever the message says.
            s += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref map_size);
            // Each pair reads its key into a fresh local string; only the ref that follows is
            // kept.
            string m_sub_index_1_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_1_joint_key, s);
            // Each ref goes into the matching *_id field. The object fields still point to the
            // components built by the constructor until setup_references swaps them.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_1_joint_id, s);
            string m_sub_middle_0_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_0_body_key, s);
            // Nothing here maps a key to a field, so the 2nd ref in the map always lands in
            // m_sub_middle_0_body_id, whatever its key says.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_0_body_id, s);
            string m_sub_thumb_1_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_1_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_1_body_id, s);
            string m_sub_little_0_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_0_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_0_collider_id, s);
            string m_sub_index_2_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_2_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_2_joint_id, s);
            string m_sub_middle_1_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_1_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_1_body_id, s);
            string m_sub_middle_2_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_2_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_2_body_id, s);
            string m_sub_annular_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_joint_id, s);
            string m_sub_palm_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_palm_joint_key, s);
            // The 9th ref goes to m_sub_palm_joint_id.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_palm_joint_id, s);
            string m_sub_index_0_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_0_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_0_joint_id, s);
            string m_sub_index_2_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_2_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_2_body_id, s);
            string m_sub_little_2_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_2_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_2_collider_id, s);
            string m_sub_annular_1_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_1_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_1_joint_id, s);
            string m_sub_index_1_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_1_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_1_collider_id, s);
            string m_sub_annular_0_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_0_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_0_joint_id, s);
            string m_sub_thumb_2_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_2_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_2_collider_id, s);
            string m_sub_little_3_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_3_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_3_collider_id, s);
            string m_sub_palm_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_palm_body_key, s);
            // The 18th ref goes to m_sub_palm_body_id, matching pair 18 in serialize.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_palm_body_id, s);
            string m_sub_thumb_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_joint_id, s);
            string m_sub_thumb_2_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_2_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_2_body_id, s);
            string m_sub_annular_1_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_1_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_1_collider_id, s);
            string m_sub_thumb_3_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_3_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_3_collider_id, s);
            string m_sub_index_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_body_id, s);
            string m_sub_annular_2_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_2_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_2_collider_id, s);
            string m_sub_middle_0_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_0_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_0_collider_id, s);
            string m_sub_little_3_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_3_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_3_body_id, s);
            string m_sub_little_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_joint_key, s);
            // The 27th ref goes to m_sub_little_joint_id.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_joint_id, s);
            string m_sub_thumb_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_body_id, s);
            string m_sub_middle_3_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_3_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_3_body_id, s);
            string m_sub_little_3_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_3_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_3_joint_id, s);
            string m_sub_thumb_0_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_0_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_0_joint_id, s);
            string m_sub_index_0_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_0_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_0_body_id, s);
            string m_sub_thumb_3_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_3_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_3_joint_id, s);
            string m_sub_index_1_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_1_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_1_body_id, s);
            string m_sub_little_1_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_1_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_1_joint_id, s);
            string m_sub_index_0_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_0_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_0_collider_id, s);
            string m_sub_thumb_1_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_1_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_1_collider_id, s);
            string m_sub_little_2_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_2_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_2_joint_id, s);
            string m_sub_middle_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_joint_key, s);
            // The 39th ref goes to m_sub_middle_joint_id.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_joint_id, s);
            string m_sub_annular_3_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_3_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_3_body_id, s);
            string m_sub_annular_2_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_2_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_2_body_id, s);
            string m_sub_middle_2_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_2_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_2_collider_id, s);
            string m_sub_annular_2_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_2_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_2_joint_id, s);
            string m_sub_middle_0_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_0_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_0_joint_id, s);
            string m_sub_little_0_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_0_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_0_joint_id, s);
            string m_sub_little_2_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_2_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_2_body_id, s);
            string m_sub_palm_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_palm_collider_key, s);
            // The 47th ref goes to m_sub_palm_collider_id.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_palm_collider_id, s);
            string m_sub_thumb_2_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_2_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_2_joint_id, s);
            string m_sub_little_1_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_1_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_1_collider_id, s);
            string m_sub_index_3_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_3_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_3_collider_id, s);
            string m_sub_annular_1_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_1_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_1_body_id, s);
            string m_sub_annular_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_body_id, s);
            string m_sub_annular_3_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_3_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_3_joint_id, s);
            string m_sub_little_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_body_id, s);
            string m_sub_index_2_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_2_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_2_collider_id, s);
            string m_sub_index_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_joint_key, s);
            // The 56th ref goes to m_sub_index_joint_id.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_joint_id, s);
            string m_sub_index_3_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_3_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_3_body_id, s);
            string m_sub_annular_0_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_0_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_0_collider_id, s);
            string m_sub_middle_1_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_1_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_1_joint_id, s);
            string m_sub_middle_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_body_id, s);
            string m_sub_thumb_0_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_0_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_0_body_id, s);
            string m_sub_middle_3_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_3_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_3_joint_id, s);
            string m_sub_middle_1_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_1_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_1_collider_id, s);
            string m_sub_middle_3_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_3_collider_key, s);
            // The 64th ref goes to m_sub_middle_3_collider_id.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_3_collider_id, s);
            string m_sub_index_3_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_index_3_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_index_3_joint_id, s);
            string m_sub_middle_2_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_middle_2_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_middle_2_joint_id, s);
            string m_sub_thumb_3_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_3_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_3_body_id, s);
            string m_sub_thumb_0_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_0_collider_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_0_collider_id, s);
            string m_sub_little_0_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_0_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_0_body_id, s);
            string m_sub_annular_0_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_0_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_0_body_id, s);
            string m_sub_little_1_body_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_little_1_body_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_little_1_body_id, s);
            string m_sub_thumb_1_joint_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_thumb_1_joint_key, s);
            s += xde_types.xde_ref.deserialize(src, ref m_sub_thumb_1_joint_id, s);
            string m_sub_annular_3_collider_key = "";
            s += xde_types.xde_string.deserialize(src, ref m_sub_annular_3_collider_key, s);
            // The 73rd and last ref. After it, the stream must hold the "parameters" key and its
            // map header.
            s += xde_types.xde_ref.deserialize(src, ref m_sub_annular_3_collider_id, s);
            string parameters_key = "";
            // Reads the "parameters" key into its own local, which is then dropped.
            s += xde_types.xde_string.deserialize(src, ref parameters_key, s);
            // Consumes the empty parameters map header; its count is ignored.
            s += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, s, ref map_size);
            // Returns the number of bytes consumed, relative to offset. If the hand's data starts
            // at offset 20 and spans 900 bytes, s ends at 920 and the method returns 900, so the
            // caller can move on to the next item.
            return s - offset;
        }

        /// <summary>
        /// Must run after deserialize, and after the referenced components exist in the client. It
        /// replaces every sub component field with the component registered under the stored id.
        /// </summary>
        public override void setup_references()
        {
            // The base references are resolved first, keeping the same order as in
            // deserialization.
            base.setup_references();
            // An id of -1, written for unset parameters, is passed to getComponent as is. What
            // comes back for it depends on the client.
            hand_parameters = (HandParameters)m_client.getComponent(m_hand_parameters_id);
            // The casts assume each stored id names a component of the expected type; a mismatch
            // throws InvalidCastException here.
            m_sub_index_1_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_index_1_joint_id);
            // Each lookup below uses only its own stored id. The order matches the constructor
            // only for consistency. An id still at its default 0, because deserialize never ran,
            // is looked up as 0.
            m_sub_middle_0_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_middle_0_body_id);
            m_sub_thumb_1_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thumb_1_body_id);
            m_sub_little_0_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_little_0_collider_id);
            m_sub_index_2_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_index_2_joint_id);
            m_sub_middle_1_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_middle_1_body_id);
            m_sub_middle_2_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_middle_2_body_id);
            m_sub_annular_joint = (xde.client.core.FixedJoint)m_client.getComponent(m_sub_annular_joint_id);
            // palm_joint is the only lookup cast to FreeJoint.
            m_sub_palm_joint = (xde.client.core.FreeJoint)m_client.getComponent(m_sub_palm_joint_id);
            m_sub_index_0_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_index_0_joint_id);
            m_sub_index_2_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_index_2_body_id);
            m_sub_little_2_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_little_2_collider_id);
            m_sub_annular_1_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_annular_1_joint_id);
            m_sub_index_1_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_index_1_collider_id);
            m_sub_annular_0_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_annular_0_joint_id);
            m_sub_thumb_2_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thumb_2_collider_id);
            m_sub_little_3_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_little_3_collider_id);
            // Only the field is reassigned. This method sets no child_body, parent_body or
            // rigid_body values, so the links on the resolved objects are whatever those objects
            // already carry.
            m_sub_palm_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_palm_body_id);
            m_sub_thumb_joint = (xde.client.core.FixedJoint)m_client.getComponent(m_sub_thumb_joint_id);
            m_sub_thumb_2_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thumb_2_body_id);
            m_sub_annular_1_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_annular_1_collider_id);
            m_sub_thumb_3_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thumb_3_collider_id);
            m_sub_index_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_index_body_id);
            m_sub_annular_2_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_annular_2_collider_id);
            m_sub_middle_0_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_middle_0_collider_id);
            m_sub_little_3_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_little_3_body_id);
            m_sub_little_joint = (xde.client.core.FixedJoint)m_client.getComponent(m_sub_little_joint_id);
            m_sub_thumb_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thumb_body_id);
            m_sub_middle_3_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_middle_3_body_id);
            m_sub_little_3_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_little_3_joint_id);
            m_sub_thumb_0_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_thumb_0_joint_id);
            m_sub_index_0_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_index_0_body_id);
            m_sub_thumb_3_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_thumb_3_joint_id);
            m_sub_index_1_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_index_1_body_id);
            m_sub_little_1_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_little_1_joint_id);
            m_sub_index_0_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_index_0_collider_id);
            m_sub_thumb_1_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thumb_1_collider_id);
            m_sub_little_2_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_little_2_joint_id);
            // middle_joint is resolved as a FixedJoint, like the other four finger fixed joints.
            m_sub_middle_joint = (xde.client.core.FixedJoint)m_client.getComponent(m_sub_middle_joint_id);
            m_sub_annular_3_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_annular_3_body_id);
            m_sub_annular_2_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_annular_2_body_id);
            m_sub_middle_2_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_middle_2_collider_id);
            m_sub_annular_2_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_annular_2_joint_id);
            m_sub_middle_0_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_middle_0_joint_id);
            m_sub_little_0_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_little_0_joint_id);
            m_sub_little_2_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_little_2_body_id);
            m_sub_palm_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_palm_collider_id);
            m_sub_thumb_2_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_thumb_2_joint_id);
            m_sub_little_1_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_little_1_collider_id);
            m_sub_index_3_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_index_3_collider_id);
            m_sub_annular_1_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_annular_1_body_id);
            m_sub_annular_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_annular_body_id);
            m_sub_annular_3_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_annular_3_joint_id);
            m_sub_little_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_little_body_id);
            m_sub_index_2_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_index_2_collider_id);
            m_sub_index_joint = (xde.client.core.FixedJoint)m_client.getComponent(m_sub_index_joint_id);
            m_sub_index_3_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_index_3_body_id);
            m_sub_annular_0_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_annular_0_collider_id);
            m_sub_middle_1_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_middle_1_joint_id);
            m_sub_middle_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_middle_body_id);
            m_sub_thumb_0_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thumb_0_body_id);
            m_sub_middle_3_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_middle_3_joint_id);
            m_sub_middle_1_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_middle_1_collider_id);
            m_sub_middle_3_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_middle_3_collider_id);
            m_sub_index_3_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_index_3_joint_id);
            m_sub_middle_2_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_middle_2_joint_id);
            m_sub_thumb_3_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_thumb_3_body_id);
            m_sub_thumb_0_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_thumb_0_collider_id);
            m_sub_little_0_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_little_0_body_id);
            m_sub_annular_0_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_annular_0_body_id);
            m_sub_little_1_body = (xde.client.core.RigidBody)m_client.getComponent(m_sub_little_1_body_id);
            m_sub_thumb_1_joint = (xde.client.core.HingeJoint)m_client.getComponent(m_sub_thumb_1_joint_id);
            // Last of the 73 lookups. After it returns, getSubComponents and the next serialize
            // use the resolved objects and their ids instead of the ones the constructor created.
            m_sub_annular_3_collider = (xde.client.core.Collider)m_client.getComponent(m_sub_annular_3_collider_id);
        }

        /// <summary>
        /// This type carries no state of its own to update. It returns 0, meaning no bytes of the
        /// buffer are consumed.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            //AUTOCODEGEN BEGIN UPDATE_STATE
            int r = 0;
            //AUTOCODEGEN END UPDATE_STATE
            return r;
        }

        /// <summary>
        /// Backing store for Published; it starts false.
        /// </summary>
        bool new_published = false;
        /// <summary>
        /// A plain get and set wrapper; changing it has no other effect in this class.
        /// </summary>
        public bool Published { get { return new_published; } set { new_published = value; } }
                                                 /// <summary>
                                                 /// Asks the server to run updateMorphology on this
                                                 /// hand, identified by the key built in the
                                                 /// constructor.
                                                 /// </summary>
                                                 public async Task<int> call_updateMorphologyAsync()
        {
            // The started and ended callbacks are called without a null check, so both delegates
            // must be set on the client.
            m_client.onOperationStarted.Invoke("updateMorphology");
            // If this call throws, onOperationEnded is skipped and the exception reaches the
            // caller. Listeners then see a start without a matching end.
            int ret = await m_client.XsmClient.call_operation<int>(op_key_updateMorphology);
            // Reached only after the awaited call completes. With no ConfigureAwait, this
            // continuation runs on the caller's captured synchronization context when there is
            // one.
            m_client.onOperationEnded.Invoke("updateMorphology");;
            // Returns the server's int result unchanged; its value is not checked here.
            return ret;
        }

    }
}
