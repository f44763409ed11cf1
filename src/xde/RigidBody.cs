/*
 * Client-side copy of one simulated rigid body. It turns the body's mass, inertia, pose, composite
 * and persistence parameters into a keyed binary map and reads them back. It also takes in the
 * latest published pose through update_state and exposes eleven server operations as awaitable
 * calls. size, serialize and deserialize walk the same fixed sequence of keys, so size predicts
 * exactly what serialize writes, and deserialize assigns fields by position alone. The constructor
 * builds one operation key per remote call from the component id, and each call_*Async method
 * wraps its call in the client's started/ended notifications.
 */
using System;
using System.Collections.Generic;
using xde.unity.math;
using xde_types;
using almedor.serialization.msgpack;
using xde.client;
using xde.unity;
using UnityEngine;

namespace xde
{
namespace client
{
namespace core
{
/// <summary>
/// Extends Body, whose own serialized content is nested under the "parent" key instead of being
/// merged into this map.
/// </summary>
public class RigidBody : xde.client.core.Body
{
    /// <summary>
    /// The new modifier hides Body.Type, and the getType override returns this value, so callers
    /// holding a Body reference still get "core/RigidBody" from getType().
    /// </summary>
    public static new string Type { get { return "core/RigidBody"; } }
    public override string getType() { return RigidBody.Type; }
    /// <summary>
    /// Replaces the component_data block that size and serialize emit first and that deserialize
    /// overwrites.
    /// </summary>
    public void FillComponentData(xde_types.component_data data)
    {
        m_xsm_component_data = data;
    }

    /// <summary>
    /// These public p_ fields are the 17 entries written under "parameters", in this same order.
    /// Callers set them before serialize, and deserialize overwrites all of them.
    /// </summary>
    public Displacementd p_absolute_position = xde_displacementd.default_value();
    public bool p_has_composite = xde_bool.default_value();
    public string p_composite_name = xde_string.default_value();
    public double p_mass = xde_double.default_value();
    public bool p_WeigthEnabled = xde_bool.default_value();
    public bool p_overwriteCOG = xde_bool.default_value();
    public Vector3d p_CenterOfGravity = xde_vector3d.default_value();
    public bool p_overwriteMomentsOfInertia = xde_bool.default_value();
    public Vector3d p_PrincipalMomentsOfInertia = xde_vector3d.default_value();
    public xde_types.matrix_double p_InertiaAxes = xde_matrix_double.default_value();
    public bool p_useFullInertiaMatrix = xde_bool.default_value();
    public xde_types.matrix_double p_fullInertiaMatrix = xde_matrix_double.default_value();
    public double p_composite_offset = xde_double.default_value();
    public string p_material = xde_string.default_value();
    public string p_persistence_filename = xde_string.default_value();
    public bool p_use_mesh_collider_persistence = xde_bool.default_value();
    public bool p_deprecated_persistence = xde_bool.default_value();
    /// <summary>
    /// Holds the last pose decoded by update_state. It is separate from p_absolute_position and is
    /// exposed only through read_position.
    /// </summary>
    private xde_types.NormalizedDisplacement m_published_position = xde_normalized_displacementf.default_value();
    /// <summary>
    /// Each key is the component id placed into a fixed pattern; for id 42 the getMass key becomes
    /// "xsm.core.RigidBody.42.operation.getMass".
    /// </summary>
    public RigidBody(xde.client.XdeClient client, long id) : base(client, id)
    {
        op_key_remove_composite_persistence_data = "xsm.core.RigidBody." + getId().ToString() + ".operation.remove_composite_persistence_data";
        op_key_getCOG = "xsm.core.RigidBody." + getId().ToString() + ".operation.getCOG";
        op_key_setPrincipalMomentsOfInertia = "xsm.core.RigidBody." + getId().ToString() + ".operation.setPrincipalMomentsOfInertia";
        op_key_getName = "xsm.core.RigidBody." + getId().ToString() + ".operation.getName";
        op_key_getMass = "xsm.core.RigidBody." + getId().ToString() + ".operation.getMass";
        op_key_getPrincipalMomentsOfInertia = "xsm.core.RigidBody." + getId().ToString() + ".operation.getPrincipalMomentsOfInertia";
        op_key_replaceMassAndPrincipalMomentsOfInertia = "xsm.core.RigidBody." + getId().ToString() + ".operation.replaceMassAndPrincipalMomentsOfInertia";
        op_key_setMass = "xsm.core.RigidBody." + getId().ToString() + ".operation.setMass";
        op_key_getPrincipalInertiaAxes = "xsm.core.RigidBody." + getId().ToString() + ".operation.getPrincipalInertiaAxes";
        op_key_setPosition = "xsm.core.RigidBody." + getId().ToString() + ".operation.setPosition";
        op_key_enableWeigth = "xsm.core.RigidBody." + getId().ToString() + ".operation.enableWeigth";
    }
    /// <summary>
    /// These are computed once in the constructor from getId(), so they stay fixed for the lifetime
    /// of the instance.
    /// </summary>
    private string op_key_remove_composite_persistence_data;
    private string op_key_getCOG;
    private string op_key_setPrincipalMomentsOfInertia;
    private string op_key_getName;
    private string op_key_getMass;
    private string op_key_getPrincipalMomentsOfInertia;
    private string op_key_replaceMassAndPrincipalMomentsOfInertia;
    private string op_key_setMass;
    private string op_key_getPrincipalInertiaAxes;
    private string op_key_setPosition;
    private string op_key_enableWeigth;

    /// <summary>
    /// Returns a new empty list on each call, matching the empty "sub_components" map that
    /// serialize writes.
    /// </summary>
    public override System.Collections.Generic.List<xde.client.IClientComponent> getSubComponents() { return new List<xde.client.IClientComponent>(); }
    public override List<string> getSubComponentsEntities() { return new List<string>(); }
    /// <summary>
    /// Adds up the byte length of every header, key string and value that serialize writes, in the
    /// same order. A field added to or removed from serialize or deserialize must be changed here
    /// as well, or the buffer sized from this count will not match.
    /// </summary>
    public override int size()
    {
        int size = 0;
        size += xsm_headers.headerSize3(5);
        string key;
        key = "component_data"; size += xde_string.size(ref key);
        size += xde_component_data.size(ref m_xsm_component_data);

        key = "parent"; size += xde_string.size(ref key);
        // The parent entry's length is the whole length of the base Body's own serialized form.
        size += base.size();

        key = "references"; size += xde_string.size(ref key);
        // References and sub-components cost only an empty map header each, because a rigid body
        // carries neither.
        size += xsm_headers.headerSize3(0);

        key = "sub_components"; size += xde_string.size(ref key);
        size += xsm_headers.headerSize3(0);

        key = "parameters"; size += xde_string.size(ref key);
        // The header announces 17 entries, which must equal the number of key/value pairs counted
        // below.
        size += xsm_headers.headerSize3(17);

        key = "absolute_position"; size += xde_string.size(ref key);
        size += xde_displacementd.size(ref p_absolute_position);
        key = "has_composite"; size += xde_string.size(ref key);
        size += xde_bool.size(ref p_has_composite);
        key = "composite_name"; size += xde_string.size(ref key);
        size += xde_string.size(ref p_composite_name);
        key = "mass"; size += xde_string.size(ref key);
        size += xde_double.size(ref p_mass);
        key = "WeigthEnabled"; size += xde_string.size(ref key);
        size += xde_bool.size(ref p_WeigthEnabled);
        key = "overwriteCOG"; size += xde_string.size(ref key);
        size += xde_bool.size(ref p_overwriteCOG);
        key = "CenterOfGravity"; size += xde_string.size(ref key);
        size += xde_vector3d.size(ref p_CenterOfGravity);
        key = "overwriteMomentsOfInertia"; size += xde_string.size(ref key);
        size += xde_bool.size(ref p_overwriteMomentsOfInertia);
        key = "PrincipalMomentsOfInertia"; size += xde_string.size(ref key);
        size += xde_vector3d.size(ref p_PrincipalMomentsOfInertia);
        key = "InertiaAxes"; size += xde_string.size(ref key);
        size += xde_matrix_double.size(ref p_InertiaAxes);
        key = "useFullInertiaMatrix"; size += xde_string.size(ref key);
        size += xde_bool.size(ref p_useFullInertiaMatrix);
        key = "fullInertiaMatrix"; size += xde_string.size(ref key);
        size += xde_matrix_double.size(ref p_fullInertiaMatrix);
        key = "composite_offset"; size += xde_string.size(ref key);
        size += xde_double.size(ref p_composite_offset);
        key = "material"; size += xde_string.size(ref key);
        size += xde_string.size(ref p_material);
        key = "persistence_filename"; size += xde_string.size(ref key);
        size += xde_string.size(ref p_persistence_filename);
        key = "use_mesh_collider_persistence"; size += xde_string.size(ref key);
        size += xde_bool.size(ref p_use_mesh_collider_persistence);
        key = "deprecated_persistence"; size += xde_string.size(ref key);
        size += xde_bool.size(ref p_deprecated_persistence);
        return size;
    }
    /// <summary>
    /// Writes into dest starting at offset and returns the number of bytes written, not the end
    /// position. For example, starting at offset 10 and ending at 210 returns 200.
    /// </summary>
    public override int serialize(byte[] dest, int offset)
    {
        int size = offset;
        // The top level is a map of exactly five entries: component_data, parent, references,
        // sub_components and parameters.
        size += xsm_headers.serializeMapHeader(dest, 5, size);
        size += xde_string.serialize(dest, "component_data", size);
        size += xde_component_data.serialize(dest, m_xsm_component_data, size);

        size += xde_string.serialize(dest, "parent", size);
        // Body writes its own fields at the current position and returns their length, so they
        // form the value of "parent".
        size += base.serialize(dest, size);

        size += xde_string.serialize(dest, "references", size);
        size += xsm_headers.serializeMapHeader(dest, 0, size);

        size += xde_string.serialize(dest, "sub_components", size);
        size += xsm_headers.serializeMapHeader(dest, 0, size);

        size += xde_string.serialize(dest, "parameters", size);
        // This count must match the 17 pairs written below, or a reader walking the map will
        // misread what follows it.
        size += xsm_headers.serializeMapHeader(dest, 17, size);

        size += xde_string.serialize(dest, "absolute_position", size);
        size += xde_displacementd.serialize(dest, p_absolute_position, size);
        size += xde_string.serialize(dest, "has_composite", size);
        size += xde_bool.serialize(dest, p_has_composite, size);
        size += xde_string.serialize(dest, "composite_name", size);
        size += xde_string.serialize(dest, p_composite_name, size);
        size += xde_string.serialize(dest, "mass", size);
        size += xde_double.serialize(dest, p_mass, size);
        size += xde_string.serialize(dest, "WeigthEnabled", size);
        size += xde_bool.serialize(dest, p_WeigthEnabled, size);
        size += xde_string.serialize(dest, "overwriteCOG", size);
        size += xde_bool.serialize(dest, p_overwriteCOG, size);
        size += xde_string.serialize(dest, "CenterOfGravity", size);
        size += xde_vector3d.serialize(dest, p_CenterOfGravity, size);
        size += xde_string.serialize(dest, "overwriteMomentsOfInertia", size);
        size += xde_bool.serialize(dest, p_overwriteMomentsOfInertia, size);
        size += xde_string.serialize(dest, "PrincipalMomentsOfInertia", size);
        size += xde_vector3d.serialize(dest, p_PrincipalMomentsOfInertia, size);
        size += xde_string.serialize(dest, "InertiaAxes", size);
        size += xde_matrix_double.serialize(dest, p_InertiaAxes, size);
        size += xde_string.serialize(dest, "useFullInertiaMatrix", size);
        size += xde_bool.serialize(dest, p_useFullInertiaMatrix, size);
        size += xde_string.serialize(dest, "fullInertiaMatrix", size);
        size += xde_matrix_double.serialize(dest, p_fullInertiaMatrix, size);
        size += xde_string.serialize(dest, "composite_offset", size);
        size += xde_double.serialize(dest, p_composite_offset, size);
        size += xde_string.serialize(dest, "material", size);
        size += xde_string.serialize(dest, p_material, size);
        size += xde_string.serialize(dest, "persistence_filename", size);
        size += xde_string.serialize(dest, p_persistence_filename, size);
        size += xde_string.serialize(dest, "use_mesh_collider_persistence", size);
        size += xde_bool.serialize(dest, p_use_mesh_collider_persistence, size);
        size += xde_string.serialize(dest, "deprecated_persistence", size);
        size += xde_bool.serialize(dest, p_deprecated_persistence, size);
        return size - offset;
    }

    /// <summary>
    /// Reads purely by position. Every key string is decoded into key or key2 and thrown away, and
    /// map sizes are read into map_size without being checked. Input whose keys come in another
    /// order, or with a different number of entries, would fill the wrong fields. Returns the
    /// number of bytes consumed.
    /// </summary>
    public override int deserialize(byte[] src, int offset)
    {
        int start = offset;
        int map_size = 0; string key = "";
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
        offset += xde_string.deserialize(src, ref key, offset);
        offset += xde_component_data.deserialize(src, ref m_xsm_component_data, offset);

        offset += xde_string.deserialize(src, ref key, offset);
        // The base Body consumes its own nested content and reports how far it read.
        offset += base.deserialize(src, offset);

        offset += xde_string.deserialize(src, ref key, offset);
        // Only the headers of references and sub_components are consumed, with no entries after
        // them, so both maps are expected to be empty.
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);

        offset += xde_string.deserialize(src, ref key, offset);
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);

        offset += xde_string.deserialize(src, ref key, offset);
        offset += xsm_headers.deserializeMapHeader(src, offset, ref map_size);
        // key2 only receives the parameter names and is never compared with anything.
        string key2 = "";

        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_displacementd.deserialize(src, ref p_absolute_position, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_bool.deserialize(src, ref p_has_composite, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_string.deserialize(src, ref p_composite_name, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_double.deserialize(src, ref p_mass, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_bool.deserialize(src, ref p_WeigthEnabled, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_bool.deserialize(src, ref p_overwriteCOG, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_vector3d.deserialize(src, ref p_CenterOfGravity, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_bool.deserialize(src, ref p_overwriteMomentsOfInertia, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_vector3d.deserialize(src, ref p_PrincipalMomentsOfInertia, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_matrix_double.deserialize(src, ref p_InertiaAxes, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_bool.deserialize(src, ref p_useFullInertiaMatrix, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_matrix_double.deserialize(src, ref p_fullInertiaMatrix, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_double.deserialize(src, ref p_composite_offset, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_string.deserialize(src, ref p_material, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_string.deserialize(src, ref p_persistence_filename, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_bool.deserialize(src, ref p_use_mesh_collider_persistence, offset);
        offset += xde_string.deserialize(src, ref key2, offset);
        offset += xde_bool.deserialize(src, ref p_deprecated_persistence, offset);
        return offset - start;
    }
    /// <summary>
    /// Adds nothing to the base step, because a rigid body has no reference fields of its own to
    /// resolve.
    /// </summary>
    public override void setup_references()
    {
        base.setup_references();
    }

    /// <summary>
    /// State messages are an array header followed by one normalized displacement. array_size is
    /// read but not used. start counts bytes relative to offset and is returned as the length
    /// consumed.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
        int start = 0;
        int array_size = 0;
        start += xsm_headers.deserializeArrayHeader(buffer, offset + start, ref array_size);
        start += xde_normalized_displacementf.deserialize(buffer, ref m_published_position, offset + start);
        return start;
    }

    private bool new_published;
    /// <summary>
    /// The new modifier hides Body's Published with a separate backing field, so code that reaches
    /// this object through a Body reference reads and writes the base member, not this one.
    /// </summary>
    public new bool Published {
        get { return new_published; }
        set { new_published = value; }
    }
    /// <summary>
    /// Copies the last pose stored by update_state. It stays at the default value until the first
    /// state message arrives.
    /// </summary>
    public void read_position(ref xde_types.NormalizedDisplacement value)
    {
        value = m_published_position;
    }
    /// <summary>
    /// Each call_*Async method follows the same pattern: notify the client that the named operation
    /// started, await the remote call on its precomputed key, notify that it ended, and return the
    /// server's result. If the awaited call throws, the exception propagates before
    /// onOperationEnded runs.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> call_remove_composite_persistence_dataAsync()
    {
        m_client.onOperationStarted(@"remove_composite_persistence_data");
        bool __res = await m_client.XsmClient.call_operation<bool>(op_key_remove_composite_persistence_data);
        m_client.onOperationEnded(@"remove_composite_persistence_data");
        return __res;
    }

    public async System.Threading.Tasks.Task<xde.unity.math.Vector3d> call_getCOGAsync()
    {
        m_client.onOperationStarted(@"getCOG");
        xde.unity.math.Vector3d __res = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_getCOG);
        m_client.onOperationEnded(@"getCOG");
        return __res;
    }

    public async System.Threading.Tasks.Task<bool> call_setPrincipalMomentsOfInertiaAsync(xde.unity.math.Vector3d arg_1)
    {
        m_client.onOperationStarted(@"setPrincipalMomentsOfInertia");
        // The two type arguments are the result type followed by the single argument's type.
        bool __res = await m_client.XsmClient.call_operation<bool, xde.unity.math.Vector3d>(op_key_setPrincipalMomentsOfInertia, arg_1);
        m_client.onOperationEnded(@"setPrincipalMomentsOfInertia");
        return __res;
    }

    public async System.Threading.Tasks.Task<string> call_getNameAsync()
    {
        m_client.onOperationStarted(@"getName");
        string __res = await m_client.XsmClient.call_operation<string>(op_key_getName);
        m_client.onOperationEnded(@"getName");
        return __res;
    }

    public async System.Threading.Tasks.Task<double> call_getMassAsync()
    {
        m_client.onOperationStarted(@"getMass");
        double __res = await m_client.XsmClient.call_operation<double>(op_key_getMass);
        m_client.onOperationEnded(@"getMass");
        return __res;
    }

    public async System.Threading.Tasks.Task<xde.unity.math.Vector3d> call_getPrincipalMomentsOfInertiaAsync()
    {
        m_client.onOperationStarted(@"getPrincipalMomentsOfInertia");
        xde.unity.math.Vector3d __res = await m_client.XsmClient.call_operation<xde.unity.math.Vector3d>(op_key_getPrincipalMomentsOfInertia);
        m_client.onOperationEnded(@"getPrincipalMomentsOfInertia");
        return __res;
    }

    /// <summary>
    /// Sends a vector_double and returns a vector_double from the server.
    /// </summary>
    public async System.Threading.Tasks.Task<xde_types.vector_double> call_replaceMassAndPrincipalMomentsOfInertiaAsync(xde_types.vector_double arg_1)
    {
        m_client.onOperationStarted(@"replaceMassAndPrincipalMomentsOfInertia");
        xde_types.vector_double __res = await m_client.XsmClient.call_operation<xde_types.vector_double, xde_types.vector_double>(op_key_replaceMassAndPrincipalMomentsOfInertia, arg_1);
        m_client.onOperationEnded(@"replaceMassAndPrincipalMomentsOfInertia");
        return __res;
    }

    public async System.Threading.Tasks.Task<bool> call_setMassAsync(double arg_1)
    {
        m_client.onOperationStarted(@"setMass");
        bool __res = await m_client.XsmClient.call_operation<bool, double>(op_key_setMass, arg_1);
        m_client.onOperationEnded(@"setMass");
        return __res;
    }

    public async System.Threading.Tasks.Task<xde_types.matrix_double> call_getPrincipalInertiaAxesAsync()
    {
        m_client.onOperationStarted(@"getPrincipalInertiaAxes");
        xde_types.matrix_double __res = await m_client.XsmClient.call_operation<xde_types.matrix_double>(op_key_getPrincipalInertiaAxes);
        m_client.onOperationEnded(@"getPrincipalInertiaAxes");
        return __res;
    }

    /// <summary>
    /// Returns the server's int result unchanged, and this code gives it no further meaning.
    /// </summary>
    public async System.Threading.Tasks.Task<int> call_setPositionAsync(xde.unity.math.Displacementd arg_1)
    {
        m_client.onOperationStarted(@"setPosition");
        int __res = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacementd>(op_key_setPosition, arg_1);
        m_client.onOperationEnded(@"setPosition");
        return __res;
    }

    /// <summary>
    /// The operation name is spelled "enableWeigth" here and in its key, and the same spelling
    /// appears in the WeigthEnabled parameter.
    /// </summary>
    public async System.Threading.Tasks.Task<int> call_enableWeigthAsync(bool arg_1)
    {
        m_client.onOperationStarted(@"enableWeigth");
        int __res = await m_client.XsmClient.call_operation<int, bool>(op_key_enableWeigth, arg_1);
        m_client.onOperationEnded(@"enableWeigth");
        return __res;
    }

}

} // core::
} // client::
} // xde::
