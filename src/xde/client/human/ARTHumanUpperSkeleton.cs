/*
 * Defines a client-side component for an upper-body humanoid skeleton made of 33 core
 * sub-components: 11 rigid bodies, 11 colliders and 11 joints. The constructor creates them
 * through the client, then links each collider to its body and each joint to its child body and,
 * except for the root free joint, its parent body, forming a tree rooted at the thoracic_spine_1
 * body. size, serialize and deserialize all walk one fixed five-entry map layout: component data,
 * base data, an empty references map, the sub-component id map and three parameters. The three
 * must stay in step. After deserialize has filled the _id fields, setup_references swaps every
 * sub-component field for the instance the client holds under that id, while
 * call_updateMorphologyAsync sends a remote operation keyed by this component's id and brackets it
 * with the client's start and end callbacks.
 */
namespace xde.client.human
{
  using xde.client.core;
  using System.Collections.Generic; //Needed for sub component references;
  using almedor.serialization.msgpack;
  using System;

  /// <summary>
  /// Extends Humanoid, whose own size, serialize, deserialize and setup_references handle the
  /// nested "parent" value and its references; this class adds the skeleton's sub-components and
  /// parameters around them.
  /// </summary>
  public class ARTHumanUpperSkeleton : Humanoid
  {
      /// <summary>
      /// Hides the base class's static Type with this component's type string; static members do
      /// not dispatch virtually, so code holding a base-typed reference must go through getType to
      /// see this value.
      /// </summary>
      public static new string Type {
          get { return "human/ARTHumanUpperSkeleton"; }
      }

      /// <summary>
      /// Instance-level access to the type string, so a caller holding this object through a base
      /// type still gets "human/ARTHumanUpperSkeleton".
      /// </summary>
      public override string getType() {
          return Type;
      }

      /// <summary>
      /// Stores the given component data as is; size and serialize write it as the first map entry,
      /// and a later deserialize overwrites whatever was filled here.
      /// </summary>
      public void FillComponentData(xde_types.component_data data) {
          m_xsm_component_data = data;
      }

      /// <summary>
      /// Each sub-component is held as an object field plus a matching _id field. The object is
      /// what the constructor creates and what size and serialize read ids from via getId(); the
      /// _id field is written only by deserialize and read only by setup_references to re-resolve
      /// the object.
      /// </summary>
      public xde.client.core.Collider m_sub_right_hand_collider;
      public long m_sub_right_hand_collider_id;
      public xde.client.core.Collider m_sub_left_forearm_collider;
      public long m_sub_left_forearm_collider_id;
      public xde.client.core.RigidBody m_sub_right_arm_body;
      public long m_sub_right_arm_body_id;
      public xde.client.core.Collider m_sub_left_clavicular_collider;
      public long m_sub_left_clavicular_collider_id;
      public xde.client.core.RigidBody m_sub_right_forearm_body;
      public long m_sub_right_forearm_body_id;
      /// <summary>
      /// The only FreeJoint: the constructor gives it a child body (thoracic_spine_1) but no
      /// parent, which makes that body the root of the joint tree.
      /// </summary>
      public xde.client.core.FreeJoint m_sub_thoracic_spine_1_joint;
      public long m_sub_thoracic_spine_1_joint_id;
      public xde.client.core.RigidBody m_sub_neck_body;
      public long m_sub_neck_body_id;
      public xde.client.core.Collider m_sub_head_collider;
      public long m_sub_head_collider_id;
      public xde.client.core.RigidBody m_sub_right_hand_body;
      public long m_sub_right_hand_body_id;
      /// <summary>
      /// Hand, arm and neck joints are SerialHinge3, while forearm, head and clavicular joints are
      /// SerialHinge2; the casts in the constructor and setup_references must agree with these
      /// field types.
      /// </summary>
      public xde.client.core.SerialHinge3 m_sub_right_hand_joint;
      public long m_sub_right_hand_joint_id;
      public xde.client.core.RigidBody m_sub_left_forearm_body;
      public long m_sub_left_forearm_body_id;
      public xde.client.core.RigidBody m_sub_left_clavicular_body;
      public long m_sub_left_clavicular_body_id;
      public xde.client.core.SerialHinge3 m_sub_right_arm_joint;
      public long m_sub_right_arm_joint_id;
      public xde.client.core.Collider m_sub_right_arm_collider;
      public long m_sub_right_arm_collider_id;
      public xde.client.core.SerialHinge2 m_sub_right_forearm_joint;
      public long m_sub_right_forearm_joint_id;
      public xde.client.core.Collider m_sub_thoracic_spine_1_collider;
      public long m_sub_thoracic_spine_1_collider_id;
      public xde.client.core.RigidBody m_sub_right_clavicular_body;
      public long m_sub_right_clavicular_body_id;
      public xde.client.core.SerialHinge2 m_sub_head_joint;
      public long m_sub_head_joint_id;
      public xde.client.core.SerialHinge2 m_sub_right_clavicular_joint;
      public long m_sub_right_clavicular_joint_id;
      public xde.client.core.SerialHinge2 m_sub_left_forearm_joint;
      public long m_sub_left_forearm_joint_id;
      public xde.client.core.SerialHinge3 m_sub_neck_joint;
      public long m_sub_neck_joint_id;
      public xde.client.core.Collider m_sub_left_hand_collider;
      public long m_sub_left_hand_collider_id;
      public xde.client.core.Collider m_sub_right_clavicular_collider;
      public long m_sub_right_clavicular_collider_id;
      public xde.client.core.RigidBody m_sub_left_hand_body;
      public long m_sub_left_hand_body_id;
      public xde.client.core.SerialHinge3 m_sub_left_arm_joint;
      public long m_sub_left_arm_joint_id;
      public xde.client.core.Collider m_sub_right_forearm_collider;
      public long m_sub_right_forearm_collider_id;
      public xde.client.core.Collider m_sub_left_arm_collider;
      public long m_sub_left_arm_collider_id;
      public xde.client.core.Collider m_sub_neck_collider;
      public long m_sub_neck_collider_id;
      /// <summary>
      /// Root body of the tree: child of the free joint and parent of the neck joint and both
      /// clavicular joints.
      /// </summary>
      public xde.client.core.RigidBody m_sub_thoracic_spine_1_body;
      public long m_sub_thoracic_spine_1_body_id;
      public xde.client.core.SerialHinge2 m_sub_left_clavicular_joint;
      public long m_sub_left_clavicular_joint_id;
      public xde.client.core.SerialHinge3 m_sub_left_hand_joint;
      public long m_sub_left_hand_joint_id;
      public xde.client.core.RigidBody m_sub_head_body;
      public long m_sub_head_body_id;
      public xde.client.core.RigidBody m_sub_left_arm_body;
      public long m_sub_left_arm_body_id;

      /// <summary>
      /// Parameters, written under "parameters" in the order arthuman_file, body_mass,
      /// useInternalHands; each starts from its xde_types default_value until deserialize
      /// overwrites it.
      /// </summary>
      public string p_arthuman_file = xde_types.xde_string.default_value();
      public double p_body_mass = xde_types.xde_double.default_value();
      public bool p_useInternalHands = xde_types.xde_bool.default_value();

      /// <summary>
      /// Creates every sub-component before wiring any of them, because the wiring references
      /// bodies that are created later in the list; for example, the right hand collider is created
      /// before the right hand body it is linked to.
      /// </summary>
      public ARTHumanUpperSkeleton(XdeClient client, long id)
      : base(client, id)
      {
          // Each CreateComponent result is cast to the field's type; an explicit cast throws
          // InvalidCastException if the client returns an object of another type for that type
          // string.
          m_sub_right_hand_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_left_forearm_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_right_arm_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_left_clavicular_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_right_forearm_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_thoracic_spine_1_joint = (xde.client.core.FreeJoint) client.CreateComponent("core/FreeJoint");
          m_sub_neck_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_head_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_right_hand_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_right_hand_joint = (xde.client.core.SerialHinge3) client.CreateComponent("core/SerialHinge3");
          m_sub_left_forearm_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_left_clavicular_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_right_arm_joint = (xde.client.core.SerialHinge3) client.CreateComponent("core/SerialHinge3");
          m_sub_right_arm_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_right_forearm_joint = (xde.client.core.SerialHinge2) client.CreateComponent("core/SerialHinge2");
          m_sub_thoracic_spine_1_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_right_clavicular_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_head_joint = (xde.client.core.SerialHinge2) client.CreateComponent("core/SerialHinge2");
          m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2) client.CreateComponent("core/SerialHinge2");
          m_sub_left_forearm_joint = (xde.client.core.SerialHinge2) client.CreateComponent("core/SerialHinge2");
          m_sub_neck_joint = (xde.client.core.SerialHinge3) client.CreateComponent("core/SerialHinge3");
          m_sub_left_hand_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_right_clavicular_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_left_hand_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_left_arm_joint = (xde.client.core.SerialHinge3) client.CreateComponent("core/SerialHinge3");
          m_sub_right_forearm_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_left_arm_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_neck_collider = (xde.client.core.Collider) client.CreateComponent("core/Collider");
          m_sub_thoracic_spine_1_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2) client.CreateComponent("core/SerialHinge2");
          m_sub_left_hand_joint = (xde.client.core.SerialHinge3) client.CreateComponent("core/SerialHinge3");
          m_sub_head_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");
          m_sub_left_arm_body = (xde.client.core.RigidBody) client.CreateComponent("core/RigidBody");

          // Every collider points at the body of its own part, and every joint gets its own part's
          // body as child and the body one step toward the spine as parent: hand to forearm,
          // forearm to arm, arm to clavicular, clavicular to thoracic_spine_1, head to neck, neck
          // to thoracic_spine_1.
          m_sub_right_hand_collider.rigid_body = m_sub_right_hand_body;
          m_sub_left_forearm_collider.rigid_body = m_sub_left_forearm_body;
          m_sub_left_clavicular_collider.rigid_body = m_sub_left_clavicular_body;
          // Only child_body is set for the free joint, so thoracic_spine_1 has no parent body in
          // this tree.
          m_sub_thoracic_spine_1_joint.child_body = m_sub_thoracic_spine_1_body;
          m_sub_head_collider.rigid_body = m_sub_head_body;
          m_sub_right_hand_joint.child_body = m_sub_right_hand_body;
          m_sub_right_hand_joint.parent_body = m_sub_right_forearm_body;
          m_sub_right_arm_joint.child_body = m_sub_right_arm_body;
          m_sub_right_arm_joint.parent_body = m_sub_right_clavicular_body;
          m_sub_right_arm_collider.rigid_body = m_sub_right_arm_body;
          m_sub_right_forearm_joint.child_body = m_sub_right_forearm_body;
          m_sub_right_forearm_joint.parent_body = m_sub_right_arm_body;
          m_sub_thoracic_spine_1_collider.rigid_body = m_sub_thoracic_spine_1_body;
          m_sub_head_joint.child_body = m_sub_head_body;
          m_sub_head_joint.parent_body = m_sub_neck_body;
          m_sub_right_clavicular_joint.child_body = m_sub_right_clavicular_body;
          m_sub_right_clavicular_joint.parent_body = m_sub_thoracic_spine_1_body;
          m_sub_left_forearm_joint.child_body = m_sub_left_forearm_body;
          m_sub_left_forearm_joint.parent_body = m_sub_left_arm_body;
          m_sub_neck_joint.child_body = m_sub_neck_body;
          m_sub_neck_joint.parent_body = m_sub_thoracic_spine_1_body;
          m_sub_left_hand_collider.rigid_body = m_sub_left_hand_body;
          m_sub_right_clavicular_collider.rigid_body = m_sub_right_clavicular_body;
          m_sub_left_arm_joint.child_body = m_sub_left_arm_body;
          m_sub_left_arm_joint.parent_body = m_sub_left_clavicular_body;
          m_sub_right_forearm_collider.rigid_body = m_sub_right_forearm_body;
          m_sub_left_arm_collider.rigid_body = m_sub_left_arm_body;
          m_sub_neck_collider.rigid_body = m_sub_neck_body;
          m_sub_left_clavicular_joint.child_body = m_sub_left_clavicular_body;
          m_sub_left_clavicular_joint.parent_body = m_sub_thoracic_spine_1_body;
          m_sub_left_hand_joint.child_body = m_sub_left_hand_body;
          m_sub_left_hand_joint.parent_body = m_sub_left_forearm_body;
          // Operation key built from this component's id; id 42, for example, gives
          // "xsm.human.ARTHumanUpperSkeleton.42.operation.updateMorphology". It is set once here,
          // so call_updateMorphologyAsync always uses the id returned at construction time.
          this.op_key_updateMorphology = "xsm.human.ARTHumanUpperSkeleton." + getId() + ".operation.updateMorphology";
      }
      /// <summary>
      /// Returns the 33 sub-component objects in a fixed order that is index-aligned with
      /// getSubComponentsEntities, so reordering, adding or removing an entry in one list must be
      /// mirrored in the other.
      /// </summary>
      public override List<IClientComponent> getSubComponents()
      {
          // A new list is built on each call, so changes to the returned list do not touch the
          // fields.
          return new List<IClientComponent>(){
              m_sub_right_hand_collider,
              m_sub_left_forearm_collider,
              m_sub_right_arm_body,
              m_sub_left_clavicular_collider,
              m_sub_right_forearm_body,
              m_sub_thoracic_spine_1_joint,
              m_sub_neck_body,
              m_sub_head_collider,
              m_sub_right_hand_body,
              m_sub_right_hand_joint,
              m_sub_left_forearm_body,
              m_sub_left_clavicular_body,
              m_sub_right_arm_joint,
              m_sub_right_arm_collider,
              m_sub_right_forearm_joint,
              m_sub_thoracic_spine_1_collider,
              m_sub_right_clavicular_body,
              m_sub_head_joint,
              m_sub_right_clavicular_joint,
              m_sub_left_forearm_joint,
              m_sub_neck_joint,
              m_sub_left_hand_collider,
              m_sub_right_clavicular_collider,
              m_sub_left_hand_body,
              m_sub_left_arm_joint,
              m_sub_right_forearm_collider,
              m_sub_left_arm_collider,
              m_sub_neck_collider,
              m_sub_thoracic_spine_1_body,
              m_sub_left_clavicular_joint,
              m_sub_left_hand_joint,
              m_sub_head_body,
              m_sub_left_arm_body
          };
      }

      /// <summary>
      /// Parallel to getSubComponents: entry i names the body part of component i, e.g. index 9 is
      /// right_hand_joint and maps to "right_hand". Each part appears three times, for its body,
      /// collider and joint, giving 11 distinct names over 33 entries.
      /// </summary>
      public override List<string> getSubComponentsEntities()
      {
          return new List<string>(){
              "right_hand",
              "left_forearm",
              "right_arm",
              "left_clavicular",
              "right_forearm",
              "thoracic_spine_1",
              "neck",
              "head",
              "right_hand",
              "right_hand",
              "left_forearm",
              "left_clavicular",
              "right_arm",
              "right_arm",
              "right_forearm",
              "thoracic_spine_1",
              "right_clavicular",
              "head",
              "right_clavicular",
              "left_forearm",
              "neck",
              "left_hand",
              "right_clavicular",
              "left_hand",
              "left_arm",
              "right_forearm",
              "left_arm",
              "neck",
              "thoracic_spine_1",
              "left_clavicular",
              "left_hand",
              "head",
              "left_arm"
          };
      }

      /// <summary>
      /// Computes the exact byte count serialize will write, by summing the sizes of the same
      /// headers, keys and values in the same order. Any entry added, removed or reordered in
      /// serialize must be mirrored here, or this count and the written length no longer agree.
      /// </summary>
      public override int size()
      {
          // A plain running total that starts at zero; unlike serialize, no offset is involved.
          int total_size = 0;
          // Top-level map header for the 5 entries component_data, parent, references,
          // sub_components and parameters.
          total_size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
          { string s = "component_data"; total_size += xde_types.xde_string.size(ref s); }
          // Depends on the current m_xsm_component_data, so the result holds only until
          // FillComponentData or deserialize replaces it.
          total_size += xde_types.xde_component_data.size(ref m_xsm_component_data);
          { string s = "parent"; total_size += xde_types.xde_string.size(ref s); }
          // The base class's full encoded size is counted as the value of "parent".
          total_size += base.size();
          { string s = "references"; total_size += xde_types.xde_string.size(ref s); }
          // The references map has no entries, so it costs only its header.
          total_size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
          { string s = "sub_components"; total_size += xde_types.xde_string.size(ref s); }
          // 33 key/ref pairs follow. Each key is the field name without the m_sub_ prefix, and
          // each ref is sized from the object's live getId(). Literals and ids are copied into
          // locals first because the size methods take their argument by ref, and C# cannot pass a
          // literal or a method's return value by ref.
          total_size += almedor.serialization.msgpack.xsm_headers.headerSize3(33);
          { string s = "right_hand_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_hand_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_forearm_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_forearm_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_arm_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_arm_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_clavicular_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_clavicular_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_forearm_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_forearm_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "thoracic_spine_1_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_thoracic_spine_1_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "neck_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_neck_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "head_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_head_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_hand_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_hand_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_hand_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_hand_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_forearm_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_forearm_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_clavicular_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_clavicular_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_arm_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_arm_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_arm_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_arm_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_forearm_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_forearm_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "thoracic_spine_1_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_thoracic_spine_1_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_clavicular_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_clavicular_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "head_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_head_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_clavicular_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_clavicular_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_forearm_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_forearm_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "neck_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_neck_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_hand_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_hand_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_clavicular_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_clavicular_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_hand_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_hand_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_arm_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_arm_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "right_forearm_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_right_forearm_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_arm_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_arm_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "neck_collider"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_neck_collider.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "thoracic_spine_1_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_thoracic_spine_1_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_clavicular_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_clavicular_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_hand_joint"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_hand_joint.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "head_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_head_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "left_arm_body"; total_size += xde_types.xde_string.size(ref s); } { long l = m_sub_left_arm_body.getId(); total_size += xde_types.xde_ref.size(ref l); }
          { string s = "parameters"; total_size += xde_types.xde_string.size(ref s); }
          // Parameter map with 3 entries; the string, double and bool sizes come from the live
          // field values, so a longer p_arthuman_file raises the total.
          total_size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
          { string s = "arthuman_file"; total_size += xde_types.xde_string.size(ref s); } total_size += xde_types.xde_string.size(ref p_arthuman_file);
          { string s = "body_mass"; total_size += xde_types.xde_string.size(ref s); } total_size += xde_types.xde_double.size(ref p_body_mass);
          { string s = "useInternalHands"; total_size += xde_types.xde_string.size(ref s); } total_size += xde_types.xde_bool.size(ref p_useInternalHands);
          // Equals what serialize returns for the same state, which is the number of bytes it
          // writes from its offset.
          return total_size;
      }

      /// <summary>
      /// Writes the component into dest starting at offset and returns the number of bytes written.
      /// total_size acts as the write cursor, not a size: it starts at offset, and each call
      /// returns the bytes it wrote, which move the cursor on. For example, offset 100 with 250
      /// bytes written leaves the cursor at 350 and returns 250.
      /// </summary>
      public override int serialize(byte[] dest, int offset)
      {
          int total_size = offset;
          // The header count 5 must equal the number of key/value pairs written below, and size()
          // uses the same count.
          total_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,total_size);
            total_size += xde_types.xde_string.serialize(dest, "component_data", total_size);
            total_size += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, total_size);
            total_size += xde_types.xde_string.serialize(dest, "parent" ,total_size);
            // The base class writes its own encoding at the cursor, and its returned length
            // advances the cursor like any other value.
            total_size += base.serialize(dest, total_size);
            total_size += xde_types.xde_string.serialize(dest, "references", total_size);
            // Empty references map: a header with count 0 and no pairs after it.
            total_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,total_size);
            total_size += xde_types.xde_string.serialize(dest, "sub_components", total_size);
            // Ids are taken from the objects via getId(), not from the _id fields, so the output
            // reflects whichever objects are currently held.
            total_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,33,total_size);
              // Key strings here must match those in size() character for character, since each
              // key's encoded length is part of that total.
              total_size += xde_types.xde_string.serialize(dest, "right_hand_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_hand_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_forearm_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_forearm_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_arm_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_arm_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_clavicular_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_clavicular_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_forearm_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_forearm_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "thoracic_spine_1_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_thoracic_spine_1_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "neck_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_neck_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "head_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_head_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_hand_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_hand_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_hand_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_hand_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_forearm_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_forearm_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_clavicular_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_clavicular_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_arm_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_arm_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_arm_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_arm_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_forearm_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_forearm_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "thoracic_spine_1_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_thoracic_spine_1_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_clavicular_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_clavicular_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "head_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_head_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_clavicular_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_clavicular_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_forearm_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_forearm_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "neck_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_neck_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_hand_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_hand_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_clavicular_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_clavicular_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_hand_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_hand_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_arm_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_arm_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "right_forearm_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_right_forearm_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_arm_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_arm_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "neck_collider", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_neck_collider.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "thoracic_spine_1_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_thoracic_spine_1_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_clavicular_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_clavicular_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_hand_joint", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_hand_joint.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "head_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_head_body.getId(), total_size);
              total_size += xde_types.xde_string.serialize(dest, "left_arm_body", total_size); total_size += xde_types.xde_ref.serialize(dest, m_sub_left_arm_body.getId(), total_size);
            total_size += xde_types.xde_string.serialize(dest, "parameters", total_size);
            // Parameters are written last, in the order deserialize reads them back.
            total_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,3,total_size);
              total_size += xde_types.xde_string.serialize(dest, "arthuman_file", total_size); total_size += xde_types.xde_string.serialize(dest,p_arthuman_file, total_size);
              // body_mass is encoded as a double and useInternalHands as a bool, matching the size
              // calls for the same fields.
              total_size += xde_types.xde_string.serialize(dest, "body_mass", total_size); total_size += xde_types.xde_double.serialize(dest,p_body_mass, total_size);
              total_size += xde_types.xde_string.serialize(dest, "useInternalHands", total_size); total_size += xde_types.xde_bool.serialize(dest,p_useInternalHands, total_size);
          // Subtracting the starting offset turns the cursor back into a length, matching size().
          return total_size - offset;
      }

      /// <summary>
      /// Reads the layout serialize writes, purely by position. Every key is read into the scratch
      /// string s and overwritten, and every map count is read into r and not checked, so fields
      /// receive values in the order serialize wrote them, whatever the key text. Returns the
      /// number of bytes consumed from offset.
      /// </summary>
      public override int deserialize(byte[] src, int offset)
      {
          int total_size = offset;
          // Scratch holders for map counts and key strings; their values are never used.
          int r=0;
          string s = "";
          // Top-level header; its count of 5 is read into r but not compared.
          total_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, total_size, ref r);
            total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
            // Replaces any data stored earlier by FillComponentData.
            total_size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, total_size);
            total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
            // The base class reads its own nested value and returns how many bytes it used, which
            // moves the cursor past it.
            total_size += base.deserialize(src, total_size);
            total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
            // The references map is read as a header only; no pairs are read after it.
            total_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, total_size, ref r);
              total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
              // Sub-component refs land only in the _id fields; the object fields keep pointing at
              // the constructor's instances until setup_references runs.
              total_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, total_size, ref r);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                // Pair order matches serialize: the first pair fills m_sub_right_hand_collider_id
                // and the 33rd fills m_sub_left_arm_body_id.
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_hand_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_forearm_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_arm_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_clavicular_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_forearm_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_neck_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_head_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_hand_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_hand_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_forearm_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_clavicular_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_arm_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_arm_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_forearm_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_clavicular_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_head_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_clavicular_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_forearm_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_neck_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_hand_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_clavicular_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_hand_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_arm_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_right_forearm_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_arm_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_neck_collider_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_thoracic_spine_1_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_clavicular_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_hand_joint_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_head_body_id, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_ref.deserialize(src, ref m_sub_left_arm_body_id, total_size);
              total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
              // The parameter values overwrite the three p_ fields in the order arthuman_file,
              // body_mass, useInternalHands.
              total_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, total_size, ref r);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_string.deserialize(src,ref p_arthuman_file, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_double.deserialize(src,ref p_body_mass, total_size);
                total_size += xde_types.xde_string.deserialize(src, ref s, total_size);
                total_size += xde_types.xde_bool.deserialize(src,ref p_useInternalHands, total_size);
          // Bytes consumed, so a caller can continue reading whatever follows this component.
          return total_size - offset;
      }
      /// <summary>
      /// Must run after deserialize, since it looks up each sub-component by the _id value
      /// deserialize read; before any deserialize those fields still hold 0, the default for long.
      /// </summary>
      public override void setup_references()
      {
          // The base class resolves its own references first.
          base.setup_references();
          // Each lookup replaces the constructor's instance with the one the client holds under
          // that id, and the cast throws InvalidCastException if that instance is of another type.
          // Only the fields are swapped; rigid_body, child_body and parent_body are not set on the
          // resolved instances here.
          m_sub_right_hand_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_right_hand_collider_id);
          m_sub_left_forearm_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_left_forearm_collider_id);
          m_sub_right_arm_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_right_arm_body_id);
          m_sub_left_clavicular_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_left_clavicular_collider_id);
          m_sub_right_forearm_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_right_forearm_body_id);
          m_sub_thoracic_spine_1_joint = (xde.client.core.FreeJoint) m_client.getComponent(m_sub_thoracic_spine_1_joint_id);
          m_sub_neck_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_neck_body_id);
          m_sub_head_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_head_collider_id);
          m_sub_right_hand_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_right_hand_body_id);
          m_sub_right_hand_joint = (xde.client.core.SerialHinge3) m_client.getComponent(m_sub_right_hand_joint_id);
          m_sub_left_forearm_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_left_forearm_body_id);
          m_sub_left_clavicular_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_left_clavicular_body_id);
          m_sub_right_arm_joint = (xde.client.core.SerialHinge3) m_client.getComponent(m_sub_right_arm_joint_id);
          m_sub_right_arm_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_right_arm_collider_id);
          m_sub_right_forearm_joint = (xde.client.core.SerialHinge2) m_client.getComponent(m_sub_right_forearm_joint_id);
          m_sub_thoracic_spine_1_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_thoracic_spine_1_collider_id);
          m_sub_right_clavicular_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_right_clavicular_body_id);
          m_sub_head_joint = (xde.client.core.SerialHinge2) m_client.getComponent(m_sub_head_joint_id);
          m_sub_right_clavicular_joint = (xde.client.core.SerialHinge2) m_client.getComponent(m_sub_right_clavicular_joint_id);
          m_sub_left_forearm_joint = (xde.client.core.SerialHinge2) m_client.getComponent(m_sub_left_forearm_joint_id);
          m_sub_neck_joint = (xde.client.core.SerialHinge3) m_client.getComponent(m_sub_neck_joint_id);
          m_sub_left_hand_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_left_hand_collider_id);
          m_sub_right_clavicular_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_right_clavicular_collider_id);
          m_sub_left_hand_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_left_hand_body_id);
          m_sub_left_arm_joint = (xde.client.core.SerialHinge3) m_client.getComponent(m_sub_left_arm_joint_id);
          m_sub_right_forearm_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_right_forearm_collider_id);
          m_sub_left_arm_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_left_arm_collider_id);
          m_sub_neck_collider = (xde.client.core.Collider) m_client.getComponent(m_sub_neck_collider_id);
          m_sub_thoracic_spine_1_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_thoracic_spine_1_body_id);
          m_sub_left_clavicular_joint = (xde.client.core.SerialHinge2) m_client.getComponent(m_sub_left_clavicular_joint_id);
          m_sub_left_hand_joint = (xde.client.core.SerialHinge3) m_client.getComponent(m_sub_left_hand_joint_id);
          m_sub_head_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_head_body_id);
          m_sub_left_arm_body = (xde.client.core.RigidBody) m_client.getComponent(m_sub_left_arm_body_id);
      }

      /// <summary>
      /// Returns 0 without reading the buffer or calling the base class.
      /// </summary>
      public override int update_state(byte[] buffer, int offset)
      {
          return 0;
      }
      /// <summary>
      /// Get and set go straight to new_published, with no other effect.
      /// </summary>
      public bool Published {
          get {
              return new_published;
          }
          set {
              new_published = value;
          }
      }

      
    
      /// <summary>
      /// Raises onOperationStarted, awaits the remote call_operation with the key built in the
      /// constructor and the three arguments in order, then raises onOperationEnded and returns the
      /// int result. There is no try/finally, so if the call throws, the exception reaches the
      /// caller and onOperationEnded is not raised.
      /// </summary>
      public async System.Threading.Tasks.Task<int> call_updateMorphologyAsync(string arg_1, double arg_2, bool arg_3) {
          // Both callbacks get the same literal name, so listeners can pair start and end events
          // by it.
          m_client.onOperationStarted.Invoke("updateMorphology");
          // The generic arguments give the int result type first, then the string, double and bool
          // argument types, in the same order as the values passed.
          int ret = await m_client.XsmClient.call_operation<int, string, double, bool>(this.op_key_updateMorphology, arg_1, arg_2, arg_3);
          m_client.onOperationEnded.Invoke("updateMorphology");
          return ret;
      }
      

      /// <summary>
      /// Set once in the constructor from getId() and read only by call_updateMorphologyAsync.
      /// </summary>
      private string op_key_updateMorphology;

      /// <summary>
      /// Backing field for Published; it starts false, the default for bool.
      /// </summary>
      bool new_published;
  }
}
