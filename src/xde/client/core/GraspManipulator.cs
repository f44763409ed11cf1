/*
 * Client-side mirror of a grasp manipulator component. It holds references to grasp, main and
 * target rigid bodies plus fifteen coupling parameters, encodes and decodes them as a nested
 * msgpack map, and forwards each remote operation to the client's operation channel by string key.
 * Decoding takes two steps: deserialize fills the id lists and m_main_body_id, then
 * setup_references turns those ids into RigidBody objects through the owning XdeClient. size,
 * serialize and deserialize walk the same fields in the same order, so all three must change
 * together.
 */
using System;
namespace xde.client.core {
/// <summary>
/// Each operation key embeds the id given to the constructor. The keys are built once and are not
/// rebuilt if m_id is changed later, for example by a subclass.
/// </summary>
public class GraspManipulator : IClientComponent {
    /// <summary>The bodies manipulated by the component</summary>
    public System.Collections.Generic.List<RigidBody> grasp_bodies;
    /// <summary>
    /// Ids of grasp bodies as read by deserialize. They wait here until setup_references resolves
    /// them into grasp_bodies. serialize never reads this list; it writes from grasp_bodies.
    /// </summary>
    public System.Collections.Generic.List<long> m_grasp_bodies_id;
    /// <summary>The body defining the "primary direction" for the grasp offsets</summary>
    public RigidBody main_body;
    /// <summary>The bodies that can be attached / detached to the grasp bodies</summary>
    public System.Collections.Generic.List<RigidBody> target_bodies;
    /// <summary>
    /// Ids of target bodies from the last deserialize. setup_references resolves them into
    /// target_bodies, while serialize writes from target_bodies, not from this list.
    /// </summary>
    public System.Collections.Generic.List<long> m_target_bodies_id;
    /// <summary>
    /// Component id. It is returned by getId and embedded in every operation key. It is separate
    /// from m_client_id.
    /// </summary>
    protected long m_id;
    /// <summary>
    /// Owning client. It resolves ids in setup_references and supplies XsmClient for every remote
    /// operation, so a null client makes both throw NullReferenceException.
    /// </summary>
    protected XdeClient m_client;
    /// <summary>
    /// Set only through setClientId and read only by getClientId; nothing else in this class uses
    /// it.
    /// </summary>
    protected int m_client_id;
    /// <summary>
    /// This field and the twenty-two after it hold full operation keys, each of the form
    /// xsm.core.GraspManipulator.&lt;id&gt;.operation.&lt;name&gt;. They are filled once in the
    /// constructor and read by the matching call_ method.
    /// </summary>
    private string op_key_setAttachMinDist;
    private string op_key_attachClosestTargetAtFrame;
    private string op_key_attachAtMinDist;
    private string op_key_attachClosestTarget;
    private string op_key_enableSaturation;
    private string op_key_detach;
    private string op_key_getCoupledGraspBodies;
    private string op_key_getClosestTarget;
    private string op_key_setGraspOffsets;
    private string op_key_setAutoComputeGains;
    private string op_key_setTau;
    private string op_key_setSaturation;
    private string op_key_setGraspOffsetMode;
    private string op_key_setGains;
    private string op_key_attachAtFrame;
    private string op_key_setTargets;
    private string op_key_attachClosestTargetAtMinDist;
    private string op_key_attach;
    private string op_key_setGraspBodies;
    private string op_key_setBilateralCoupling;
    private string op_key_isAttached;
    private string op_key_setGraspOffset;
    private string op_key_setAutoComputeRotationGains;
    /// <summary>
    /// Backing field for Published. This class only stores and returns it.
    /// </summary>
    private bool new_published;
    public long getId() { return m_id; }
    public int getClientId() { return m_client_id; }
    public void setClientId(int id) { m_client_id = id; }
    /// <summary>
    /// Shared by all instances. getType is virtual, so a subclass can report another type string
    /// while Type itself stays fixed.
    /// </summary>
    public static string Type { get { return "core/GraspManipulator"; } }
    public virtual string getType() { return Type; }
    /// <summary>
    /// Stores the given component_data without inspecting it. serialize writes it first, under the
    /// component_data key, and deserialize overwrites it.
    /// </summary>
    public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
    /// <summary>Compute the gains automatically? (yes: overrides kt, kr, bt and br)</summary>
    public bool p_autocompute_gains = xde_types.xde_bool.default_value();
    /// <summary>Time-constant of the position grasp</summary>
    public double p_tau = xde_types.xde_double.default_value();
    /// <summary>Compute the gains automatically? (yes: overrides kt, kr, bt and br)</summary>
    public bool p_autocompute_rotation_gains = xde_types.xde_bool.default_value();
    /// <summary>Time-constant of the rotation grasp</summary>
    public double p_rot_tau = xde_types.xde_double.default_value();
    /// <summary>Coupling stiffness on grasped point position</summary>
    public double p_kt = xde_types.xde_double.default_value();
    /// <summary>Coupling stiffness on grasped point orientation</summary>
    public double p_kr = xde_types.xde_double.default_value();
    /// <summary>Coupling damping on grasped point linear velocity</summary>
    public double p_bt = xde_types.xde_double.default_value();
    /// <summary>Coupling damping on grasped point angular velocity</summary>
    public double p_br = xde_types.xde_double.default_value();
    /// <summary>Grasp offset mode. Values: np.int32(2):"SLIDE", np.int32(1):"PRESERVE", np.int32(0):"NONE"</summary>
    public int p_grasp_offset_mode = xde_types.xde_int.default_value();
    /// <summary>The offset of the grasp point w.r.t. the grasped body</summary>
    public xde.unity.math.Displacementd p_grasp_offset = xde_types.xde_displacementd.default_value();
    /// <summary>Minimum distance between target and grasp across which attachment is allowed</summary>
    public double p_attach_mindist = xde_types.xde_double.default_value();
    /// <summary>
    /// Serialized under use_bilateral_coupling. call_setBilateralCouplingAsync sends a value
    /// remotely but does not write this field.
    /// </summary>
    public bool p_use_bilateral_coupling = xde_types.xde_bool.default_value();
    /// <summary>Default is false (nodefault); desc: enable saturation</summary>
    public bool p_enable_saturation = xde_types.xde_bool.default_value();
    /// <summary>Default is 0.0 (nodefault); desc: position saturation (compends with kt)</summary>
    public double p_pos_saturation = xde_types.xde_double.default_value();
    /// <summary>Default is 0.0 (nodefault); desc: rotation saturation (compends with kr)</summary>
    public double p_rot_saturation = xde_types.xde_double.default_value();
    /// <summary>
    /// Starts at -1, the same id serialize writes for a null main_body. deserialize replaces it,
    /// and setup_references resolves it.
    /// </summary>
    public long m_main_body_id = -1;
    /// <summary>
    /// Holds whatever FillComponentData or deserialize last stored. It is serialized as the first
    /// top-level entry.
    /// </summary>
    protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
    /// <summary>
    /// The lists start empty and main_body starts null. Serializing a fresh instance therefore
    /// writes two empty arrays and a main_body reference of -1.
    /// </summary>
    public GraspManipulator(XdeClient client, long id) {
        m_client = client;
        m_id = id;
        grasp_bodies = new System.Collections.Generic.List<RigidBody>();
        m_grasp_bodies_id = new System.Collections.Generic.List<long>();
        main_body = null;
        target_bodies = new System.Collections.Generic.List<RigidBody>();
        m_target_bodies_id = new System.Collections.Generic.List<long>();
        // Example: with id 12 this key becomes
        // xsm.core.GraspManipulator.12.operation.setAttachMinDist. The same prefix and id are
        // repeated for every key below.
        op_key_setAttachMinDist = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setAttachMinDist";
        op_key_attachClosestTargetAtFrame = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachClosestTargetAtFrame";
        op_key_attachAtMinDist = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachAtMinDist";
        op_key_attachClosestTarget = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachClosestTarget";
        op_key_enableSaturation = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.enableSaturation";
        op_key_detach = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.detach";
        op_key_getCoupledGraspBodies = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.getCoupledGraspBodies";
        op_key_getClosestTarget = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.getClosestTarget";
        op_key_setGraspOffsets = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspOffsets";
        op_key_setAutoComputeGains = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setAutoComputeGains";
        op_key_setTau = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setTau";
        op_key_setSaturation = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setSaturation";
        op_key_setGraspOffsetMode = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspOffsetMode";
        op_key_setGains = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGains";
        op_key_attachAtFrame = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachAtFrame";
        op_key_setTargets = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setTargets";
        op_key_attachClosestTargetAtMinDist = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attachClosestTargetAtMinDist";
        op_key_attach = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.attach";
        op_key_setGraspBodies = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspBodies";
        op_key_setBilateralCoupling = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setBilateralCoupling";
        op_key_isAttached = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.isAttached";
        op_key_setGraspOffset = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setGraspOffset";
        op_key_setAutoComputeRotationGains = "xsm.core.GraspManipulator." + getId().ToString() + ".operation.setAutoComputeRotationGains";
    }
    /// <summary>
    /// Returns a new empty list on each call, matching the empty sub_components map that serialize
    /// writes. Adding to the returned list changes nothing in this object.
    /// </summary>
    public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() { 
        return new System.Collections.Generic.List<IClientComponent>(); 
    }
    /// <summary>
    /// Also returns a new empty list on each call, consistent with there being no sub-components.
    /// </summary>
    public virtual System.Collections.Generic.List<string> getSubComponentsEntities() { 
        return new System.Collections.Generic.List<string>(); 
    }
    /// <summary>
    /// Returns the exact byte count serialize will write for the current field values. It sums the
    /// same headers, keys and values in the same order, so callers can size dest from it. A field
    /// added to serialize but not here makes the two disagree.
    /// </summary>
    public virtual int size() {
        int size = 0;
        // xsm::comp::GraspManipulator
        size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
        {
            string key = "component_data";
            size += xde_types.xde_string.size(ref key);
            size += xde_types.xde_component_data.size(ref m_xsm_component_data);
        }
        {
            string key = "parent";
            size += xde_types.xde_string.size(ref key);
            // parent is always an empty map, so only its header adds bytes.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
        {
            string key = "references";
            size += xde_types.xde_string.size(ref key);
            // references holds three entries: grasp_bodies, main_body and target_bodies.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
            {
                string key2 = "grasp_bodies";
                size += xde_types.xde_string.size(ref key2);
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(grasp_bodies.Count);
                for(int i = 0; i < grasp_bodies.Count; i++) {
                    // A null slot in the list is sized as id -1, the same value serialize writes
                    // for it, so both totals stay equal.
                    long tmp_obj_id = (grasp_bodies[i] != null) ? grasp_bodies[i].getId() : -1;
                    size += xde_types.xde_ref.size(ref tmp_obj_id);
                }
            }
            {
                string key2 = "main_body";
                size += xde_types.xde_string.size(ref key2);
                // A null main_body counts as id -1 here, as in serialize.
                long tmp_obj_id = (main_body != null) ? main_body.getId() : -1;
                size += xde_types.xde_ref.size(ref tmp_obj_id);
            }
            {
                string key2 = "target_bodies";
                size += xde_types.xde_string.size(ref key2);
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(target_bodies.Count);
                for(int i = 0; i < target_bodies.Count; i++) {
                    // Null targets are sized as -1, matching the target loop in serialize.
                    long tmp_obj_id = (target_bodies[i] != null) ? target_bodies[i].getId() : -1;
                    size += xde_types.xde_ref.size(ref tmp_obj_id);
                }
            }
        }
        {
            string key = "sub_components";
            size += xde_types.xde_string.size(ref key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
        {
            string key = "parameters";
            size += xde_types.xde_string.size(ref key);
            // parameters holds fifteen entries. This count must equal both the number of blocks
            // that follow and the header count written in serialize.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(15);
            {
                string key2 = "autocompute_gains";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_bool.size(ref p_autocompute_gains);
            }
            {
                string key2 = "tau";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_tau);
            }
            {
                string key2 = "autocompute_rotation_gains";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_bool.size(ref p_autocompute_rotation_gains);
            }
            {
                string key2 = "rot_tau";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_rot_tau);
            }
            {
                string key2 = "kt";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_kt);
            }
            {
                string key2 = "kr";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_kr);
            }
            {
                string key2 = "bt";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_bt);
            }
            {
                string key2 = "br";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_br);
            }
            {
                string key2 = "grasp_offset_mode";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_int.size(ref p_grasp_offset_mode);
            }
            {
                string key2 = "grasp_offset";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_displacementd.size(ref p_grasp_offset);
            }
            {
                string key2 = "attach_mindist";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_attach_mindist);
            }
            {
                string key2 = "use_bilateral_coupling";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_bool.size(ref p_use_bilateral_coupling);
            }
            {
                string key2 = "enable_saturation";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_bool.size(ref p_enable_saturation);
            }
            {
                string key2 = "pos_saturation";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_pos_saturation);
            }
            {
                string key2 = "rot_saturation";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_rot_saturation);
            }
        }
        return size;
    }
    /// <summary>
    /// Writes the component into dest starting at offset and returns the number of bytes written,
    /// not the end position. For example, offset 100 and a final count of 340 return 240. size()
    /// gives the room needed in dest past offset.
    /// </summary>
    public virtual int serialize(byte[] dest, int offset) {
        int count = offset;
        // The five top-level entries follow in a fixed order. deserialize depends on that order
        // because it discards the keys it reads.
        count += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, count);
        {
            string tmp_key = "component_data";
            count += xde_types.xde_string.serialize(dest, tmp_key, count);
            count += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, count);
        }
        {
            string tmp_key = "parent";
            count += xde_types.xde_string.serialize(dest, tmp_key, count);
            // parent is written as an empty map with no entries.
            count += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, count);
        }
        {
            string tmp_key = "references";
            count += xde_types.xde_string.serialize(dest, tmp_key, count);
            // Three reference entries follow, in the order deserialize reads them.
            count += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, count);
            {
                string tmp_key2 = "grasp_bodies";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                // The count is read once so the array header and the loop use the same length.
                int tmp_data_size1 = grasp_bodies.Count;
                count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, tmp_data_size1, count);
                for(int i = 0; i < tmp_data_size1; i++) {
                    // Bodies are written as ids, not as their contents. A null slot becomes -1.
                    long tmp_obj_id = (grasp_bodies[i] != null) ? grasp_bodies[i].getId() : -1;
                    count += xde_types.xde_ref.serialize(dest, tmp_obj_id, count);
                }
            }
            {
                string tmp_key2 = "main_body";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                // A null main_body is written as -1, the same value m_main_body_id starts with.
                long tmp_obj_id = (main_body != null) ? main_body.getId() : -1;
                count += xde_types.xde_ref.serialize(dest, tmp_obj_id, count);
            }
            {
                string tmp_key2 = "target_bodies";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                int tmp_data_size1 = target_bodies.Count;
                count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, tmp_data_size1, count);
                // Targets are written in list order, with -1 for each null entry.
                for(int i = 0; i < tmp_data_size1; i++) {
                    long tmp_obj_id = (target_bodies[i] != null) ? target_bodies[i].getId() : -1;
                    count += xde_types.xde_ref.serialize(dest, tmp_obj_id, count);
                }
            }
        }
        {
            string tmp_key = "sub_components";
            count += xde_types.xde_string.serialize(dest, tmp_key, count);
            // sub_components is an empty map, consistent with getSubComponents.
            count += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, count);
        }
        {
            string tmp_key = "parameters";
            count += xde_types.xde_string.serialize(dest, tmp_key, count);
            // Fifteen parameter entries follow, in the same order deserialize assigns them to
            // fields.
            count += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 15, count);
            {
                string tmp_key2 = "autocompute_gains";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_bool.serialize(dest, p_autocompute_gains, count);
            }
            {
                string tmp_key2 = "tau";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_tau, count);
            }
            {
                string tmp_key2 = "autocompute_rotation_gains";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_bool.serialize(dest, p_autocompute_rotation_gains, count);
            }
            {
                string tmp_key2 = "rot_tau";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_rot_tau, count);
            }
            {
                string tmp_key2 = "kt";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_kt, count);
            }
            {
                string tmp_key2 = "kr";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_kr, count);
            }
            {
                string tmp_key2 = "bt";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_bt, count);
            }
            {
                string tmp_key2 = "br";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_br, count);
            }
            {
                string tmp_key2 = "grasp_offset_mode";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_int.serialize(dest, p_grasp_offset_mode, count);
            }
            {
                string tmp_key2 = "grasp_offset";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_displacementd.serialize(dest, p_grasp_offset, count);
            }
            {
                string tmp_key2 = "attach_mindist";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_attach_mindist, count);
            }
            {
                string tmp_key2 = "use_bilateral_coupling";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_bool.serialize(dest, p_use_bilateral_coupling, count);
            }
            {
                string tmp_key2 = "enable_saturation";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_bool.serialize(dest, p_enable_saturation, count);
            }
            {
                string tmp_key2 = "pos_saturation";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_pos_saturation, count);
            }
            {
                string tmp_key2 = "rot_saturation";
                count += xde_types.xde_string.serialize(dest, tmp_key2, count);
                count += xde_types.xde_double.serialize(dest, p_rot_saturation, count);
            }
        }
        // Subtracting offset turns the running position into the number of bytes written.
        return count - offset;
    }
    /// <summary>
    /// Reads the layout serialize writes and returns the bytes consumed. Keys and map sizes are
    /// read only to advance count and are then discarded, so every value is assigned by position.
    /// References go into the id lists and m_main_body_id; grasp_bodies, main_body and
    /// target_bodies keep their old objects until setup_references runs.
    /// </summary>
    public virtual int deserialize(byte[] src, int offset) {
        int count = offset;
        // tmp_msize1 and tmp_key are reused for every top-level header and key. Their values are
        // never compared against anything.
        int tmp_msize1 = 0;
        string tmp_key = "";
        count += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref tmp_msize1);
        {
            count += xde_types.xde_string.deserialize(src, ref tmp_key, count);
            // component_data is replaced wholesale by what was read.
            count += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, count);
        }
        {
            count += xde_types.xde_string.deserialize(src, ref tmp_key, count);
            // The parent header is read and its size ignored. The code expects an empty map here,
            // as serialize writes it.
            count += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref tmp_msize1);
        }
        {
            count += xde_types.xde_string.deserialize(src, ref tmp_key, count);
            // The references header is read. The three blocks below then assume grasp_bodies,
            // main_body and target_bodies in that order.
            count += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref tmp_msize1);
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                int tmp_size2 = -1;
                count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, count, ref tmp_size2);
                long tmp_obj_id = -1;
                // Capacity only grows, so decoding lists of similar length reuses the same backing
                // array. Clear then drops the old ids but keeps that capacity.
                if (m_grasp_bodies_id.Capacity < tmp_size2) {
                    m_grasp_bodies_id.Capacity = tmp_size2;
                }
                m_grasp_bodies_id.Clear();
                for(int i = 0; i < tmp_size2; i++) {
                    // Each id is appended as read, including -1 for a slot that was null when
                    // written.
                    count += xde_types.xde_ref.deserialize(src, ref tmp_obj_id, count);
                    m_grasp_bodies_id.Add(tmp_obj_id);
                }
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                // The main_body reference goes directly into m_main_body_id, replacing the -1 or
                // the previous value.
                count += xde_types.xde_ref.deserialize(src, ref m_main_body_id, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                int tmp_size2 = -1;
                count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, count, ref tmp_size2);
                long tmp_obj_id = -1;
                // Same grow-then-clear pattern as the grasp ids, applied to the target list.
                if (m_target_bodies_id.Capacity < tmp_size2) {
                    m_target_bodies_id.Capacity = tmp_size2;
                }
                m_target_bodies_id.Clear();
                for(int i = 0; i < tmp_size2; i++) {
                    count += xde_types.xde_ref.deserialize(src, ref tmp_obj_id, count);
                    m_target_bodies_id.Add(tmp_obj_id);
                }
            }
        }
        {
            count += xde_types.xde_string.deserialize(src, ref tmp_key, count);
            // The sub_components header is read and its size ignored, matching the empty map
            // serialize writes.
            count += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref tmp_msize1);
        }
        {
            count += xde_types.xde_string.deserialize(src, ref tmp_key, count);
            // The parameters header is read. The fifteen reads below follow serialize's order,
            // from autocompute_gains to rot_saturation.
            count += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, count, ref tmp_msize1);
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_bool.deserialize(src, ref p_autocompute_gains, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_tau, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_bool.deserialize(src, ref p_autocompute_rotation_gains, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_rot_tau, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_kt, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_kr, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_bt, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_br, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                // The value is stored as read, with no range check against the modes listed on
                // p_grasp_offset_mode.
                count += xde_types.xde_int.deserialize(src, ref p_grasp_offset_mode, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                // The grasp offset is read as a Displacementd, the same type serialize writes.
                count += xde_types.xde_displacementd.deserialize(src, ref p_grasp_offset, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_attach_mindist, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_bool.deserialize(src, ref p_use_bilateral_coupling, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_bool.deserialize(src, ref p_enable_saturation, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                count += xde_types.xde_double.deserialize(src, ref p_pos_saturation, count);
            }
            {
                string tmp_key2 = "";
                count += xde_types.xde_string.deserialize(src, ref tmp_key2, count);
                // rot_saturation is the last parameter. After it, count points just past this
                // component's bytes.
                count += xde_types.xde_double.deserialize(src, ref p_rot_saturation, count);
            }
        }
        // Returns the bytes consumed, measured from offset, so a caller can advance to the next
        // component.
        return count - offset;
    }
    /// <summary>
    /// Resolves the ids read by deserialize into body objects through the client, so it must run
    /// after deserialize. The grasp and target lists are cleared and refilled here. Each
    /// result is cast to RigidBody, so an id that resolves to another component type throws
    /// InvalidCastException.
    /// </summary>
    public virtual void setup_references() {
        grasp_bodies.Clear();
        for(int i = 0; i < m_grasp_bodies_id.Count; i++) {
            grasp_bodies.Add((RigidBody)m_client.getComponent(m_grasp_bodies_id[i]));
        }
        main_body = (RigidBody)m_client.getComponent(m_main_body_id);
        target_bodies.Clear();
        for(int i = 0; i < m_target_bodies_id.Count; i++) {
            target_bodies.Add((RigidBody)m_client.getComponent(m_target_bodies_id[i]));
        }
    }
    /// <summary>
    /// Returns 0: no bytes of buffer are consumed and no field of this object changes.
    /// </summary>
    public virtual int update_state(byte[] buffer, int offset) {
        return 0;
    }
    /// <summary>
    /// A plain get and set over new_published, with no side effects.
    /// </summary>
    public bool Published 
    { 
        get { return new_published; } 
        set { new_published = value; }
    }
    /// <summary>
    /// Every call_ method follows this pattern. It reports the operation name to
    /// onOperationStarted, awaits the remote call under its key, reports the same name to
    /// onOperationEnded, and returns the remote result. If call_operation throws, the exception
    /// leaves the method before onOperationEnded runs. No call_ method changes the local p_ fields
    /// or body lists.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setAttachMinDistAsync(double arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setAttachMinDist"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setAttachMinDist, arg_1);
        // Return
        m_client.onOperationEnded((string)("setAttachMinDist"));
        return ret;
    }
    /// <summary>
    /// The generic arguments list the return type first and then the argument types. Here a long
    /// comes back and one Displacementd is sent.
    /// </summary>
    public async System.Threading.Tasks.Task<long> call_attachClosestTargetAtFrameAsync(xde.unity.math.Displacementd arg_1) {
        // Setup
        m_client.onOperationStarted((string)("attachClosestTargetAtFrame"));
        // Call the operation
        long ret = await m_client.XsmClient.call_operation<long, xde.unity.math.Displacementd>(op_key_attachClosestTargetAtFrame, arg_1);
        // Return
        m_client.onOperationEnded((string)("attachClosestTargetAtFrame"));
        return ret;
    }
    /// <summary>
    /// The long argument is sent as given. Nothing checks it against m_target_bodies_id or
    /// target_bodies.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_attachAtMinDistAsync(long arg_1) {
        // Setup
        m_client.onOperationStarted((string)("attachAtMinDist"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, long>(op_key_attachAtMinDist, arg_1);
        // Return
        m_client.onOperationEnded((string)("attachAtMinDist"));
        return ret;
    }
    /// <summary>
    /// In the no-argument form, only the return type is given to call_operation.
    /// </summary>
    public async System.Threading.Tasks.Task<long> call_attachClosestTargetAsync() {
        // Setup
        m_client.onOperationStarted((string)("attachClosestTarget"));
        // Call the operation
        long ret = await m_client.XsmClient.call_operation<long>(op_key_attachClosestTarget);
        // Return
        m_client.onOperationEnded((string)("attachClosestTarget"));
        return ret;
    }
    /// <summary>
    /// p_enable_saturation keeps its local value. It reflects the remote side only after the next
    /// deserialize.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_enableSaturationAsync(bool arg_1) {
        // Setup
        m_client.onOperationStarted((string)("enableSaturation"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_enableSaturation, arg_1);
        // Return
        m_client.onOperationEnded((string)("enableSaturation"));
        return ret;
    }
    /// <summary>
    /// Takes no arguments and returns the remote bool unchanged.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_detachAsync() {
        // Setup
        m_client.onOperationStarted((string)("detach"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool>(op_key_detach);
        // Return
        m_client.onOperationEnded((string)("detach"));
        return ret;
    }
    /// <summary>
    /// The result is returned as the raw vector_ref. Nothing in it is resolved through
    /// m_client.getComponent, unlike setup_references.
    /// </summary>
    public async System.Threading.Tasks.Task<xde_types.vector_ref> call_getCoupledGraspBodiesAsync() {
        // Setup
        m_client.onOperationStarted((string)("getCoupledGraspBodies"));
        // Call the operation
        xde_types.vector_ref ret = await m_client.XsmClient.call_operation<xde_types.vector_ref>(op_key_getCoupledGraspBodies);
        // Return
        m_client.onOperationEnded((string)("getCoupledGraspBodies"));
        return ret;
    }
    /// <summary>
    /// Returns the remote long as is. This method does not look it up in target_bodies.
    /// </summary>
    public async System.Threading.Tasks.Task<long> call_getClosestTargetAsync() {
        // Setup
        m_client.onOperationStarted((string)("getClosestTarget"));
        // Call the operation
        long ret = await m_client.XsmClient.call_operation<long>(op_key_getClosestTarget);
        // Return
        m_client.onOperationEnded((string)("getClosestTarget"));
        return ret;
    }
    /// <summary>
    /// Sends a whole vector of offsets in one call. p_grasp_offset, which holds a single offset, is
    /// left as it was.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setGraspOffsetsAsync(xde_types.vector_displacementd arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setGraspOffsets"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_displacementd>(op_key_setGraspOffsets, arg_1);
        // Return
        m_client.onOperationEnded((string)("setGraspOffsets"));
        return ret;
    }
    /// <summary>
    /// The flag is sent remotely only. p_autocompute_gains changes locally only when deserialize
    /// next runs.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setAutoComputeGainsAsync(bool arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setAutoComputeGains"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setAutoComputeGains, arg_1);
        // Return
        m_client.onOperationEnded((string)("setAutoComputeGains"));
        return ret;
    }
    /// <summary>
    /// Both doubles are sent in the order given. p_tau and p_rot_tau are not updated here.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setTauAsync(double arg_1, double arg_2) {
        // Setup
        m_client.onOperationStarted((string)("setTau"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setTau, arg_1, arg_2);
        // Return
        m_client.onOperationEnded((string)("setTau"));
        return ret;
    }
    /// <summary>
    /// Both saturation values are sent in the order given. p_pos_saturation and p_rot_saturation
    /// keep their local values.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setSaturationAsync(double arg_1, double arg_2) {
        // Setup
        m_client.onOperationStarted((string)("setSaturation"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, double, double>(op_key_setSaturation, arg_1, arg_2);
        // Return
        m_client.onOperationEnded((string)("setSaturation"));
        return ret;
    }
    /// <summary>
    /// The int is sent without checking it against the modes documented on p_grasp_offset_mode.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setGraspOffsetModeAsync(int arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setGraspOffsetMode"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, int>(op_key_setGraspOffsetMode, arg_1);
        // Return
        m_client.onOperationEnded((string)("setGraspOffsetMode"));
        return ret;
    }
    /// <summary>
    /// Four doubles are sent in the order given. p_kt, p_kr, p_bt and p_br keep their values until
    /// the next deserialize.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setGainsAsync(double arg_1, double arg_2, double arg_3, double arg_4) {
        // Setup
        m_client.onOperationStarted((string)("setGains"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, double, double, double, double>(op_key_setGains, arg_1, arg_2, arg_3, arg_4);
        // Return
        m_client.onOperationEnded((string)("setGains"));
        return ret;
    }
    /// <summary>
    /// Sends an id and a frame together, in that order, as two typed arguments.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_attachAtFrameAsync(long arg_1, xde.unity.math.Displacementd arg_2) {
        // Setup
        m_client.onOperationStarted((string)("attachAtFrame"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, long, xde.unity.math.Displacementd>(op_key_attachAtFrame, arg_1, arg_2);
        // Return
        m_client.onOperationEnded((string)("attachAtFrame"));
        return ret;
    }
    /// <summary>
    /// Sends the target ids remotely. target_bodies and m_target_bodies_id are left untouched until
    /// data is deserialized again.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setTargetsAsync(xde_types.vector_ref arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setTargets"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_ref>(op_key_setTargets, arg_1);
        // Return
        m_client.onOperationEnded((string)("setTargets"));
        return ret;
    }
    /// <summary>
    /// Uses the no-argument form with a long result, like call_attachClosestTargetAsync, but under
    /// its own key.
    /// </summary>
    public async System.Threading.Tasks.Task<long> call_attachClosestTargetAtMinDistAsync() {
        // Setup
        m_client.onOperationStarted((string)("attachClosestTargetAtMinDist"));
        // Call the operation
        long ret = await m_client.XsmClient.call_operation<long>(op_key_attachClosestTargetAtMinDist);
        // Return
        m_client.onOperationEnded((string)("attachClosestTargetAtMinDist"));
        return ret;
    }
    /// <summary>
    /// Sends a single id and returns the remote bool.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_attachAsync(long arg_1) {
        // Setup
        m_client.onOperationStarted((string)("attach"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, long>(op_key_attach, arg_1);
        // Return
        m_client.onOperationEnded((string)("attach"));
        return ret;
    }
    /// <summary>
    /// Sends the grasp body ids remotely. grasp_bodies and m_grasp_bodies_id are not changed by
    /// this call.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setGraspBodiesAsync(xde_types.vector_ref arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setGraspBodies"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_ref>(op_key_setGraspBodies, arg_1);
        // Return
        m_client.onOperationEnded((string)("setGraspBodies"));
        return ret;
    }
    /// <summary>
    /// p_use_bilateral_coupling is not written here. The remote value shows up locally only through
    /// deserialize.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setBilateralCouplingAsync(bool arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setBilateralCoupling"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setBilateralCoupling, arg_1);
        // Return
        m_client.onOperationEnded((string)("setBilateralCoupling"));
        return ret;
    }
    /// <summary>
    /// Queries the remote side each time. No local field in this class records attachment.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_isAttachedAsync() {
        // Setup
        m_client.onOperationStarted((string)("isAttached"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool>(op_key_isAttached);
        // Return
        m_client.onOperationEnded((string)("isAttached"));
        return ret;
    }
    /// <summary>
    /// Sends one Displacementd. The local p_grasp_offset is not updated.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setGraspOffsetAsync(xde.unity.math.Displacementd arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setGraspOffset"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, xde.unity.math.Displacementd>(op_key_setGraspOffset, arg_1);
        // Return
        m_client.onOperationEnded((string)("setGraspOffset"));
        return ret;
    }
    /// <summary>
    /// The rotation counterpart of call_setAutoComputeGainsAsync. p_autocompute_rotation_gains is
    /// not updated locally.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_setAutoComputeRotationGainsAsync(bool arg_1) {
        // Setup
        m_client.onOperationStarted((string)("setAutoComputeRotationGains"));
        // Call the operation
        bool ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setAutoComputeRotationGains, arg_1);
        // Return
        m_client.onOperationEnded((string)("setAutoComputeRotationGains"));
        return ret;
    }
}
}
