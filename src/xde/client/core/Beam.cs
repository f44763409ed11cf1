/*
 * Models a beam component on the client and moves it between memory and a msgpack buffer. The
 * top-level map always has five entries in a fixed order: component_data, parent (the nested
 * Body), references, sub_components and parameters. size predicts the byte count that serialize
 * writes, and deserialize reads the same layout back by position. deserialize only stores attach
 * point ids; setup_references must run after it to turn those ids into BeamAttach objects through
 * the client. Separately, update_state takes in published positions that read_positions hands out,
 * and the async call_ methods send named operations to the server using keys built once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using almedor;
using almedor.serialization;
using almedor.serialization.msgpack;
using xde.unity.math;
using xde_types;
using xde_types.core;


using xde.client.core;

namespace xde.client.core
{
/// <summary>
/// A beam is a Body with extra beam parameters, a list of attach points and published node
/// positions. On the wire the Body part is nested, whole, under the "parent" key.
/// </summary>
public class Beam : Body
{


    // Build-in Component Type
    public static new string Type { get { return "core/Beam" ; } } 
    /// <summary>
    /// This is a virtual override, so it returns "core/Beam" even when the object is held as a
    /// Body. The static Type property above is only hidden, and it resolves by the static type of
    /// the expression.
    /// </summary>
    public override string getType() { return Type; }


    // Component data
    public new void FillComponentData(xde_types.component_data data){
        // Declared with new, so this is not dispatched virtually: a call made through a Body-typed
        // reference does not run this method. The stored object is what size and serialize write
        // under "component_data".
        m_xsm_component_data = data;
    }

    // Component parameters
    public string p_contact_material = xde_types.xde_string.default_value();
    /// <summary>
    /// Together with p_contact_material above, the fields from here down to p_beam_compression are
    /// the 22 entries of the parameters map. Their order here matches the order in size, serialize
    /// and deserialize. Each one keeps its type's default_value until deserialize overwrites it.
    /// </summary>
    public int p_nb_nodes = xde_types.xde_int.default_value();
    public double p_linear_mass = xde_types.xde_double.default_value();
    public double p_damping_coeff = xde_types.xde_double.default_value();
    public xde_types.core.beam_configuration p_configuration_type = xde_types.core.xde_beam_configuration.default_value();
    public xde_types.vector_displacementd p_reference_displacements = xde_types.xde_vector_displacementd.default_value();
    public xde.unity.math.Vector3d p_reference_start = xde_types.xde_vector3d.default_value();
    public xde.unity.math.Vector3d p_reference_end = xde_types.xde_vector3d.default_value();
    public bool p_custom_start_position = xde_types.xde_bool.default_value();
    public xde_types.vector_displacementd p_start_position = xde_types.xde_vector_displacementd.default_value();
    public xde_types.vector_twistd p_start_velocities = xde_types.xde_vector_twistd.default_value();
    public xde_types.core.beam_stiffness_computation_mode p_stiffness_computation_mode = xde_types.core.xde_beam_stiffness_computation_mode.default_value();
    public xde_types.core.beam_composition p_composition = xde_types.core.xde_beam_composition.default_value();
    public double p_radius = xde_types.xde_double.default_value();
    public double p_torsional_stiffness = xde_types.xde_double.default_value();
    public double p_bending_stiffness_Y = xde_types.xde_double.default_value();
    public double p_bending_stiffness_Z = xde_types.xde_double.default_value();
    public double p_axial_stiffness = xde_types.xde_double.default_value();
    public double p_transverse_shear_stiffness_Y = xde_types.xde_double.default_value();
    public double p_transverse_shear_stiffness_Z = xde_types.xde_double.default_value();
    /// <summary>
    /// call_setAmbientTranslationDampingAsync does not update this field. It changes only when
    /// deserialize reads a new value, so after a remote call it can differ from what the server
    /// holds.
    /// </summary>
    public double p_ambient_trans_damping = xde_types.xde_double.default_value();
    public xde_types.core.beam_compression p_beam_compression = xde_types.core.xde_beam_compression.default_value();

    // reference
    public List<BeamAttach> attach_points;
    /// <summary>
    /// Raw ids filled by deserialize. size and serialize read attach_points, not this list, so ids
    /// that arrive through deserialize only reach the wire again after setup_references has
    /// resolved them into objects.
    /// </summary>
    public List<long> m_attach_points_id;

    /// <summary>
    /// Each remote operation key is built from this beam's id, in the form
    /// "xsm.core.Beam.&lt;id&gt;.operation.&lt;name&gt;". Because the id is fixed at construction,
    /// the keys never change afterwards.
    /// </summary>
    public Beam(XdeClient client, long id) : base(client, id)
    { 
        // Both lists start empty. A freshly built beam therefore sizes and serializes an attach
        // point array of zero elements, and setup_references adds nothing.
        attach_points = new List<BeamAttach>(); 
        m_attach_points_id = new List<long>();
        // getId() is already valid here because the base constructor has run. For example, with id
        // 7 this key becomes "xsm.core.Beam.7.operation.getCurrentConfiguration".
        op_key_getCurrentConfiguration = "xsm.core.Beam." + getId().ToString() + ".operation.getCurrentConfiguration";
        op_key_getVelocities = "xsm.core.Beam." + getId().ToString() + ".operation.getVelocities";
        op_key_setPositions = "xsm.core.Beam." + getId().ToString() + ".operation.setPositions";
        op_key_getReferenceConfiguration = "xsm.core.Beam." + getId().ToString() + ".operation.getReferenceConfiguration";
        op_key_setAmbientTranslationDamping = "xsm.core.Beam." + getId().ToString() + ".operation.setAmbientTranslationDamping";

    }

    /// <summary>
    /// Returns a new empty list on each call. This agrees with serialize, which writes the
    /// sub_components map with zero entries.
    /// </summary>
    public override System.Collections.Generic.List<IClientComponent> getSubComponents(){
        return new System.Collections.Generic.List<IClientComponent>();

    }
    /// <summary>
    /// Also empty on each call, in line with the beam having no sub components.
    /// </summary>
    public override System.Collections.Generic.List<string> getSubComponentsEntities(){
        return new System.Collections.Generic.List<string>();
    }

    /// <summary>
    /// Mirrors serialize byte for byte. base.size() covers the nested Body map under "parent", and
    /// the attach point array is sized per element, so the result grows with attach_points.Count.
    /// </summary>
    public override int size()
    {
         // Accumulates the encoded length of every header, key and value, in exactly the order
         // that serialize writes them.
         int size = 0;
        
        // The five counts the component_data, parent, references, sub_components and parameters
        // entries. It must equal the 5 passed to serializeMapHeader in serialize, or the header
        // lengths differ.
        size += almedor.serialization.msgpack.xsm_headers.headerSize3( 5 ); // the fields number
        {
            string key = "component_data";
            size += xde_types.xde_string.size(ref key);
            // Sizes whatever object FillComponentData last stored in m_xsm_component_data.
            size += xde_types.xde_component_data.size(ref m_xsm_component_data);
        }
        {
            string key = "parent";
            size += xde_types.xde_string.size(ref key);
            // Adds the full length of the Body's own map, which serialize writes as the value of
            // "parent".
            size += base.size();
        }
        {
            string key = "references";
            size += xde_types.xde_string.size(ref key);
            // The references map holds a single entry, attach_points, to match the map header of 1
            // written in serialize.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            {
                string key2 = "attach_points";
                size += xde_types.xde_string.size(ref key2);
                // The attach points are sized here as an array header, while the other reference
                // blocks use map headers. This matches serializeArrayHeader in serialize, provided
                // headerSize3 gives the same length for both header kinds.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(attach_points.Count);
                // Each element is sized from the id it will be written as. For example, ids 12 and
                // 40 plus one null entry size three refs: 12, 40 and -1.
                for(int i = 0; i<attach_points.Count; i++){
                    // A null entry in the list still takes up a slot and is sent as -1, so the
                    // element count matches the array header.
                    long r = (attach_points[i]!=null ? attach_points[i].getId() : -1);
                    size += xde_types.xde_ref.size(ref r);
                }
            }
        }
        {
            string key = "sub_components";
            size += xde_types.xde_string.size(ref key);
            // The sub_components value is just an empty map header, because no entries follow it.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
        }
        {
            string key = "parameters";
            size += xde_types.xde_string.size(ref key);
            // 22 is the number of parameter entries below. It must change together with the 22 in
            // serialize and with the fields that are read in deserialize.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(22); // the fields number
            {
                string key2 = "contact_material";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_string.size(ref p_contact_material);
            }
            {
                string key2 = "nb_nodes";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_int.size(ref p_nb_nodes);
            }
            {
                string key2 = "linear_mass";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_linear_mass);
            }
            {
                string key2 = "damping_coeff";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_damping_coeff);
            }
            {
                string key2 = "configuration_type";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.core.xde_beam_configuration.size(ref p_configuration_type);
            }
            {
                string key2 = "reference_displacements";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_vector_displacementd.size(ref p_reference_displacements);
            }
            {
                string key2 = "reference_start";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_vector3d.size(ref p_reference_start);
            }
            {
                string key2 = "reference_end";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_vector3d.size(ref p_reference_end);
            }
            {
                string key2 = "custom_start_position";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_bool.size(ref p_custom_start_position);
            }
            {
                string key2 = "start_position";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_vector_displacementd.size(ref p_start_position);
            }
            {
                string key2 = "start_velocities";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_vector_twistd.size(ref p_start_velocities);
            }
            {
                string key2 = "stiffness_computation_mode";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.core.xde_beam_stiffness_computation_mode.size(ref p_stiffness_computation_mode);
            }
            {
                string key2 = "composition";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.core.xde_beam_composition.size(ref p_composition);
            }
            {
                string key2 = "radius";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_radius);
            }
            {
                string key2 = "torsional_stiffness";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_torsional_stiffness);
            }
            {
                string key2 = "bending_stiffness_Y";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_bending_stiffness_Y);
            }
            {
                string key2 = "bending_stiffness_Z";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_bending_stiffness_Z);
            }
            {
                string key2 = "axial_stiffness";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_axial_stiffness);
            }
            {
                string key2 = "transverse_shear_stiffness_Y";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_transverse_shear_stiffness_Y);
            }
            {
                string key2 = "transverse_shear_stiffness_Z";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_transverse_shear_stiffness_Z);
            }
            {
                string key2 = "ambient_trans_damping";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.xde_double.size(ref p_ambient_trans_damping);
            }
            {
                string key2 = "beam_compression";
                size += xde_types.xde_string.size(ref key2);
                size += xde_types.core.xde_beam_compression.size(ref p_beam_compression);
            }
        }


        // This total should equal the value serialize returns for the same state. If a field is
        // added to one method and not the other, the two disagree and a buffer sized with this
        // value no longer fits the output.
        return size;
    }

    /// <summary>
    /// Writes the beam into dest starting at offset and returns the number of bytes written. Each
    /// serializer call returns its own length, and that length advances the position for the next
    /// one. dest needs at least size() bytes free after offset.
    /// </summary>
    public override int serialize(byte[] dest, int offset)
    {

        // write_size holds the absolute position in dest, not a count. For example, starting at
        // offset 100 and ending at 340 gives a return value of 240.
        int write_size = offset;

        // Order matters here because deserialize ignores key names and reads each value by
        // position.
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, write_size);
        write_size += xde_types.xde_string.serialize(dest,"component_data", write_size);
        write_size += xde_types.xde_component_data.serialize(dest,m_xsm_component_data, write_size);
        write_size += xde_types.xde_string.serialize(dest,"parent", write_size);
        // The Body base writes its own complete map here, nested as the value of "parent".
        write_size += base.serialize(dest, write_size);
        // The references block is a map with one key whose value is an array of ids.
        write_size += xde_types.xde_string.serialize(dest,"references", write_size);
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,1, write_size);
        write_size += xde_types.xde_string.serialize(dest, "attach_points", write_size);
        {
            int count = attach_points.Count;
            // The count is read once, and that same number drives both the array header and the
            // loop, so they stay in step.
            write_size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,count,write_size);
            for(int i = 0; i<count; i++){
                // A null list entry is written as -1, as in size, so the array still holds count
                // elements.
                long r = (attach_points[i]!=null ? attach_points[i].getId() : -1);
                write_size += xde_types.xde_ref.serialize(dest, r, write_size);
            }
        }
        write_size += xde_types.xde_string.serialize(dest,"sub_components", write_size);
        // An empty map for sub_components, matching getSubComponents returning nothing.
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, write_size);
        write_size += xde_types.xde_string.serialize(dest,"parameters", write_size);
        // Must match the 22 in size and the number of blocks deserialize reads. Each entry below
        // is written as a key string followed by its value.
        write_size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 22, write_size);
        write_size += xde_types.xde_string.serialize(dest,"contact_material", write_size);
        write_size += xde_types.xde_string.serialize(dest,p_contact_material, write_size);
        write_size += xde_types.xde_string.serialize(dest,"nb_nodes", write_size);
        write_size += xde_types.xde_int.serialize(dest,p_nb_nodes, write_size);
        write_size += xde_types.xde_string.serialize(dest,"linear_mass", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_linear_mass, write_size);
        write_size += xde_types.xde_string.serialize(dest,"damping_coeff", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_damping_coeff, write_size);
        write_size += xde_types.xde_string.serialize(dest,"configuration_type", write_size);
        write_size += xde_types.core.xde_beam_configuration.serialize(dest,p_configuration_type, write_size);
        write_size += xde_types.xde_string.serialize(dest,"reference_displacements", write_size);
        write_size += xde_types.xde_vector_displacementd.serialize(dest,p_reference_displacements, write_size);
        write_size += xde_types.xde_string.serialize(dest,"reference_start", write_size);
        write_size += xde_types.xde_vector3d.serialize(dest,p_reference_start, write_size);
        write_size += xde_types.xde_string.serialize(dest,"reference_end", write_size);
        write_size += xde_types.xde_vector3d.serialize(dest,p_reference_end, write_size);
        write_size += xde_types.xde_string.serialize(dest,"custom_start_position", write_size);
        write_size += xde_types.xde_bool.serialize(dest,p_custom_start_position, write_size);
        write_size += xde_types.xde_string.serialize(dest,"start_position", write_size);
        write_size += xde_types.xde_vector_displacementd.serialize(dest,p_start_position, write_size);
        write_size += xde_types.xde_string.serialize(dest,"start_velocities", write_size);
        write_size += xde_types.xde_vector_twistd.serialize(dest,p_start_velocities, write_size);
        write_size += xde_types.xde_string.serialize(dest,"stiffness_computation_mode", write_size);
        write_size += xde_types.core.xde_beam_stiffness_computation_mode.serialize(dest,p_stiffness_computation_mode, write_size);
        write_size += xde_types.xde_string.serialize(dest,"composition", write_size);
        write_size += xde_types.core.xde_beam_composition.serialize(dest,p_composition, write_size);
        write_size += xde_types.xde_string.serialize(dest,"radius", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_radius, write_size);
        write_size += xde_types.xde_string.serialize(dest,"torsional_stiffness", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_torsional_stiffness, write_size);
        write_size += xde_types.xde_string.serialize(dest,"bending_stiffness_Y", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_bending_stiffness_Y, write_size);
        write_size += xde_types.xde_string.serialize(dest,"bending_stiffness_Z", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_bending_stiffness_Z, write_size);
        write_size += xde_types.xde_string.serialize(dest,"axial_stiffness", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_axial_stiffness, write_size);
        write_size += xde_types.xde_string.serialize(dest,"transverse_shear_stiffness_Y", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_transverse_shear_stiffness_Y, write_size);
        write_size += xde_types.xde_string.serialize(dest,"transverse_shear_stiffness_Z", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_transverse_shear_stiffness_Z, write_size);
        write_size += xde_types.xde_string.serialize(dest,"ambient_trans_damping", write_size);
        write_size += xde_types.xde_double.serialize(dest,p_ambient_trans_damping, write_size);
        write_size += xde_types.xde_string.serialize(dest,"beam_compression", write_size);
        write_size += xde_types.core.xde_beam_compression.serialize(dest,p_beam_compression, write_size);

        // Returns the bytes written since offset, which should equal size() for the same state.
        return write_size-offset;
    }

    /// <summary>
    /// Like the other components, this reads by position and ignores key names and map counts. The
    /// base Body is read from the "parent" slot, so its layout must match what base.serialize
    /// writes.
    /// </summary>
    public override int deserialize(byte[] src, int offset)
    {
        // write_size is the read position in src. Each deserializer returns how many bytes it
        // consumed, and that count advances the position.
        int write_size = offset;
        // sz receives the map header counts, and tmp_key receives the top-level key strings. Both
        // are overwritten on each read and never examined.
        int sz = 0;
        string tmp_key = "";

        // Reads the five-entry top-level header. The entries are then consumed in serialize's
        // order.
        write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            // Replaces m_xsm_component_data with the decoded value.
            write_size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, write_size);
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            // Body reads its own nested map here and returns the bytes it consumed. A change to
            // Body's layout moves every offset that follows.
            write_size += base.deserialize(src, write_size);
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            // Reads the references map header. Only one entry, attach_points, is read after it.
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                // size starts at -1. If the array header fails to set it, the loop below runs zero
                // times.
                int size = -1;
                // size receives the number of ids in the array. For example, a header for 3 makes
                // the loop read three refs.
                write_size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, write_size, ref size);
                long tmp_ref=-1;
                // Grows the list's capacity to the incoming count up front so the Adds below do
                // not reallocate repeatedly. Capacity is never shrunk.
                if(m_attach_points_id.Capacity < size )
                {
                    m_attach_points_id.Capacity = size;
                }
                // Previous ids are dropped, so deserializing again replaces the list instead of
                // appending to it.
                m_attach_points_id.Clear();
                for(int i=0; i<size; i++){
                    // tmp_ref is reused for each element, and each decoded id is appended in array
                    // order. A -1 that serialize wrote for a null entry comes back here as the id
                    // -1.
                    write_size += xde_types.xde_ref.deserialize(src, ref tmp_ref, write_size);
                    m_attach_points_id.Add(tmp_ref);
                }
            }
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            // Reads only the sub_components header. serialize writes no entries under it, so
            // nothing else is read for this block.
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
        }
        {
            write_size += xde_types.xde_string.deserialize(src, ref tmp_key, write_size);
            // The parameters header is read, but its count is ignored. The 22 blocks below are
            // read in the exact order serialize wrote them.
            write_size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, write_size, ref sz);
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                // Each parameter block reads the key into a local that is then dropped, and writes
                // the value straight into its field.
                write_size += xde_types.xde_string.deserialize(src, ref p_contact_material, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_int.deserialize(src, ref p_nb_nodes, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_linear_mass, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_damping_coeff, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.core.xde_beam_configuration.deserialize(src, ref p_configuration_type, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_vector_displacementd.deserialize(src, ref p_reference_displacements, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_vector3d.deserialize(src, ref p_reference_start, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_vector3d.deserialize(src, ref p_reference_end, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_bool.deserialize(src, ref p_custom_start_position, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_vector_displacementd.deserialize(src, ref p_start_position, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_vector_twistd.deserialize(src, ref p_start_velocities, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.core.xde_beam_stiffness_computation_mode.deserialize(src, ref p_stiffness_computation_mode, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.core.xde_beam_composition.deserialize(src, ref p_composition, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_radius, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_torsional_stiffness, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_bending_stiffness_Y, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_bending_stiffness_Z, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_axial_stiffness, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_transverse_shear_stiffness_Y, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_transverse_shear_stiffness_Z, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.xde_double.deserialize(src, ref p_ambient_trans_damping, write_size);
            }
            {
                string key = "";
                write_size += xde_types.xde_string.deserialize(src, ref key, write_size);
                write_size += xde_types.core.xde_beam_compression.deserialize(src, ref p_beam_compression, write_size);
            }
        }


        // Returns the bytes consumed from src. The caller can add this to offset to reach the next
        // item in the buffer.
        return write_size-offset;
    }


    /// <summary>
    /// Resolves the stored ids into components, in order, after the base has set up its own
    /// references. attach_points is cleared before it is filled, so calling this twice does not
    /// duplicate the entries. A cast to BeamAttach throws if an id resolves to another component
    /// type.
    /// </summary>
    public override void setup_references()
    {
        // The base runs first, so Body's references are resolved before the beam resolves its own.
        base.setup_references();
        // The objects are rebuilt only from m_attach_points_id. Any BeamAttach added to
        // attach_points by hand since the last deserialize is lost here.
        attach_points.Clear();
        for(int i=0; i<m_attach_points_id.Count; i++){
            // Looks up each id through the client's component registry. The list keeps the same
            // order as the ids, so index i in attach_points matches index i in m_attach_points_id.
            attach_points.Add((BeamAttach)m_client.getComponent(m_attach_points_id[i]));
        }
    }

    /// <summary>
    /// Published state arrives as an array, and only its header is consumed. The element count in
    /// sz is not checked, and exactly one beam_positions value is read after it.
    /// </summary>
    public override int update_state(byte[] buffer, int offset)
    {
        // write_size is the read position in buffer, and it is returned relative to offset.
        int write_size = offset;

        int sz = 0;
        // sz receives the array length, but only the header's own bytes move the position forward.
        write_size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, write_size, ref sz);


        // Published State Variables


        write_size += xde_types.core.xde_beam_positions.deserialize(buffer,ref m_published_positions, write_size);

        // Returns the bytes consumed. For example, a one-byte array header followed by a 60-byte
        // positions value returns 61.
        return write_size-offset;
    }
    /// <summary>
    /// The backing field for Published. It is false until the setter is called.
    /// </summary>
    private bool new_published;

    /// <summary>
    /// Hides Body's Published with its own flag, so which flag a caller sees depends on whether it
    /// refers to the object as a Body or as a Beam.
    /// </summary>
    public new bool Published
    {
        // The setter only stores the value. Nothing else in this class reads new_published.
        set {  new_published = value; }
        get { return (this.new_published); }
    }
    
    /// <summary>
    /// Hands back the most recent positions read by update_state, or the default value if none has
    /// arrived yet.
    /// </summary>
    public void read_positions(ref xde_types.core.beam_positions value){
        // Replaces the caller's variable with the latest value from m_published_positions. That
        // value changes on the next update_state call.
        value = m_published_positions;
    }
    /// <summary>
    /// Built once in the constructor from the beam id and used as the operation key for each call
    /// below.
    /// </summary>
    private string op_key_getCurrentConfiguration;

    /// <summary>
    /// Fires onOperationStarted before the call, and onOperationEnded only after the await
    /// completes. If the call throws, the ended event is skipped. The same pattern holds for every
    /// call_ method below.
    /// </summary>
    public async Task<xde_types.vector_displacementf> call_getCurrentConfigurationAsync(){
        // The event names the operation by its plain name, without the id-based key, so listeners
        // cannot tell two beams apart from this string.
        m_client.onOperationStarted.Invoke("getCurrentConfiguration");
        // The type argument is the expected reply type. Nothing in this method stores the result
        // on the beam.
        var __ret = await m_client.XsmClient.call_operation<xde_types.vector_displacementf>(op_key_getCurrentConfiguration);

        // Raised only after a successful await. A listener that counts started and ended events
        // sees one unmatched start for each failed call.
        m_client.onOperationEnded.Invoke("getCurrentConfiguration");
        return __ret;
    }
    /// <summary>
    /// Key for the getVelocities operation, set in the constructor.
    /// </summary>
    private string op_key_getVelocities;

    /// <summary>
    /// Returns vector_twistd, the same type as p_start_velocities, but the result is not stored in
    /// that field or anywhere else.
    /// </summary>
    public async Task<xde_types.vector_twistd> call_getVelocitiesAsync(){
        m_client.onOperationStarted.Invoke("getVelocities");
        var __ret = await m_client.XsmClient.call_operation<xde_types.vector_twistd>(op_key_getVelocities);

        m_client.onOperationEnded.Invoke("getVelocities");
        return __ret;
    }
    /// <summary>
    /// Key for the setPositions operation, set in the constructor.
    /// </summary>
    private string op_key_setPositions;

    /// <summary>
    /// Sends arg_1 to the server as the operation's single argument and returns the server's bool
    /// reply.
    /// </summary>
    public async Task<bool> call_setPositionsAsync(xde_types.vector_displacementf arg_1){
        m_client.onOperationStarted.Invoke("setPositions");
        // The first type argument is the reply type and the second is the argument type. arg_1
        // goes to the server as vector_displacementf, not the vector_displacementd used by
        // p_start_position.
        var __ret = await m_client.XsmClient.call_operation<bool, xde_types.vector_displacementf>(op_key_setPositions, arg_1);

        m_client.onOperationEnded.Invoke("setPositions");
        return __ret;
    }
    /// <summary>
    /// Key for the getReferenceConfiguration operation, set in the constructor.
    /// </summary>
    private string op_key_getReferenceConfiguration;

    /// <summary>
    /// Returns vector_displacementf and leaves p_reference_displacements, which is a
    /// vector_displacementd, unchanged.
    /// </summary>
    public async Task<xde_types.vector_displacementf> call_getReferenceConfigurationAsync(){
        m_client.onOperationStarted.Invoke("getReferenceConfiguration");
        var __ret = await m_client.XsmClient.call_operation<xde_types.vector_displacementf>(op_key_getReferenceConfiguration);

        m_client.onOperationEnded.Invoke("getReferenceConfiguration");
        return __ret;
    }
    /// <summary>
    /// Key for the setAmbientTranslationDamping operation, set in the constructor.
    /// </summary>
    private string op_key_setAmbientTranslationDamping;

    /// <summary>
    /// Sends arg_1 as the damping value. The server's int reply is passed back unchanged.
    /// </summary>
    public async Task<int> call_setAmbientTranslationDampingAsync(double arg_1){
        m_client.onOperationStarted.Invoke("setAmbientTranslationDamping");
        // Sends the double argument and waits for an int reply. This method does not interpret the
        // reply.
        var __ret = await m_client.XsmClient.call_operation<int, double>(op_key_setAmbientTranslationDamping, arg_1);

        m_client.onOperationEnded.Invoke("setAmbientTranslationDamping");
        return __ret;
    }
    /// <summary>
    /// Written only by update_state and read only by read_positions. It is not part of size,
    /// serialize or deserialize, so published positions never travel in the component map.
    /// </summary>
    private xde_types.core.beam_positions m_published_positions = xde_types.core.xde_beam_positions.default_value();

}
}
