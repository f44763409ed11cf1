/*
 * Models a lower human body as twenty-seven client-side physics parts (rigid bodies, colliders and
 * joints for the waist and for each thigh, leg, ankle and toes), plus an optional reference to a
 * morphological parameters component. The constructor asks the client to create every part and
 * then wires them: each joint gets a parent and a child body, and each collider gets a body,
 * giving on each side the chain waist, thigh, leg, ankle, toes. size, serialize and deserialize
 * work on one fixed map holding the component data, the base-class state, the morphology reference
 * and the sub-component ids, and all three must visit the same keys in the same order. deserialize
 * only records ids, so setup_references must run afterwards to turn those ids back into objects
 * through the client. The one remote operation, updateMorphology, is invoked through a key built
 * from this component's id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor;
using xde_types;
namespace xde.client.human
{
public class LowerBody : xde.client.core.Humanoid
{
/// <summary>
/// Hides the base class's static Type with this class's own type string. Code that reaches the
/// object through a base-class reference should call the virtual getType below, since a static
/// lookup there gets the base value.
/// </summary>
public new static string Type
{
    get
    {
        return "human/LowerBody";
    }
}

/// <summary>
/// Overrides the virtual lookup so the base-class string is never returned, even when the caller
/// holds a Humanoid reference.
/// </summary>
public override string getType()
{
    return Type;
}
/// <summary>
/// Optional link to a morphology component. It is null after construction and is set only by
/// setup_references. While it is null, size and serialize write the reference id as -1.
/// </summary>
public  xde.client.human.MorphologicalParameters morphological_parameters;
/// <summary>
/// Stores the record that size and serialize later emit under the "component_data" key. If it is
/// never called, whatever m_xsm_component_data already holds is written instead.
/// </summary>
public void FillComponentData(component_data data)
{
    m_xsm_component_data = data;
}
/// <summary>
/// Each sub-part is kept as a pair: the live object, and a long id that deserialize fills in. The
/// object field is only updated from its id when setup_references runs, so between those two calls
/// the pairs can disagree.
/// </summary>
public  xde.client.core.SerialHinge2 m_sub_left_leg_joint;
public  long m_sub_left_leg_joint_id;
public  xde.client.core.RigidBody m_sub_right_thigh_body;
public  long m_sub_right_thigh_body_id;
public  xde.client.core.SerialHinge2 m_sub_left_ankle_joint;
public  long m_sub_left_ankle_joint_id;
public  xde.client.core.SerialHinge3 m_sub_right_thigh_joint;
public  long m_sub_right_thigh_joint_id;
public  xde.client.core.Collider m_sub_left_leg_collider;
public  long m_sub_left_leg_collider_id;
public  xde.client.core.SerialHinge2 m_sub_right_leg_joint;
public  long m_sub_right_leg_joint_id;
public  xde.client.core.Collider m_sub_right_ankle_collider;
public  long m_sub_right_ankle_collider_id;
public  xde.client.core.RigidBody m_sub_left_ankle_body;
public  long m_sub_left_ankle_body_id;
public  xde.client.core.HingeJoint m_sub_right_toes_joint;
public  long m_sub_right_toes_joint_id;
public  xde.client.core.RigidBody m_sub_right_ankle_body;
public  long m_sub_right_ankle_body_id;
public  xde.client.core.Collider m_sub_waist_collider;
public  long m_sub_waist_collider_id;
public  xde.client.core.RigidBody m_sub_left_leg_body;
public  long m_sub_left_leg_body_id;
public  xde.client.core.RigidBody m_sub_right_toes_body;
public  long m_sub_right_toes_body_id;
public  xde.client.core.Collider m_sub_left_ankle_collider;
public  long m_sub_left_ankle_collider_id;
public  xde.client.core.RigidBody m_sub_left_toes_body;
public  long m_sub_left_toes_body_id;
public  xde.client.core.HingeJoint m_sub_left_toes_joint;
public  long m_sub_left_toes_joint_id;
public  xde.client.core.RigidBody m_sub_right_leg_body;
public  long m_sub_right_leg_body_id;
public  xde.client.core.RigidBody m_sub_waist_body;
public  long m_sub_waist_body_id;
public  xde.client.core.Collider m_sub_left_toes_collider;
public  long m_sub_left_toes_collider_id;
public  xde.client.core.Collider m_sub_left_thigh_collider;
public  long m_sub_left_thigh_collider_id;
public  xde.client.core.Collider m_sub_right_thigh_collider;
public  long m_sub_right_thigh_collider_id;
public  xde.client.core.SerialHinge2 m_sub_right_ankle_joint;
public  long m_sub_right_ankle_joint_id;
public  xde.client.core.Collider m_sub_right_toes_collider;
public  long m_sub_right_toes_collider_id;
public  xde.client.core.SerialHinge3 m_sub_left_thigh_joint;
public  long m_sub_left_thigh_joint_id;
public  xde.client.core.RigidBody m_sub_left_thigh_body;
public  long m_sub_left_thigh_body_id;
public  xde.client.core.Collider m_sub_right_leg_collider;
public  long m_sub_right_leg_collider_id;
/// <summary>
/// The waist joint is the root of the chain. The constructor sets only its child body, the waist,
/// and no parent body.
/// </summary>
public  xde.client.core.FreeJoint m_sub_waist_joint;
public  long m_sub_waist_joint_id;

/// <summary>
/// Starts at -1 so that a component that never went through deserialize resolves its morphology
/// reference from the same -1 sentinel that serialize writes for a missing link.
/// </summary>
public  long m_morphological_parameters_id = -1;
/// <summary>
/// Builds a complete, linked set of parts at once, so a new LowerBody can be serialized without
/// further setup. Each CreateComponent call returns the base type, and the cast fails with
/// InvalidCastException if the client returns a different class for that type string.
/// </summary>
public LowerBody(XdeClient client, long id) : base(client, id)
{
    morphological_parameters = null;
// All twenty-seven parts must exist before the linking step below, because that step reads the
// body fields as it assigns joint and collider targets.
m_sub_left_leg_joint = (xde.client.core.SerialHinge2)this.m_client.CreateComponent(
        "core/SerialHinge2");
m_sub_right_thigh_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_left_ankle_joint = (xde.client.core.SerialHinge2)this.m_client.CreateComponent(
        "core/SerialHinge2");
m_sub_right_thigh_joint = (xde.client.core.SerialHinge3)this.m_client.CreateComponent(
        "core/SerialHinge3");
m_sub_left_leg_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_right_leg_joint = (xde.client.core.SerialHinge2)this.m_client.CreateComponent(
        "core/SerialHinge2");
m_sub_right_ankle_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_left_ankle_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_right_toes_joint = (xde.client.core.HingeJoint)this.m_client.CreateComponent(
        "core/HingeJoint");
m_sub_right_ankle_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_waist_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_left_leg_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_right_toes_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_left_ankle_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_left_toes_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_left_toes_joint = (xde.client.core.HingeJoint)this.m_client.CreateComponent(
        "core/HingeJoint");
m_sub_right_leg_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_waist_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_left_toes_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_left_thigh_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_right_thigh_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_right_ankle_joint = (xde.client.core.SerialHinge2)this.m_client.CreateComponent(
        "core/SerialHinge2");
m_sub_right_toes_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_left_thigh_joint = (xde.client.core.SerialHinge3)this.m_client.CreateComponent(
        "core/SerialHinge3");
m_sub_left_thigh_body = (xde.client.core.RigidBody)this.m_client.CreateComponent(
        "core/RigidBody");
m_sub_right_leg_collider = (xde.client.core.Collider)this.m_client.CreateComponent(
        "core/Collider");
m_sub_waist_joint = (xde.client.core.FreeJoint)this.m_client.CreateComponent(
        "core/FreeJoint");

        // Each joint gets its proximal segment as parent_body and the next segment out as
        // child_body. For example, the left leg joint goes from left thigh (parent) to left leg
        // (child), and the left ankle joint then continues from the left leg.
        m_sub_left_leg_joint.child_body = m_sub_left_leg_body;
        m_sub_left_leg_joint.parent_body = m_sub_left_thigh_body;
        m_sub_left_ankle_joint.child_body = m_sub_left_ankle_body;
        m_sub_left_ankle_joint.parent_body = m_sub_left_leg_body;
        // Both thigh joints take the waist body as parent. This is where the left and right chains
        // branch off one root.
        m_sub_right_thigh_joint.child_body = m_sub_right_thigh_body;
        m_sub_right_thigh_joint.parent_body = m_sub_waist_body;
        // Each collider is bound to the rigid body of the same segment through rigid_body, one
        // collider per body.
        m_sub_left_leg_collider.rigid_body = m_sub_left_leg_body;
        m_sub_right_leg_joint.child_body = m_sub_right_leg_body;
        m_sub_right_leg_joint.parent_body = m_sub_right_thigh_body;
        m_sub_right_ankle_collider.rigid_body = m_sub_right_ankle_body;
        m_sub_right_toes_joint.child_body = m_sub_right_toes_body;
        m_sub_right_toes_joint.parent_body = m_sub_right_ankle_body;
        m_sub_waist_collider.rigid_body = m_sub_waist_body;
        
        // Same wiring as above for the left ankle and toes and the remaining thigh and leg parts.
        // The toes joints are plain hinges, while the ankle and leg joints use two-axis serial
        // hinges.
        m_sub_left_ankle_collider.rigid_body = m_sub_left_ankle_body;
        m_sub_left_toes_joint.child_body = m_sub_left_toes_body;
        m_sub_left_toes_joint.parent_body = m_sub_left_ankle_body;
        m_sub_left_toes_collider.rigid_body = m_sub_left_toes_body;
        m_sub_left_thigh_collider.rigid_body = m_sub_left_thigh_body;
        m_sub_right_thigh_collider.rigid_body = m_sub_right_thigh_body;
        m_sub_right_ankle_joint.child_body = m_sub_right_ankle_body;
        m_sub_right_ankle_joint.parent_body = m_sub_right_leg_body;
        m_sub_right_toes_collider.rigid_body = m_sub_right_toes_body;
        // The left thigh joint takes the waist as its parent, mirroring the right thigh joint's
        // link set earlier.
        m_sub_left_thigh_joint.child_body = m_sub_left_thigh_body;
        m_sub_left_thigh_joint.parent_body = m_sub_waist_body;
        m_sub_right_leg_collider.rigid_body = m_sub_right_leg_body;
        // Only child_body is set here. The free joint therefore ties the waist to nothing else in
        // this class.
        m_sub_waist_joint.child_body = m_sub_waist_body;

        // The operation key embeds this component's id, so each instance calls its own remote
        // operation. For example, with id 42 the key is
        // "xsm.human.LowerBody.42.operation.updateMorphology". It uses getId() as it stands during
        // construction.
        op_key_updateMorphology = "xsm.human.LowerBody." + base.getId().ToString() + ".operation.updateMorphology";
    }
    /// <summary>
    /// Returns the twenty-seven parts in a fixed order. The list from getSubComponentsEntities
    /// lines up with this one position by position, so both lists must be edited together.
    /// </summary>
    public override List<IClientComponent> getSubComponents()
    {
        List<IClientComponent> l = new List<IClientComponent>();
l.Add(this.m_sub_left_leg_joint); 
l.Add(this.m_sub_right_thigh_body); 
l.Add(this.m_sub_left_ankle_joint); 
l.Add(this.m_sub_right_thigh_joint); 
l.Add(this.m_sub_left_leg_collider); 
l.Add(this.m_sub_right_leg_joint); 
l.Add(this.m_sub_right_ankle_collider); 
l.Add(this.m_sub_left_ankle_body); 
l.Add(this.m_sub_right_toes_joint); 
l.Add(this.m_sub_right_ankle_body); 
l.Add(this.m_sub_waist_collider); 
l.Add(this.m_sub_left_leg_body); 
l.Add(this.m_sub_right_toes_body); 
l.Add(this.m_sub_left_ankle_collider); 
l.Add(this.m_sub_left_toes_body); 
l.Add(this.m_sub_left_toes_joint); 
l.Add(this.m_sub_right_leg_body); 
l.Add(this.m_sub_waist_body); 
l.Add(this.m_sub_left_toes_collider); 
l.Add(this.m_sub_left_thigh_collider); 
l.Add(this.m_sub_right_thigh_collider); 
l.Add(this.m_sub_right_ankle_joint); 
l.Add(this.m_sub_right_toes_collider); 
l.Add(this.m_sub_left_thigh_joint); 
l.Add(this.m_sub_left_thigh_body); 
l.Add(this.m_sub_right_leg_collider); 
l.Add(this.m_sub_waist_joint); 

        return l;
    }
    /// <summary>
    /// Returns one segment name per entry of getSubComponents, in the same order. Names repeat
    /// because a segment's joint, body and collider share one name. For example, positions 0, 4 and
    /// 11 (left leg joint, collider and body) all give "left_leg".
    /// </summary>
    public override List<string> getSubComponentsEntities()
    {
        List<string> l = new List<string>();
l.Add("left_leg"); 
l.Add("right_thigh"); 
l.Add("left_ankle"); 
l.Add("right_thigh"); 
l.Add("left_leg"); 
l.Add("right_leg"); 
l.Add("right_ankle"); 
l.Add("left_ankle"); 
l.Add("right_toes"); 
l.Add("right_ankle"); 
l.Add("waist"); 
l.Add("left_leg"); 
l.Add("right_toes"); 
l.Add("left_ankle"); 
l.Add("left_toes"); 
l.Add("left_toes"); 
l.Add("right_leg"); 
l.Add("waist"); 
l.Add("left_toes"); 
l.Add("left_thigh"); 
l.Add("right_thigh"); 
l.Add("right_ankle"); 
l.Add("right_toes"); 
l.Add("left_thigh"); 
l.Add("left_thigh"); 
l.Add("right_leg"); 
l.Add("waist"); 

        return l;
    }
    /// <summary>
    /// Computes the exact byte count that serialize will write, so a caller can size the
    /// destination array. Each added term matches one write in serialize in the same order. A key
    /// or entry changed in one method but not the other makes the buffer size wrong.
    /// </summary>
    public override int size()
    {
        int a = 0;

        // The top-level map has five keys: component_data, parent, references, sub_components and
        // parameters.
        a+=almedor.serialization.msgpack.xsm_headers.headerSize3(5);
        string s = "component_data";
        a+=xde_types.xde_string.size(ref s);
a+=xde_types.xde_component_data.size(ref this.m_xsm_component_data);
s = "parent";
        a+=xde_types.xde_string.size(ref s);
// The base class's own size is nested under "parent", matching the base.serialize call in
// serialize.
a+=base.size();
s = "references";
        a+=xde_types.xde_string.size(ref s);
// The references map holds exactly one entry, the morphology link.
a+=almedor.serialization.msgpack.xsm_headers.headerSize3(1);
string ss = "morphological_parameters";
        a+=xde_types.xde_string.size(ref ss);
// Uses the same -1 fallback as serialize, so the reference written for a missing morphology
// component has the same size in both methods.
long lid = this.morphological_parameters!=null?this.morphological_parameters.getId():-1;

        a+=xde_types.xde_ref.size(ref lid);
        s = "sub_components";
        a+=xde_types.xde_string.size(ref s);
// The map header count must equal the twenty-seven key/id pairs that follow. Adding a part means
// changing this count, the pairs here, serialize and deserialize together.
a+=almedor.serialization.msgpack.xsm_headers.headerSize3(27);
string sss = "left_leg_joint";
        a+=xde_types.xde_string.size(ref sss);
// Each pair is the field's key string followed by the part's id written as a reference. Only ids
// are stored, never the parts' own contents.
long ls = ((xde.client.core.Joint)this.m_sub_left_leg_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_thigh_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_right_thigh_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_ankle_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_left_ankle_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_thigh_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_right_thigh_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_leg_collider";
        a+=xde_types.xde_string.size(ref sss);
// Colliders are measured through their own getId without a cast, while joints and bodies go
// through their Joint or Body base type. The id written is the same either way.
ls = this.m_sub_left_leg_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_leg_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_right_leg_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_ankle_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_right_ankle_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_ankle_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_left_ankle_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_toes_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_right_toes_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_ankle_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_right_ankle_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "waist_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_waist_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_leg_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_left_leg_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_toes_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_right_toes_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_ankle_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_left_ankle_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_toes_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_left_toes_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_toes_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_left_toes_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_leg_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_right_leg_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "waist_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_waist_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_toes_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_left_toes_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_thigh_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_left_thigh_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_thigh_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_right_thigh_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_ankle_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_right_ankle_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_toes_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_right_toes_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_thigh_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_left_thigh_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "left_thigh_body";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Body)this.m_sub_left_thigh_body).getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "right_leg_collider";
        a+=xde_types.xde_string.size(ref sss);
ls = this.m_sub_right_leg_collider.getId();

        a+=xde_types.xde_ref.size(ref ls);
        sss = "waist_joint";
        a+=xde_types.xde_string.size(ref sss);
ls = ((xde.client.core.Joint)this.m_sub_waist_joint).getId();

        a+=xde_types.xde_ref.size(ref ls);
        s = "parameters";
        a+=xde_types.xde_string.size(ref s);
// "parameters" is written as an empty map, so its size is only a zero-entry header.
a+=almedor.serialization.msgpack.xsm_headers.headerSize3(0);

        return a;
    }
    /// <summary>
    /// Writes the layout that size measured into dest, starting at offset, and returns the number
    /// of bytes written. dest must have at least size() bytes free from offset; every helper
    /// returns the length it wrote, and o keeps the running total.
    /// </summary>
    public override int serialize(byte[] dest, int offset)
    {
        int o = offset;

        // Map header first, then alternating key and value. The header count of 5 must match the
        // five keys written below.
        o += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, o);
        o += xde_types.xde_string.serialize(dest, "component_data", o);
o += xde_types.xde_component_data.serialize(dest, this.m_xsm_component_data, o);
o += xde_types.xde_string.serialize(dest, "parent", o);
// The base class writes its whole state here as the value of "parent", nested inside this map.
o += base.serialize(dest, o);
o += xde_types.xde_string.serialize(dest, "references", o);

        // Nested map with one entry, so the morphology reference keeps its own key inside
        // "references".
        o += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, o);

        o += xde_types.xde_string.serialize(dest, "morphological_parameters", o);
        // A missing morphology component is written as -1 rather than left out, which keeps the
        // references map at exactly one entry.
        long lid = this.morphological_parameters!=null?this.morphological_parameters.getId():-1;

        o += xde_types.xde_ref.serialize(dest, lid, o);
        
        o += xde_types.xde_string.serialize(dest, "sub_components", o);

        // Twenty-seven pairs follow, in the same order used by size, deserialize and
        // setup_references.
        o += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 27, o);
o += xde_types.xde_string.serialize(dest, "left_leg_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_left_leg_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_thigh_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_right_thigh_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "left_ankle_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_left_ankle_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_thigh_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_right_thigh_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "left_leg_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_left_leg_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "right_leg_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_right_leg_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_ankle_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_right_ankle_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "left_ankle_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_left_ankle_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_toes_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_right_toes_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_ankle_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_right_ankle_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "waist_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_waist_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "left_leg_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_left_leg_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_toes_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_right_toes_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "left_ankle_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_left_ankle_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "left_toes_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_left_toes_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "left_toes_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_left_toes_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_leg_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_right_leg_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "waist_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_waist_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "left_toes_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_left_toes_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "left_thigh_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_left_thigh_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "right_thigh_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_right_thigh_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "right_ankle_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_right_ankle_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_toes_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_right_toes_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "left_thigh_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_left_thigh_joint).getId(), o);
o += xde_types.xde_string.serialize(dest, "left_thigh_body", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Body)this.m_sub_left_thigh_body).getId(), o);
o += xde_types.xde_string.serialize(dest, "right_leg_collider", o);
o += xde_types.xde_ref.serialize(dest, this.m_sub_right_leg_collider.getId(), o);
o += xde_types.xde_string.serialize(dest, "waist_joint", o);
o += xde_types.xde_ref.serialize(dest, ((xde.client.core.Joint)this.m_sub_waist_joint).getId(), o);

// "parameters" has no fields here and is always written as an empty map.
o += xde_types.xde_string.serialize(dest, "parameters", o);

        o += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, o);
        // Returns the byte length and not the end offset. For example, offset 10 and final o of
        // 250 give 240.
        return o - offset;
    }
    /// <summary>
    /// Reads the serialize layout back by position. Keys are read into throwaway strings and never
    /// compared, so the input must follow the exact key order serialize uses. Part ids go into the
    /// _id fields and the objects are not touched until setup_references runs. Returns the bytes
    /// consumed.
    /// </summary>
    public override int deserialize(byte[] src, int offset)
    {
        int o = offset;
        int size = 0;
        string key = "";
        // The header's entry count is read into size but not checked. Each later header overwrites
        // the same variable.
        o += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, o,ref size);
o += xde_types.xde_string.deserialize(src, ref key, o);
// Overwrites the stored component data with the decoded record, the reverse of what
// FillComponentData sets.
o += xde_types.xde_component_data.deserialize(src, ref this.m_xsm_component_data, o);
o += xde_types.xde_string.deserialize(src, ref key, o);
// The base class reads its own state from the "parent" value and reports how many bytes it used,
// so this class continues just past it.
o += base.deserialize(src, o);
o += xde_types.xde_string.deserialize(src, ref key, o);
        o += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, o, ref size);
        string ss = "";
        
        // Reads the single key of the references map and discards it. The value that follows is
        // the morphology id, which may be -1.
        o += xde_types.xde_string.deserialize(src, ref ss, o);
        // Only the id is stored. morphological_parameters itself still holds its old value until
        // setup_references resolves this id.
        o += xde_types.xde_ref.deserialize(src, ref this.m_morphological_parameters_id, o);
        
        o += xde_types.xde_string.deserialize(src, ref key, o);

        // Header of the twenty-seven-entry sub_components map. Each key read below is discarded
        // and the id after it goes into the matching _id field, in serialize's order.
        o += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, o, ref size);
        string sss = "";
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_leg_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_thigh_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_ankle_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_thigh_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_leg_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_leg_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_ankle_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_ankle_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_toes_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_ankle_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_waist_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_leg_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_toes_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_ankle_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_toes_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_toes_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_leg_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_waist_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_toes_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_thigh_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_thigh_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_ankle_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_toes_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_thigh_joint_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_left_thigh_body_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_right_leg_collider_id, o);
o += xde_types.xde_string.deserialize(src, ref sss, o);
o += xde_types.xde_ref.deserialize(src, ref this.m_sub_waist_joint_id, o);

// Reads the "parameters" key and its map header. No entries are read after the header, matching
// the empty map serialize writes.
o += xde_types.xde_string.deserialize(src, ref key, o);
        o += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, o, ref size);

        // Returns the bytes consumed, so a caller can step past this component in a larger buffer.
        return o - offset;
    }

    /// <summary>
    /// Turns the ids recorded by deserialize back into objects by asking the client for each one.
    /// It must run after deserialize and after the client can look those ids up. It replaces the
    /// objects the constructor created. It does not reassign joint or collider links; those come
    /// from the parts themselves.
    /// </summary>
    public override void setup_references()
    {
        // The base class resolves its own references first, then this class handles its own.
        base.setup_references();
        // Resolves the morphology link from the stored id, which is -1 when none was serialized.
        // The cast throws InvalidCastException if the component found under that id is of another
        // class.
        this.morphological_parameters = (xde.client.human.MorphologicalParameters)this.m_client.getComponent(this.m_morphological_parameters_id);
// Each part is looked up by its deserialized id and cast to the class the constructor used for it.
// An id that names a component of another class fails this cast.
m_sub_left_leg_joint = (xde.client.core.SerialHinge2)this.m_client.getComponent(m_sub_left_leg_joint_id);
m_sub_right_thigh_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_right_thigh_body_id);
m_sub_left_ankle_joint = (xde.client.core.SerialHinge2)this.m_client.getComponent(m_sub_left_ankle_joint_id);
m_sub_right_thigh_joint = (xde.client.core.SerialHinge3)this.m_client.getComponent(m_sub_right_thigh_joint_id);
m_sub_left_leg_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_left_leg_collider_id);
m_sub_right_leg_joint = (xde.client.core.SerialHinge2)this.m_client.getComponent(m_sub_right_leg_joint_id);
m_sub_right_ankle_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_right_ankle_collider_id);
m_sub_left_ankle_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_left_ankle_body_id);
m_sub_right_toes_joint = (xde.client.core.HingeJoint)this.m_client.getComponent(m_sub_right_toes_joint_id);
m_sub_right_ankle_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_right_ankle_body_id);
m_sub_waist_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_waist_collider_id);
m_sub_left_leg_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_left_leg_body_id);
m_sub_right_toes_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_right_toes_body_id);
m_sub_left_ankle_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_left_ankle_collider_id);
m_sub_left_toes_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_left_toes_body_id);
m_sub_left_toes_joint = (xde.client.core.HingeJoint)this.m_client.getComponent(m_sub_left_toes_joint_id);
m_sub_right_leg_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_right_leg_body_id);
m_sub_waist_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_waist_body_id);
m_sub_left_toes_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_left_toes_collider_id);
m_sub_left_thigh_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_left_thigh_collider_id);
m_sub_right_thigh_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_right_thigh_collider_id);
m_sub_right_ankle_joint = (xde.client.core.SerialHinge2)this.m_client.getComponent(m_sub_right_ankle_joint_id);
m_sub_right_toes_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_right_toes_collider_id);
m_sub_left_thigh_joint = (xde.client.core.SerialHinge3)this.m_client.getComponent(m_sub_left_thigh_joint_id);
m_sub_left_thigh_body = (xde.client.core.RigidBody)this.m_client.getComponent(m_sub_left_thigh_body_id);
m_sub_right_leg_collider = (xde.client.core.Collider)this.m_client.getComponent(m_sub_right_leg_collider_id);
m_sub_waist_joint = (xde.client.core.FreeJoint)this.m_client.getComponent(m_sub_waist_joint_id);

    }


    /// <summary>
    /// Reads no per-step state for this class: zero bytes are consumed and the caller's offset
    /// stays where it was.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
        int b_sz = 0;
        

        return b_sz;
    }
/// <summary>
/// Set once in the constructor from the component id. Used as the name of the remote
/// updateMorphology operation.
/// </summary>
string op_key_updateMorphology;
/// <summary>
/// Plain flag behind Published. This class only stores it, and only the property's setter changes
/// it.
/// </summary>
bool new_published = false;

/// <summary>
/// Exposes the published flag for outside code to read or set. No logic runs on either access.
/// </summary>
public bool Published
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
/// Runs the remote updateMorphology operation and returns its int result. The client is told when
/// the operation starts and ends so it can track operations by name.
/// </summary>
public async Task<int>  call_updateMorphologyAsync()
{
    // The start notification is sent before the call so the client sees the operation as running
    // while the remote call is awaited.
    m_client.onOperationStarted("updateMorphology");
    // Sends only the per-instance key built in the constructor, with no arguments. The awaited
    // result is the int the remote operation returns.
    int res = await m_client.XsmClient.call_operation<int>(op_key_updateMorphology);
    // There is no try/finally around the call, so if the awaited call throws, the exception
    // propagates and this end notification does not run.
    m_client.onOperationEnded("updateMorphology");
    return res;
}

}

}
