/*
 * Client-side proxy for a finite-element wire component. It encodes itself through the msgpack
 * header helpers as a map of five entries: component_data, parent, references, sub_components and
 * parameters, and size() predicts exactly what serialize writes. Deserialize keeps attach points
 * only as raw ids, and setup_references must run afterwards to turn them into BeamAttach objects
 * through the client. update_state reads the published node positions into a private field, which
 * read_positions hands back. Five async methods forward remote operations using keys built once in
 * the constructor, and each one raises the client's started and ended callbacks around the call.
 */
using System;
using System.Collections.Generic;

namespace xde.client.core {

 /// <summary>
 /// Client proxy for a finite-element wire body. It adds attach point links, 18 parameters,
 /// published node positions and five remote operations on top of Body.
 /// </summary>
 public class FEWire: Body {

        /// <summary>
        /// Filled by setup_references. It stays empty until then, so serializing before that writes
        /// an empty attach list.
        /// </summary>
        public List<BeamAttach> attach_points;
	
       /// <summary>
       /// Raw ids from the last deserialize. They are only resolved into attach_points when
       /// setup_references runs.
       /// </summary>
       public List<long> m_attach_points_id;

       /// <summary>
       /// The static Type and the getType override return the same literal, so the type name is the
       /// same whether it is read from the class or from an instance.
       /// </summary>
       public static string Type {
            get { return "core/FEWire";  }
        }

        public override string getType() { return Type; }

        /// <summary>
        /// This hides no virtual member. It assigns the field that Body exposes to this class.
        /// </summary>
        public void FillComponentData(xde_types.component_data data) { m_xsm_component_data = data; }
        
        /// <summary>
        /// Each key is assigned in the constructor and read only by the call_ method with the
        /// matching operation name. They are not part of the serialized stream.
        /// </summary>
        private string op_key_getCurrentConfiguration;
        private string op_key_getVelocities;
        private string op_key_setPositions;
        private string op_key_getReferenceConfiguration;
        private string op_key_setAmbientTranslationDamping;
        /// <summary>
        /// Set and cleared from outside through Published.
        /// </summary>
        private bool new_published = false;
        /// <summary>
        /// The 18 public p_ fields are the 18 entries of the parameters map. Each starts at the
        /// default_value of the xde_types serializer that encodes it. size, serialize and
        /// deserialize all walk them in this same declaration order, so a reordering here must be
        /// repeated in all three methods.
        /// </summary>
        public string p_contact_material = xde_types.xde_string.default_value();
        public int p_nb_nodes = xde_types.xde_int.default_value();
        public double p_linear_mass = xde_types.xde_double.default_value();
        public double p_damping_coeff = xde_types.xde_double.default_value();
        public double p_ambient_damping = xde_types.xde_double.default_value();
        public xde_types.core.wire_configuration p_configuration_type = xde_types.core.xde_wire_configuration.default_value();
        public xde_types.vector_vector3d p_reference_positions = xde_types.xde_vector_vector3d.default_value();
        public xde.unity.math.Vector3d p_reference_start = xde_types.xde_vector3d.default_value();
        public xde.unity.math.Vector3d p_reference_end = xde_types.xde_vector3d.default_value();
        public bool p_custom_start_position = xde_types.xde_bool.default_value();
        public xde_types.vector_vector3d p_start_position = xde_types.xde_vector_vector3d.default_value();
        public xde_types.vector_vector3d p_start_velocities = xde_types.xde_vector_vector3d.default_value();
        public xde_types.core.wire_stiffness_computation_mode p_stiffness_computation_mode = xde_types.core.xde_wire_stiffness_computation_mode.default_value();
        public double p_young = xde_types.xde_double.default_value();
        public double p_axial_stiffness = xde_types.xde_double.default_value();
        public double p_radius = xde_types.xde_double.default_value();
        public double p_damping = xde_types.xde_double.default_value();
        public xde_types.core.wire_compression p_compression = xde_types.core.xde_wire_compression.default_value();
        /// <summary>
        /// Written only by update_state and read only by read_positions. It is not in the
        /// parameters map, so serialize and deserialize never touch it.
        /// </summary>
        private xde_types.core.wire_positions m_published_positions = xde_types.core.xde_wire_positions.default_value();

        /// <summary>
        /// The operation keys contain the id. Since the id is fixed once the proxy is built, these
        /// keys are built once here; for id 7 the first key is
        /// "xsm.core.FEWire.7.operation.getCurrentConfiguration".
        /// </summary>
        public FEWire(XdeClient client, long id): base(client, id)
        {
            // Both lists start empty. A proxy that was just built therefore serializes a
            // zero-length attach array, and deserialize can fill m_attach_points_id without a null
            // check.
            attach_points = new List<BeamAttach>();
            m_attach_points_id = new List<long>();
            // All five keys share the same prefix of type path and id and differ only in the
            // trailing operation name. A proxy built with a different id gets a separate set of
            // keys.
            op_key_getCurrentConfiguration = "xsm.core.FEWire." + getId().ToString() + ".operation.getCurrentConfiguration";
            op_key_getVelocities = "xsm.core.FEWire." + getId().ToString() + ".operation.getVelocities";
            op_key_setPositions = "xsm.core.FEWire." + getId().ToString() + ".operation.setPositions";
            op_key_getReferenceConfiguration = "xsm.core.FEWire." + getId().ToString() + ".operation.getReferenceConfiguration";
            op_key_setAmbientTranslationDamping = "xsm.core.FEWire." + getId().ToString() + ".operation.setAmbientTranslationDamping";
        }

        /// <summary>
        /// Builds a new empty list on each call. This matches the sub_components map, which size
        /// and serialize always write with zero entries.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        
        /// <summary>
        /// Like getSubComponents, this gives a fresh empty list, so callers may change it without
        /// affecting the proxy.
        /// </summary>
        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Must match serialize byte for byte: the same keys, the same order and the same entry
        /// counts.
        /// </summary>
        public override int size()
        {
            
            // Running byte total. Each entry adds the encoded size of its key string and then the
            // size of its value, in the order serialize writes them.
            int s_xsm_size_counter = 0;
            // Top-level map header for the five entries that follow. The 5 must match
            // serializeMapHeader(dest, 5, ...) in serialize.
            s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                // The component_data value is measured from m_xsm_component_data, the same field
                // that FillComponentData assigns and deserialize fills.
                string component_data_key = "component_data"; s_xsm_size_counter += xde_types.xde_string.size(ref component_data_key); s_xsm_size_counter += xde_types.xde_component_data.size(ref m_xsm_component_data);
                // The parent entry holds the whole Body encoding, so its size is whatever Body
                // reports.
                string parent_key = "parent"; s_xsm_size_counter += xde_types.xde_string.size(ref parent_key); s_xsm_size_counter +=  base.size();
                // The references map has one entry, attach_points, and the header is sized for
                // that single entry.
                string references_key = "references"; s_xsm_size_counter += xde_types.xde_string.size(ref references_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(1); 
                    
                    // A zero count is valid and gives an empty array header.
                    string attach_points_key = "attach_points"; s_xsm_size_counter += xde_types.xde_string.size(ref attach_points_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(attach_points.Count); 
                    // Null entries are counted as a -1 reference, the same as serialize writes.
                    for(int i = 0; i < attach_points.Count; i++) { long attach_points_ref = attach_points[i] == null ? -1 : attach_points[i].getId() ; s_xsm_size_counter += xde_types.xde_ref.size(ref attach_points_ref); } 
                // sub_components is an empty map, so only its key and a zero-count header add to
                // the total.
                string sub_components_key = "sub_components"; s_xsm_size_counter += xde_types.xde_string.size(ref sub_components_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
                // The 18 here must equal the number of key and value pairs below, and the count
                // written by serialize. A parameter added to only one of these places corrupts the
                // stream.
                string parameters_key = "parameters"; s_xsm_size_counter += xde_types.xde_string.size(ref parameters_key); s_xsm_size_counter += almedor.serialization.msgpack.xsm_headers.headerSize3(18); 
                    // From here each parameter adds the size of its key string and then the size
                    // of its value from the serializer for that value's type. This is the order
                    // serialize and deserialize use.
                    string p_contact_material_key = "contact_material"; s_xsm_size_counter += xde_types.xde_string.size(ref p_contact_material_key);
                    s_xsm_size_counter += xde_types.xde_string.size(ref p_contact_material);
                    string p_nb_nodes_key = "nb_nodes"; s_xsm_size_counter += xde_types.xde_string.size(ref p_nb_nodes_key);
                    s_xsm_size_counter += xde_types.xde_int.size(ref p_nb_nodes);
                    string p_linear_mass_key = "linear_mass"; s_xsm_size_counter += xde_types.xde_string.size(ref p_linear_mass_key);
                    s_xsm_size_counter += xde_types.xde_double.size(ref p_linear_mass);
                    string p_damping_coeff_key = "damping_coeff"; s_xsm_size_counter += xde_types.xde_string.size(ref p_damping_coeff_key);
                    s_xsm_size_counter += xde_types.xde_double.size(ref p_damping_coeff);
                    string p_ambient_damping_key = "ambient_damping"; s_xsm_size_counter += xde_types.xde_string.size(ref p_ambient_damping_key);
                    s_xsm_size_counter += xde_types.xde_double.size(ref p_ambient_damping);
                    string p_configuration_type_key = "configuration_type"; s_xsm_size_counter += xde_types.xde_string.size(ref p_configuration_type_key);
                    s_xsm_size_counter += xde_types.core.xde_wire_configuration.size(ref p_configuration_type);
                    string p_reference_positions_key = "reference_positions"; s_xsm_size_counter += xde_types.xde_string.size(ref p_reference_positions_key);
                    s_xsm_size_counter += xde_types.xde_vector_vector3d.size(ref p_reference_positions);
                    string p_reference_start_key = "reference_start"; s_xsm_size_counter += xde_types.xde_string.size(ref p_reference_start_key);
                    s_xsm_size_counter += xde_types.xde_vector3d.size(ref p_reference_start);
                    string p_reference_end_key = "reference_end"; s_xsm_size_counter += xde_types.xde_string.size(ref p_reference_end_key);
                    s_xsm_size_counter += xde_types.xde_vector3d.size(ref p_reference_end);
                    string p_custom_start_position_key = "custom_start_position"; s_xsm_size_counter += xde_types.xde_string.size(ref p_custom_start_position_key);
                    s_xsm_size_counter += xde_types.xde_bool.size(ref p_custom_start_position);
                    string p_start_position_key = "start_position"; s_xsm_size_counter += xde_types.xde_string.size(ref p_start_position_key);
                    s_xsm_size_counter += xde_types.xde_vector_vector3d.size(ref p_start_position);
                    string p_start_velocities_key = "start_velocities"; s_xsm_size_counter += xde_types.xde_string.size(ref p_start_velocities_key);
                    s_xsm_size_counter += xde_types.xde_vector_vector3d.size(ref p_start_velocities);
                    string p_stiffness_computation_mode_key = "stiffness_computation_mode"; s_xsm_size_counter += xde_types.xde_string.size(ref p_stiffness_computation_mode_key);
                    s_xsm_size_counter += xde_types.core.xde_wire_stiffness_computation_mode.size(ref p_stiffness_computation_mode);
                    string p_young_key = "young"; s_xsm_size_counter += xde_types.xde_string.size(ref p_young_key);
                    s_xsm_size_counter += xde_types.xde_double.size(ref p_young);
                    string p_axial_stiffness_key = "axial_stiffness"; s_xsm_size_counter += xde_types.xde_string.size(ref p_axial_stiffness_key);
                    s_xsm_size_counter += xde_types.xde_double.size(ref p_axial_stiffness);
                    string p_radius_key = "radius"; s_xsm_size_counter += xde_types.xde_string.size(ref p_radius_key);
                    s_xsm_size_counter += xde_types.xde_double.size(ref p_radius);
                    string p_damping_key = "damping"; s_xsm_size_counter += xde_types.xde_string.size(ref p_damping_key);
                    s_xsm_size_counter += xde_types.xde_double.size(ref p_damping);
                    string p_compression_key = "compression"; s_xsm_size_counter += xde_types.xde_string.size(ref p_compression_key);
                    s_xsm_size_counter += xde_types.core.xde_wire_compression.size(ref p_compression);
            // The caller uses this total to give serialize a buffer with at least this many bytes
            // from its offset.
            return s_xsm_size_counter;
        }

        /// <summary>
        /// Writes into dest from offset and returns the bytes written. It needs at least size()
        /// bytes of room.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            
            // idx is an absolute position in dest. The method returns idx - offset, the number of
            // bytes written, which should equal size().
            int idx = offset;
            // Opens the top-level map with five entries. The same five keys follow in order and
            // are counted by size.
            idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, idx);
                idx += xde_types.xde_string.serialize(dest, "component_data", idx); idx += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, idx);
                // Body encodes itself in place of the parent map. The index moves by the length
                // Body returns.
                idx += xde_types.xde_string.serialize(dest, "parent", idx); idx +=  base.serialize(dest, idx);
                // Key and a one-entry map header for references. Its only entry is attach_points.
                idx += xde_types.xde_string.serialize(dest, "references", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, idx); 
                        
                idx += xde_types.xde_string.serialize(dest, "attach_points", idx);
                // The length is read once, so the header count and the loop bound always agree.
                int attach_points_length = attach_points.Count;
                idx += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, attach_points_length, idx);
                // A null slot is written as -1 instead of being skipped, so the array keeps its
                // length and each position. For example, [a, null, b] writes a's id, -1 and b's
                // id. Deserialize stores -1 in that slot, and setup_references then passes -1 to
                // getComponent.
                for(int i = 0; i < attach_points_length; i++) { long attach_points_ref = attach_points[i] == null ? -1 : attach_points[i].getId() ; idx += xde_types.xde_ref.serialize(dest, attach_points_ref, idx); }
                // Always an empty map. This matches getSubComponents and the zero count that size
                // uses.
                idx += xde_types.xde_string.serialize(dest, "sub_components", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, idx);
                // The parameters are written in a fixed order that deserialize reads by position.
                // The order of these lines is part of the wire format.
                idx += xde_types.xde_string.serialize(dest, "parameters", idx); idx += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 18, idx); 
                            // Each parameter is written as its key string followed by its value.
                            // deserialize reads these back in exactly this sequence.
                            idx += xde_types.xde_string.serialize(dest, "contact_material", idx); idx += xde_types.xde_string.serialize(dest, p_contact_material, idx);
                            idx += xde_types.xde_string.serialize(dest, "nb_nodes", idx); idx += xde_types.xde_int.serialize(dest, p_nb_nodes, idx);
                            idx += xde_types.xde_string.serialize(dest, "linear_mass", idx); idx += xde_types.xde_double.serialize(dest, p_linear_mass, idx);
                            idx += xde_types.xde_string.serialize(dest, "damping_coeff", idx); idx += xde_types.xde_double.serialize(dest, p_damping_coeff, idx);
                            idx += xde_types.xde_string.serialize(dest, "ambient_damping", idx); idx += xde_types.xde_double.serialize(dest, p_ambient_damping, idx);
                            idx += xde_types.xde_string.serialize(dest, "configuration_type", idx); idx += xde_types.core.xde_wire_configuration.serialize(dest, p_configuration_type, idx);
                            idx += xde_types.xde_string.serialize(dest, "reference_positions", idx); idx += xde_types.xde_vector_vector3d.serialize(dest, p_reference_positions, idx);
                            idx += xde_types.xde_string.serialize(dest, "reference_start", idx); idx += xde_types.xde_vector3d.serialize(dest, p_reference_start, idx);
                            idx += xde_types.xde_string.serialize(dest, "reference_end", idx); idx += xde_types.xde_vector3d.serialize(dest, p_reference_end, idx);
                            idx += xde_types.xde_string.serialize(dest, "custom_start_position", idx); idx += xde_types.xde_bool.serialize(dest, p_custom_start_position, idx);
                            idx += xde_types.xde_string.serialize(dest, "start_position", idx); idx += xde_types.xde_vector_vector3d.serialize(dest, p_start_position, idx);
                            idx += xde_types.xde_string.serialize(dest, "start_velocities", idx); idx += xde_types.xde_vector_vector3d.serialize(dest, p_start_velocities, idx);
                            idx += xde_types.xde_string.serialize(dest, "stiffness_computation_mode", idx); idx += xde_types.core.xde_wire_stiffness_computation_mode.serialize(dest, p_stiffness_computation_mode, idx);
                            idx += xde_types.xde_string.serialize(dest, "young", idx); idx += xde_types.xde_double.serialize(dest, p_young, idx);
                            idx += xde_types.xde_string.serialize(dest, "axial_stiffness", idx); idx += xde_types.xde_double.serialize(dest, p_axial_stiffness, idx);
                            idx += xde_types.xde_string.serialize(dest, "radius", idx); idx += xde_types.xde_double.serialize(dest, p_radius, idx);
                            idx += xde_types.xde_string.serialize(dest, "damping", idx); idx += xde_types.xde_double.serialize(dest, p_damping, idx);
                            idx += xde_types.xde_string.serialize(dest, "compression", idx); idx += xde_types.core.xde_wire_compression.serialize(dest, p_compression, idx);
            // Number of bytes written from offset. The caller can check it against size().
            return idx - offset;
        }

        /// <summary>
        /// Reads by position only. Keys are read and thrown away, so a stream with reordered or
        /// missing fields will misread every value after that point.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            
            // Absolute read position in src. The method returns idx - offset, the bytes consumed
            // from offset.
            int idx = offset;
            
            // Each map header read stores its entry count here, and the next header overwrites it.
            // The counts are not used to steer the reads, so the layout is taken from the order
            // serialize writes.
            int __xsm_sz = 0;
            // Receives each top-level key in turn. The value is overwritten at every read and is
            // never compared against the expected name.
            string __xsm_attribute_name = "";
            // Top-level map header, expected to announce the five entries written by serialize.
            idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                // Fills the same field that FillComponentData sets and that size and serialize
                // read.
                idx += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, idx);
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                // Body reads its own section and reports how many bytes it used. The next key
                // starts right after that.
                idx +=  base.deserialize(src, idx);
                // Reads the references key and its one-entry map header.
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                    
                    // The initial value is only a starting value. The read overwrites it with
                    // whatever key is in the stream, and that key is not compared.
                    string attach_points_key = "attach_points"; 
                    idx += xde_types.xde_string.deserialize(src, ref attach_points_key, idx);
                    // This stays -1 if the header read does not set it; the loop then runs zero
                    // times.
                    int attach_points_length = -1;            
                    idx += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, idx, ref attach_points_length);
                    // One holder reused for every element. Each read overwrites it before it is
                    // added to the list.
                    long attach_points_ref = -1;              
                    // Capacity only grows. Raising it before Clear avoids reallocating while
                    // adding.
                    if(m_attach_points_id.Capacity < attach_points_length) { m_attach_points_id.Capacity = attach_points_length; }
                    // Ids from an earlier deserialize are dropped. attach_points is refilled
                    // by setup_references.
                    m_attach_points_id.Clear();
                    // For example, an array header of 3 followed by the refs 4, -1 and 9 leaves
                    // m_attach_points_id as [4, -1, 9] in stream order.
                    for(int i = 0; i < attach_points_length; i++)
                    {
                        idx += xde_types.xde_ref.deserialize(src, ref attach_points_ref, idx);
                        m_attach_points_id.Add(attach_points_ref);
                    }
                // Reads the sub_components key and its map header. serialize always writes this
                // map with zero entries, so no entries are read after the header.
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                // Reads the parameters key and its map header. The 18 values follow in the order
                // serialize writes them.
                idx += xde_types.xde_string.deserialize(src, ref __xsm_attribute_name, idx);
                idx += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, idx, ref __xsm_sz);
                    
                    // Each key is read into a local and dropped, then the value is read straight
                    // into its p_ field, overwriting what the proxy held before.
                    string p_contact_material_key = "contact_material"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_contact_material_key, idx);
                    idx += xde_types.xde_string.deserialize(src, ref p_contact_material, idx);
                    string p_nb_nodes_key = "nb_nodes"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_nb_nodes_key, idx);
                    idx += xde_types.xde_int.deserialize(src, ref p_nb_nodes, idx);
                    string p_linear_mass_key = "linear_mass"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_linear_mass_key, idx);
                    idx += xde_types.xde_double.deserialize(src, ref p_linear_mass, idx);
                    string p_damping_coeff_key = "damping_coeff"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_damping_coeff_key, idx);
                    idx += xde_types.xde_double.deserialize(src, ref p_damping_coeff, idx);
                    string p_ambient_damping_key = "ambient_damping"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_ambient_damping_key, idx);
                    idx += xde_types.xde_double.deserialize(src, ref p_ambient_damping, idx);
                    string p_configuration_type_key = "configuration_type"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_configuration_type_key, idx);
                    idx += xde_types.core.xde_wire_configuration.deserialize(src, ref p_configuration_type, idx);
                    string p_reference_positions_key = "reference_positions"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_reference_positions_key, idx);
                    idx += xde_types.xde_vector_vector3d.deserialize(src, ref p_reference_positions, idx);
                    string p_reference_start_key = "reference_start"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_reference_start_key, idx);
                    idx += xde_types.xde_vector3d.deserialize(src, ref p_reference_start, idx);
                    string p_reference_end_key = "reference_end"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_reference_end_key, idx);
                    idx += xde_types.xde_vector3d.deserialize(src, ref p_reference_end, idx);
                    string p_custom_start_position_key = "custom_start_position"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_custom_start_position_key, idx);
                    idx += xde_types.xde_bool.deserialize(src, ref p_custom_start_position, idx);
                    string p_start_position_key = "start_position"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_start_position_key, idx);
                    idx += xde_types.xde_vector_vector3d.deserialize(src, ref p_start_position, idx);
                    string p_start_velocities_key = "start_velocities"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_start_velocities_key, idx);
                    idx += xde_types.xde_vector_vector3d.deserialize(src, ref p_start_velocities, idx);
                    string p_stiffness_computation_mode_key = "stiffness_computation_mode"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_stiffness_computation_mode_key, idx);
                    idx += xde_types.core.xde_wire_stiffness_computation_mode.deserialize(src, ref p_stiffness_computation_mode, idx);
                    string p_young_key = "young"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_young_key, idx);
                    idx += xde_types.xde_double.deserialize(src, ref p_young, idx);
                    string p_axial_stiffness_key = "axial_stiffness"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_axial_stiffness_key, idx);
                    idx += xde_types.xde_double.deserialize(src, ref p_axial_stiffness, idx);
                    string p_radius_key = "radius"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_radius_key, idx);
                    idx += xde_types.xde_double.deserialize(src, ref p_radius, idx);
                    string p_damping_key = "damping"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_damping_key, idx);
                    idx += xde_types.xde_double.deserialize(src, ref p_damping, idx);
                    string p_compression_key = "compression"; 
                    idx += xde_types.xde_string.deserialize(src, ref p_compression_key, idx);
                    idx += xde_types.core.xde_wire_compression.deserialize(src, ref p_compression, idx);
            // Bytes consumed from offset, so a caller can go on to the next item in the same
            // buffer.
            return idx - offset;
        }

        /// <summary>
        /// Clears attach_points, then fills it, so calling this twice lists each attach point
        /// once. The cast throws if an id resolves to a component that is not a
        /// BeamAttach.
        /// </summary>
        public override void setup_references()
        {
            // Body resolves its own references first, and then this class rebuilds its attach
            // list.
            base.setup_references();
            attach_points.Clear();
            for(int i = 0; i< m_attach_points_id.Count; i++)
            {
                // Ids are resolved in stream order, so attach_points[i] is the component for the
                // i-th ref that was read. Each lookup goes through m_client.getComponent with the
                // stored id, including -1 for a slot that was null when written.
                attach_points.Add((BeamAttach)m_client.getComponent(m_attach_points_id[i]));
            }

        }

        /// <summary>
        /// Returns the bytes consumed from offset. The published array holds a single element, the
        /// node positions.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            
            // Unlike serialize and deserialize, idx here counts from zero relative to offset. Each
            // read therefore adds offset, and idx can be returned as it is.
            int idx = 0;
            
            int __xsm_sz = 0;
            // The array header count goes into __xsm_sz but is not used. Exactly one element, the
            // wire positions, is read after it.
            idx += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset+idx, ref __xsm_sz);
            // Replaces the positions held from the previous update. read_positions returns this
            // new value until the next update_state.
            idx += xde_types.core.xde_wire_positions.deserialize(buffer, ref m_published_positions, offset + idx);
            return idx;
        }
 
        /// <summary>
        /// A plain flag that this class never reads or changes itself. Only code outside the class
        /// sets and clears it through this property.
        /// </summary>
        public bool Published { get { return new_published; } set { new_published = value; } }

        
            /// <summary>
            /// Hands back the positions from the last update_state call.
            /// </summary>
            public void read_positions(ref xde_types.core.wire_positions value) { value = m_published_positions; }

        /// <summary>
        /// The started and ended callbacks bracket the remote call. If the call throws, the ended
        /// callback is never invoked.
        /// </summary>
        public async System.Threading.Tasks.Task<xde_types.vector_vector3f> call_getCurrentConfigurationAsync()
        {
            // The started callback gets the operation name string, not the key. This lets
            // listeners track the call without knowing the component id.
            m_client.onOperationStarted.Invoke("getCurrentConfiguration");
            // Awaits the remote result typed as vector_vector3f, using the key that holds this
            // proxy's id.
            xde_types.vector_vector3f result = await m_client.XsmClient.call_operation<xde_types.vector_vector3f>(op_key_getCurrentConfiguration);
            m_client.onOperationEnded.Invoke("getCurrentConfiguration");
            return result;
        }

        /// <summary>
        /// Same started, await, ended pattern as getCurrentConfiguration, but with the
        /// getVelocities key and name.
        /// </summary>
        public async System.Threading.Tasks.Task<xde_types.vector_vector3f> call_getVelocitiesAsync()
        {
            m_client.onOperationStarted.Invoke("getVelocities");
            xde_types.vector_vector3f result = await m_client.XsmClient.call_operation<xde_types.vector_vector3f>(op_key_getVelocities);
            m_client.onOperationEnded.Invoke("getVelocities");
            return result;
        }

        /// <summary>
        /// Sends the new node positions to the remote side. The meaning of the boolean result is
        /// decided by the remote side.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_setPositionsAsync(xde_types.vector_vector3f arg_1)
        {
            // The positions go as the single argument. The second type parameter of call_operation
            // gives the argument type and the first gives the result type.
            m_client.onOperationStarted.Invoke("setPositions");
            bool result = await m_client.XsmClient.call_operation<bool, xde_types.vector_vector3f>(op_key_setPositions, arg_1);
            m_client.onOperationEnded.Invoke("setPositions");
            return result;
        }

        /// <summary>
        /// Same pattern as the other getters, using the getReferenceConfiguration key. The result
        /// comes from the remote side, not from p_reference_positions.
        /// </summary>
        public async System.Threading.Tasks.Task<xde_types.vector_vector3f> call_getReferenceConfigurationAsync()
        {
            m_client.onOperationStarted.Invoke("getReferenceConfiguration");
            xde_types.vector_vector3f result = await m_client.XsmClient.call_operation<xde_types.vector_vector3f>(op_key_getReferenceConfiguration);
            m_client.onOperationEnded.Invoke("getReferenceConfiguration");
            return result;
        }

        /// <summary>
        /// Awaits the remote call and returns the integer it produces.
        /// </summary>
        public async System.Threading.Tasks.Task<int> call_setAmbientTranslationDampingAsync(double arg_1)
        {
            // The damping value is passed as a double argument, and the remote result comes back
            // as an int. The proxy's p_ambient_damping field is not changed by this call.
            m_client.onOperationStarted.Invoke("setAmbientTranslationDamping");
            int result = await m_client.XsmClient.call_operation<int, double>(op_key_setAmbientTranslationDamping, arg_1);
            m_client.onOperationEnded.Invoke("setAmbientTranslationDamping");
            return result;
        }
       }

} // end of namespace xde
