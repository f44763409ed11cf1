/*
 * Client-side joint with a translational and a rotational degree of freedom that holds the joint's
 * parameters and forwards joint operations through the client's XsmClient. State lives in the p_
 * fields plus the inherited component data. size, serialize and deserialize all walk the same
 * five-entry map (component_data, parent, references, sub_components, parameters) in one fixed
 * order, so a change to one of them must be made in all three. The parent entry nests the base
 * Joint encoding inside this map. Each call_…Async method uses a per-instance operation key built
 * once in the constructor from getId(), and wraps its call in the client's start and end
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.unity.math;
using xde_types;
using xde_types.core;
using almedor.serialization.msgpack;
using xde.client.core;

namespace xde.client.core
{
    /// <summary>
    /// 
    ///    A specific joint that enables both translations and rotations about a static axis.
    ///
    /// A cylindrical joint defines the position and orientation of the joint with a <i>center</i> and an <i>axis</i>,
    /// and exposes limits and values on both its translational and its rotational DOF.
    /// </summary>
    public class CylindricalJoint : Joint
    {
        #region type
        /// <summary>
        /// Type tag for this joint class; getType returns it, so every instance reports the same
        /// string.
        /// </summary>
        public static string Type 
        {
            get
            {
                return "core/CylindricalJoint";
            }
        }

        public override string getType()
        {
            return Type;
        }
        #endregion

        #region constructor
        /// <summary>
        /// Assigns data to m_xsm_component_data, which size and serialize emit as the
        /// component_data entry; a later deserialize overwrites whatever was set here.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Each parameter field starts from the default_value helper of its wire type. The fields
        /// are emitted into the parameters map in declaration order, and size, serialize and
        /// deserialize must all keep that order.
        /// </summary>
        public xde.unity.math.Vector3d p_center = xde_vector3d.default_value();
        public xde.unity.math.Vector3d p_axis = xde_vector3d.default_value();
        public double p_initial_angle = xde_double.default_value();
        public double p_initial_position = xde_double.default_value();
        public double p_initial_rot_velocity = xde_double.default_value();
        public double p_initial_trans_velocity = xde_double.default_value();
        public double p_reference_angle = xde_double.default_value();
        public double p_reference_position = xde_double.default_value();
        /// <summary>
        /// limitsP and limitsH share the limit_data type and sit next to each other in the
        /// parameters map, so swapping them in only one of the three serialization methods would
        /// exchange their values on a read-back with no error.
        /// </summary>
        public limit_data p_limitsP = xde_limit_data.default_value();
        public limit_data p_limitsH = xde_limit_data.default_value();
        /// <summary>
        /// p_use_damping is stored independently of p_damping; both are serialized whatever the
        /// flag's value.
        /// </summary>
        public bool p_use_damping = xde_bool.default_value();
        public xde.unity.math.Vector2d p_damping = xde_vector2d.default_value();    
    
        /// <summary>
        /// The base constructor runs before this body, so getId() here already reflects the base
        /// setup. For id 7 the getVelocity key becomes
        /// "xsm.core.CylindricalJoint.7.operation.getVelocity"; the keys are not rebuilt after
        /// construction.
        /// </summary>
        public CylindricalJoint(XdeClient client, long id)
            : base(client,id)
        {
            op_key_getVelocity = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.getVelocity";
            op_key_setMinValue = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setMinValue";
            op_key_setMaxValue = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setMaxValue";
            op_key_setUseMax = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setUseMax";
            op_key_setUseMin = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setUseMin";
            op_key_setPosition = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setPosition";
            op_key_setVelocity = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.setVelocity";
            op_key_getPosition = "xsm.core.CylindricalJoint." + getId().ToString() + ".operation.getPosition";
        }
        #endregion

        #region sub components
        #pragma warning disable 0108
        /// <summary>
        /// Returns a new empty list on every call; this matches the empty sub_components map that
        /// serialize writes.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> ret = new List<IClientComponent>();
            return ret;
        }

        #pragma warning disable 0108
        /// <summary>
        /// Also empty: there are no sub-component entity names to report.
        /// </summary>
        public override List<string> getSubComponentsEntities()
        {
            List<string> ret = new List<string>();
            return ret;
        }
        #endregion

        #region serialization
        /// <summary>
        /// Computes the byte count serialize produces for the current state by adding, for each
        /// entry, the size of its key string and the size of its value. The total must stay equal
        /// to serialize's output, so an entry added to or removed from one method has to be
        /// mirrored in the other.
        /// </summary>
        public override int size()
        {
            int size = 0;
            // Header for the five top-level entries; the count must match the five blocks below
            // and the 5 that serialize writes.
            size += xsm_headers.headerSize3( 5 );
            {
                string field_name = "component_data";
                size += xde_string.size(ref field_name);
                size += xde_component_data.size(ref m_xsm_component_data);
            }
            {
                string field_name = "parent";
                size += xde_string.size(ref field_name);
                // The parent value is the whole base Joint encoding, so its size comes from
                // base.size().
                size += base.size();
            }
            {
                // references and sub_components contribute only their key and an empty-map header,
                // because no entries are written for them.
                string field_name = "references";
                size += xde_string.size(ref field_name);
                // references map header
                size += xsm_headers.headerSize3(0);
            }
            {
                string field_name = "sub_components";
                size += xde_string.size(ref field_name);
                // sub components map header
                size += xsm_headers.headerSize3(0);
                // no components
            }
            {
                string field_name = "parameters";
                size += xde_string.size(ref field_name);
                // Twelve parameter entries follow. Adding or removing a p_ field means changing
                // this count, the 12 in serialize, and the matching reads in deserialize.
                size += xsm_headers.headerSize3(12);
                {
                    string field_name2 = "center";
                    size += xde_string.size(ref field_name2);
                    size += xde_vector3d.size(ref p_center);
                }
                {
                    string field_name2 = "axis";
                    size += xde_string.size(ref field_name2);
                    size += xde_vector3d.size(ref p_axis);
                }
                {
                    string field_name2 = "initial_angle";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_initial_angle);
                }
                {
                    string field_name2 = "initial_position";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_initial_position);
                }
                {
                    string field_name2 = "initial_rot_velocity";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_initial_rot_velocity);
                }
                {
                    string field_name2 = "initial_trans_velocity";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_initial_trans_velocity);
                }
                {
                    string field_name2 = "reference_angle";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_reference_angle);
                }
                {
                    string field_name2 = "reference_position";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_reference_position);
                }
                {
                    string field_name2 = "limitsP";
                    size += xde_string.size(ref field_name2);
                    size += xde_limit_data.size(ref p_limitsP);
                }
                {
                    string field_name2 = "limitsH";
                    size += xde_string.size(ref field_name2);
                    size += xde_limit_data.size(ref p_limitsH);
                }
                {
                    string field_name2 = "use_damping";
                    size += xde_string.size(ref field_name2);
                    size += xde_bool.size(ref p_use_damping);
                }
                {
                    string field_name2 = "damping";
                    size += xde_string.size(ref field_name2);
                    size += xde_vector2d.size(ref p_damping);
                }
            }
            // Sum of every header, key and value size above.
            return size;
        }

        /// <summary>
        /// Writes the map into dest starting at offset and returns the number of bytes written, so
        /// dest needs at least size() bytes free from offset. Each helper returns its own byte
        /// count, and adding it to written places the next write directly after it.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int written = 0;
            // map header
            written += xsm_headers.serializeMapHeader(dest, 5, offset+written);

            // component data
            written += xde_string.serialize(dest, "component_data", offset+written);
            written += xde_component_data.serialize( dest, m_xsm_component_data,offset+written );

            written += xde_string.serialize(dest, "parent", offset+written);
            // base.serialize is called at the running position, so the base Joint encoding becomes
            // the value of the parent key.
            written += base.serialize(dest, offset+written);
            written += xde_string.serialize(dest, "references", offset+written);
            // Empty references map; setup_references only delegates to the base, so this class
            // adds no references of its own.
            written += xsm_headers.serializeMapHeader(dest, 0, offset+written);

            written += xde_string.serialize(dest, "sub_components", offset+written);
            written += xsm_headers.serializeMapHeader(dest, 0, offset+written);

            written += xde_string.serialize(dest, "parameters", offset+written);
            // Parameters header with 12 entries, followed by key/value pairs in field declaration
            // order.
            written += xsm_headers.serializeMapHeader(dest, 12, offset+written);
            written += xde_string.serialize(dest, "center", offset+written);
            written += xde_vector3d.serialize(dest, p_center,offset+written);
            written += xde_string.serialize(dest, "axis", offset+written);
            written += xde_vector3d.serialize(dest, p_axis,offset+written);
            written += xde_string.serialize(dest, "initial_angle", offset+written);
            written += xde_double.serialize(dest, p_initial_angle,offset+written);
            written += xde_string.serialize(dest, "initial_position", offset+written);
            written += xde_double.serialize(dest, p_initial_position,offset+written);
            written += xde_string.serialize(dest, "initial_rot_velocity", offset+written);
            written += xde_double.serialize(dest, p_initial_rot_velocity,offset+written);
            written += xde_string.serialize(dest, "initial_trans_velocity", offset+written);
            written += xde_double.serialize(dest, p_initial_trans_velocity,offset+written);
            written += xde_string.serialize(dest, "reference_angle", offset+written);
            written += xde_double.serialize(dest, p_reference_angle,offset+written);
            written += xde_string.serialize(dest, "reference_position", offset+written);
            written += xde_double.serialize(dest, p_reference_position,offset+written);
            written += xde_string.serialize(dest, "limitsP", offset+written);
            written += xde_limit_data.serialize(dest, p_limitsP,offset+written);
            written += xde_string.serialize(dest, "limitsH", offset+written);
            written += xde_limit_data.serialize(dest, p_limitsH,offset+written);
            written += xde_string.serialize(dest, "use_damping", offset+written);
            written += xde_bool.serialize(dest, p_use_damping,offset+written);
            written += xde_string.serialize(dest, "damping", offset+written);
            written += xde_vector2d.serialize(dest, p_damping,offset+written);
            // For unchanged state this equals size().
            return written;
        }

        /// <summary>
        /// Reads the layout that serialize writes and returns the bytes consumed, so the caller can
        /// move past this component. Entries are matched by position, not by key: key strings go
        /// into st or param_name and are discarded, and map sizes read into map_size are not
        /// compared. The input must therefore list the entries in exactly this order.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int read = 0;
            int map_size = 0;
            string st="";
            // Outer map header; map_size is overwritten by each later header read.
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);
            read += xde_string.deserialize(src, ref st, offset+read);
            // Replaces whatever FillComponentData stored.
            read += xde_component_data.deserialize( src, ref m_xsm_component_data,offset+read );

            read += xde_string.deserialize(src, ref st, offset+read);
            // base.deserialize consumes the parent value and restores the inherited state.
            read += base.deserialize(src, offset+read);
            read += xde_string.deserialize(src, ref st, offset+read);
            // Only the headers of references and sub_components are read, with no entries after
            // them, which mirrors the empty maps that serialize writes.
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);

            read += xde_string.deserialize(src, ref st, offset+read);
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);
            read += xde_string.deserialize(src, ref st, offset+read);
            // Parameters header; the twelve reads below follow it in serialize's order.
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);
            string param_name="";
            // The key text is read into param_name and ignored; p_center takes the next value
            // whatever that key says.
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_vector3d.deserialize(src, ref p_center,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_vector3d.deserialize(src, ref p_axis,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_initial_angle,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_initial_position,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_initial_rot_velocity,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_initial_trans_velocity,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_reference_angle,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_reference_position,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_limit_data.deserialize(src, ref p_limitsP,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_limit_data.deserialize(src, ref p_limitsH,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            // p_use_damping is read just before p_damping, so the two keep their written order.
            read += xde_bool.deserialize(src, ref p_use_damping,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_vector2d.deserialize(src, ref p_damping,offset+read);
            // Total bytes consumed, which lets the caller position the next read.
            return read;
        }

        /// <summary>
        /// Delegates to the base; this class adds no references of its own.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
        }
        #endregion

        #region pong communication
        /// <summary>
        /// Ignores buffer and offset, returns 0 and changes no field.
        /// </summary>
        public override int update_state( byte[] buffer, int offset )
         {
            return 0;
         }
        #endregion


        #region published
        /// <summary>
        /// Backing flag for Published; it is false until it is set.
        /// </summary>
        private bool new_published = false;
        /// <summary>
        /// Plain get/set over new_published; setting it starts no call and raises no notification.
        /// </summary>
        public bool Published
        {
            get
            {
                return new_published;
            }
            set
            {
                new_published = value;
            }
        }
        #endregion

        #pragma warning disable 0108
        /// <summary>
        /// Key assigned in the constructor and passed unchanged to every getVelocity call.
        /// </summary>
        private string op_key_getVelocity;
        /// <summary>
        /// Raises onOperationStarted with the plain operation name (not the full key), awaits
        /// XsmClient.call_operation with the key, then raises onOperationEnded and returns the
        /// Vector2d result. If the awaited call throws, the exception propagates and
        /// onOperationEnded is not raised for that call. The other call_…Async methods below follow
        /// the same pattern.
        /// </summary>
        public async Task<Vector2d> call_getVelocityAsync()
        {
            m_client.onOperationStarted.Invoke("getVelocity");
            var ret = await m_client.XsmClient.call_operation<Vector2d>(op_key_getVelocity);
            m_client.onOperationEnded.Invoke("getVelocity");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setMinValue;
        /// <summary>
        /// Forwards the double and the int unchanged with the setMinValue key and returns the bool
        /// result; this method does not interpret either argument.
        /// </summary>
        public async Task<bool> call_setMinValueAsync( double arg_1, int arg_2 )
        {
            m_client.onOperationStarted.Invoke("setMinValue");
            var ret = await m_client.XsmClient.call_operation<bool, double, int>(op_key_setMinValue, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("setMinValue");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setMaxValue;
        /// <summary>
        /// Same pattern as setMinValue, using the setMaxValue key and event name.
        /// </summary>
        public async Task<bool> call_setMaxValueAsync( double arg_1, int arg_2 )
        {
            m_client.onOperationStarted.Invoke("setMaxValue");
            var ret = await m_client.XsmClient.call_operation<bool, double, int>(op_key_setMaxValue, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("setMaxValue");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setUseMax;
        /// <summary>
        /// Sends a bool flag plus an int, both unchanged, and returns the bool result.
        /// </summary>
        public async Task<bool> call_setUseMaxAsync( bool arg_1, int arg_2 )
        {
            m_client.onOperationStarted.Invoke("setUseMax");
            var ret = await m_client.XsmClient.call_operation<bool, bool, int>(op_key_setUseMax, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("setUseMax");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setUseMin;
        /// <summary>
        /// Same pattern as setUseMax, using the setUseMin key.
        /// </summary>
        public async Task<bool> call_setUseMinAsync( bool arg_1, int arg_2 )
        {
            m_client.onOperationStarted.Invoke("setUseMin");
            var ret = await m_client.XsmClient.call_operation<bool, bool, int>(op_key_setUseMin, arg_1, arg_2);
            m_client.onOperationEnded.Invoke("setUseMin");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setPosition;
        /// <summary>
        /// Sends one Vector2d and returns the int result as received.
        /// </summary>
        public async Task<int> call_setPositionAsync( Vector2d arg_1 )
        {
            m_client.onOperationStarted.Invoke("setPosition");
            var ret = await m_client.XsmClient.call_operation<int, Vector2d>(op_key_setPosition, arg_1);
            m_client.onOperationEnded.Invoke("setPosition");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setVelocity;
        /// <summary>
        /// Same shape as setPosition, using the setVelocity key.
        /// </summary>
        public async Task<int> call_setVelocityAsync( Vector2d arg_1 )
        {
            m_client.onOperationStarted.Invoke("setVelocity");
            var ret = await m_client.XsmClient.call_operation<int, Vector2d>(op_key_setVelocity, arg_1);
            m_client.onOperationEnded.Invoke("setVelocity");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_getPosition;
        /// <summary>
        /// Takes no arguments and returns the Vector2d result of the getPosition operation.
        /// </summary>
        public async Task<Vector2d> call_getPositionAsync()
        {
            m_client.onOperationStarted.Invoke("getPosition");
            var ret = await m_client.XsmClient.call_operation<Vector2d>(op_key_getPosition);
            m_client.onOperationEnded.Invoke("getPosition");
            return ret;
        }
    }
}
