/*
 * Client-side mirror of a joint whose positions and velocities are three-component vectors; it
 * holds the joint's parameters and encodes them as a nested msgpack map. size() predicts the byte
 * count that serialize() then writes, and deserialize() reads the same layout back in the same
 * order, so the three methods must change together. The constructor builds per-instance operation
 * keys from the id. The async call_ methods send those keys through the client's XsmClient and
 * bracket each call with onOperationStarted and onOperationEnded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using xde.unity.math;
using xde_types;

// This file is machine generated do not modify.

namespace xde.client.core
{
    /// <summary>
    /// The id, the client reference and m_xsm_component_data come from the base class; this class
    /// adds the parameter set and four remote operations.
    /// </summary>
    public class CubicJoint : Joint
    {
        /// <summary>
        /// Static so the type name can be compared without an instance; getType returns the same
        /// "core/CubicJoint" string that createComponent matches exactly.
        /// </summary>
        public static string Type { get { return "core/CubicJoint"; } }
        public override string getType() { return Type; }

        /// <summary>
        /// Replaces the stored component data outright; the stored object is what size and
        /// serialize later encode under the "component_data" key.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Set once in the constructor from the id and not changed afterwards.
        /// </summary>
        private string op_key_getPositions { get; set; }
        private string op_key_setVelocity { get; set; }
        private string op_key_setPositions { get; set; }
        private string op_key_getVelocity { get; set; }

        /// <summary>
        /// Each parameter starts at its xde_* default value and is overwritten by deserialize;
        /// dropping the p_ prefix gives its key in the "parameters" submap.
        /// </summary>
        public Vector3d p_axisU = xde_vector3d.default_value();
        public Vector3d p_axisV = xde_vector3d.default_value();
        public Vector3d p_initial_positions = xde_vector3d.default_value();
        public Vector3d p_initial_transVelocity = xde_vector3d.default_value();
        public Vector3d p_reference_positions = xde_vector3d.default_value();
        public bool p_use_damping = xde_bool.default_value();
        public double p_damping = xde_double.default_value();

        /// <summary>
        /// The id is concatenated into each key, so id 42 yields
        /// "xsm.core.CubicJoint.42.operation.getPositions", and instances with different ids
        /// address different remote operations.
        /// </summary>
        public CubicJoint(XdeClient client, long id) : base(client, id)
        {
            op_key_getPositions = "xsm.core.CubicJoint." + getId() + ".operation.getPositions";            
            op_key_setVelocity = "xsm.core.CubicJoint." + getId() + ".operation.setVelocity";            
            op_key_setPositions = "xsm.core.CubicJoint." + getId() + ".operation.setPositions";            
            op_key_getVelocity = "xsm.core.CubicJoint." + getId() + ".operation.getVelocity";            
        }

        /// <summary>
        /// Returns a fresh empty list on every call because this joint owns no child components.
        /// </summary>
        public override List<IClientComponent> getSubComponents() 
        { 
            List<IClientComponent> result = new List<IClientComponent>();

            return result;
        }

        /// <summary>
        /// Also empty, consistent with the zero-entry "sub_components" map that serialize writes.
        /// </summary>
        public override List<string> getSubComponentsEntities()
        {
            List<string> sub_entities = new List<string>();

            return sub_entities;
        }

        /// <summary>
        /// The total must equal exactly the bytes serialize writes, so a buffer can be sized from
        /// it; each key string and each value is counted in the order serialize emits them.
        /// </summary>
        public override int size()
        {
            int result = 0;
            // The outer map has five entries: component_data, parent, references, sub_components
            // and parameters.
            result += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string str_component_data = "component_data";
            result += xde_string.size(ref str_component_data);
            result += xde_component_data.size(ref m_xsm_component_data);
            string str_parent = "parent";
            result += xde_string.size(ref str_parent);
            // The base class's own encoding is counted as the value of "parent", matching
            // base.serialize in serialize.
            result += base.size();
            string str_references = "references";
            result += xde_string.size(ref str_references);
            // "references" and "sub_components" are both empty maps, so only a zero-entry header
            // is counted for each.
            result += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            string str_sub_components = "sub_components";
            result += xde_string.size(ref str_sub_components);
            result += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            string str_parameters = "parameters";
            result += xde_string.size(ref str_parameters);

            // Seven pairs follow, one per parameter field; this count must equal the number of
            // key/value pairs counted below and written by serialize.
            result += almedor.serialization.msgpack.xsm_headers.headerSize3(7);
            string str_axisU = "axisU";
            result += xde_string.size(ref str_axisU);
            result += xde_vector3d.size(ref p_axisU);
            string str_axisV = "axisV";
            result += xde_string.size(ref str_axisV);
            result += xde_vector3d.size(ref p_axisV);
            string str_initial_positions = "initial_positions";
            result += xde_string.size(ref str_initial_positions);
            result += xde_vector3d.size(ref p_initial_positions);
            string str_initial_transVelocity = "initial_transVelocity";
            result += xde_string.size(ref str_initial_transVelocity);
            result += xde_vector3d.size(ref p_initial_transVelocity);
            string str_reference_positions = "reference_positions";
            result += xde_string.size(ref str_reference_positions);
            result += xde_vector3d.size(ref p_reference_positions);
            string str_use_damping = "use_damping";
            result += xde_string.size(ref str_use_damping);
            result += xde_bool.size(ref p_use_damping);
            string str_damping = "damping";
            result += xde_string.size(ref str_damping);
            result += xde_double.size(ref p_damping);

            return result;
        }

        /// <summary>
        /// Writes into dest from offset, which must have at least size() bytes free. Each
        /// serializer gets the running position and returns its own length, which advances the
        /// position; the method returns bytes written, not the end position.
        /// </summary>
        public override int serialize(byte[] dest, int offset) { 
            int result = offset;
            result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,result);
            result += xde_string.serialize(dest,"component_data",result);
            result += xde_component_data.serialize(dest,m_xsm_component_data,result);
            result += xde_string.serialize(dest,"parent",result);
            // The base class's fields are nested here under "parent"; moving this call would shift
            // every later entry.
            result += base.serialize(dest, result);
            result += xde_string.serialize(dest,"references",result);
            result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,result);
            result += xde_string.serialize(dest,"sub_components",result);
            result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,result);
            result += xde_string.serialize(dest,"parameters",result);
            result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,7,result);
            result += xde_string.serialize(dest,"axisU",result);
            result += xde_vector3d.serialize(dest, p_axisU,result);
            result += xde_string.serialize(dest,"axisV",result);
            result += xde_vector3d.serialize(dest, p_axisV,result);
            result += xde_string.serialize(dest,"initial_positions",result);
            result += xde_vector3d.serialize(dest, p_initial_positions,result);
            result += xde_string.serialize(dest,"initial_transVelocity",result);
            result += xde_vector3d.serialize(dest, p_initial_transVelocity,result);
            result += xde_string.serialize(dest,"reference_positions",result);
            result += xde_vector3d.serialize(dest, p_reference_positions,result);
            result += xde_string.serialize(dest,"use_damping",result);
            result += xde_bool.serialize(dest, p_use_damping,result);
            result += xde_string.serialize(dest,"damping",result);
            result += xde_double.serialize(dest, p_damping,result);

            // Subtracting offset turns the end position into a length, e.g. offset 10 and end
            // position 90 give 80.
            return result-offset;
        }

        /// <summary>
        /// Reads the layout serialize writes strictly by position: keys go into a scratch string
        /// and are not compared, and map sizes are read into size_of_map without being checked.
        /// Entries must therefore arrive in exactly this order. Returns bytes consumed from offset.
        /// </summary>
        public override int deserialize(byte[] src, int offset) 
        {
            int result = offset;
            int size_of_map = 0;
            string key = "";
            result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,result,ref size_of_map);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_component_data.deserialize(src,ref m_xsm_component_data,result);
            result += xde_string.deserialize(src,ref key,result);
            // The base class consumes its own nested encoding here, mirroring base.serialize.
            result += base.deserialize(src,result);
            result += xde_string.deserialize(src,ref key,result);
            result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,result,ref size_of_map);
            result += xde_string.deserialize(src,ref key,result);
            result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,result,ref size_of_map);
            result += xde_string.deserialize(src,ref key,result);
            result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,result,ref size_of_map);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_vector3d.deserialize(src,ref p_axisU,result);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_vector3d.deserialize(src,ref p_axisV,result);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_vector3d.deserialize(src,ref p_initial_positions,result);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_vector3d.deserialize(src,ref p_initial_transVelocity,result);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_vector3d.deserialize(src,ref p_reference_positions,result);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_bool.deserialize(src,ref p_use_damping,result);
            result += xde_string.deserialize(src,ref key,result);
            result += xde_double.deserialize(src,ref p_damping,result);
            return result - offset;
        }

        /// <summary>
        /// Adds no references of its own; only the base class resolves any.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
        }

        /// <summary>
        /// Reads nothing and reports zero bytes consumed, so this joint takes no per-update state
        /// from the buffer.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
                return 0;
        }

        /// <summary>
        /// A plain flag exposed through Published; nothing in this class reads or sets it.
        /// </summary>
        private bool new_published;
        public bool Published { get { return new_published; } set { new_published = value; } }


        /// <summary>
        /// Sends the getPositions key with no argument and returns the Vector3d reply;
        /// onOperationStarted and onOperationEnded are called with the operation name around the
        /// await.
        /// </summary>
        public async Task<Vector3d> call_getPositionsAsync()
        {
            m_client.onOperationStarted("getPositions");
            Vector3d result = await m_client.XsmClient.call_operation<Vector3d>(op_key_getPositions);
            m_client.onOperationEnded("getPositions");
            return result;
        }

        /// <summary>
        /// Sends the velocity vector as the single argument and returns the int the remote
        /// operation replies with.
        /// </summary>
        public async Task<int> call_setVelocityAsync(Vector3d arg_1)
        {
            m_client.onOperationStarted("setVelocity");
            int result = await m_client.XsmClient.call_operation<int, Vector3d>(op_key_setVelocity, arg_1);
            m_client.onOperationEnded("setVelocity");
            return result;
        }

        /// <summary>
        /// Same pattern as setVelocity, but on the setPositions key.
        /// </summary>
        public async Task<int> call_setPositionsAsync(Vector3d arg_1)
        {
            m_client.onOperationStarted("setPositions");
            int result = await m_client.XsmClient.call_operation<int, Vector3d>(op_key_setPositions, arg_1);
            m_client.onOperationEnded("setPositions");
            return result;
        }

        /// <summary>
        /// Same as getPositions, but on the getVelocity key.
        /// </summary>
        public async Task<Vector3d> call_getVelocityAsync()
        {
            m_client.onOperationStarted("getVelocity");
            Vector3d result = await m_client.XsmClient.call_operation<Vector3d>(op_key_getVelocity);
            m_client.onOperationEnded("getVelocity");
            return result;
        }
    }
}
