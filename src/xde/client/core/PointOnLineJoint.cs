/*
 * Client-side joint with a single translational degree of freedom that keeps its parameters in p_
 * fields and forwards position, velocity and limit operations through the client's XsmClient.
 * size, serialize and deserialize share one fixed layout: a five-entry map whose parent entry
 * nests the base Joint encoding and whose parameters entry holds nine values. Any field change
 * must therefore be mirrored in all three. Operation keys are built once in the constructor from
 * getId(), and each call_…Async method wraps its call in the client's start and end notifications.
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
    ///    A specific joint that enables one translational DOF.
    ///    
    /// This joint type lets you define limits on the translational DOF.
    /// </summary>
    public class PointOnLineJoint : Joint
    {
        #region type
        /// <summary>
        /// Type tag for this joint class; getType returns it for every instance.
        /// </summary>
        public static string Type 
        {
            get
            {
                return "core/PointOnLineJoint";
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
        /// component_data entry; deserialize later overwrites it.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// The fields start from their wire type's default_value and appear in the parameters map
        /// in this declaration order.
        /// </summary>
        public xde.unity.math.Vector3d p_center = xde_vector3d.default_value();
        public xde.unity.math.Vector3d p_axis = xde_vector3d.default_value();
        public double p_initial_position = xde_double.default_value();
        /// <summary>
        /// p_initial_rot_velocity is a Vector3d and goes through the xde_vector3d helpers in size,
        /// serialize and deserialize; changing its type means changing all three calls.
        /// </summary>
        public xde.unity.math.Vector3d p_initial_rot_velocity = xde_vector3d.default_value();
        public double p_initial_trans_velocity = xde_double.default_value();
        public double p_reference_position = xde_double.default_value();
        /// <summary>
        /// This joint carries a single limit_data set.
        /// </summary>
        public limit_data p_limitsP = xde_limit_data.default_value();
        public bool p_use_damping = xde_bool.default_value();
        public xde.unity.math.Vector2d p_damping = xde_vector2d.default_value();    
    
        /// <summary>
        /// The base constructor has run before this body, so getId() is available. The class name
        /// is part of each key, so for id 12 the setPosition key is
        /// "xsm.core.PointOnLineJoint.12.operation.setPosition", which is distinct from another
        /// joint type with the same id.
        /// </summary>
        public PointOnLineJoint(XdeClient client, long id)
            : base(client,id)
        {
            op_key_getVelocity = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.getVelocity";
            op_key_setMinValue = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setMinValue";
            op_key_setMaxValue = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setMaxValue";
            op_key_setUseMax = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setUseMax";
            op_key_setUseMin = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setUseMin";
            op_key_setPosition = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setPosition";
            op_key_setVelocity = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.setVelocity";
            op_key_getPosition = "xsm.core.PointOnLineJoint." + getId().ToString() + ".operation.getPosition";
        }
        #endregion

        #region sub components
        #pragma warning disable 0108
        /// <summary>
        /// Returns a new empty list on every call, consistent with the empty sub_components map in
        /// serialize.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> ret = new List<IClientComponent>();
            return ret;
        }

        #pragma warning disable 0108
        /// <summary>
        /// No sub-component entity names either.
        /// </summary>
        public override List<string> getSubComponentsEntities()
        {
            List<string> ret = new List<string>();
            return ret;
        }
        #endregion

        #region serialization
        /// <summary>
        /// Adds, for each entry, the size of its key string and the size of its value. The total
        /// must equal what serialize writes for the same state, so any layout change must be made
        /// in both methods.
        /// </summary>
        public override int size()
        {
            int size = 0;
            // Five top-level entries; the count must agree with serialize's header and with the
            // five blocks below.
            size += xsm_headers.headerSize3( 5 );
            {
                string field_name = "component_data";
                size += xde_string.size(ref field_name);
                size += xde_component_data.size(ref m_xsm_component_data);
            }
            {
                string field_name = "parent";
                size += xde_string.size(ref field_name);
                // The parent value is the full base Joint encoding, sized by base.size().
                size += base.size();
            }
            {
                // references and sub_components cost only their key and an empty-map header.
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
                // Nine parameter entries: center, axis, initial_position, initial_rot_velocity,
                // initial_trans_velocity, reference_position, limitsP, use_damping and damping.
                // This count must match serialize's 9 and the reads in deserialize.
                size += xsm_headers.headerSize3(9);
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
                    string field_name2 = "initial_position";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_initial_position);
                }
                {
                    string field_name2 = "initial_rot_velocity";
                    size += xde_string.size(ref field_name2);
                    size += xde_vector3d.size(ref p_initial_rot_velocity);
                }
                {
                    string field_name2 = "initial_trans_velocity";
                    size += xde_string.size(ref field_name2);
                    size += xde_double.size(ref p_initial_trans_velocity);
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
            return size;
        }

        /// <summary>
        /// Writes at offset in dest and returns the bytes written, adding each helper's count so
        /// every write follows the previous one; dest needs size() bytes free from offset.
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
            // Nests the base Joint encoding as the value of parent, written at the running
            // position.
            written += base.serialize(dest, offset+written);
            written += xde_string.serialize(dest, "references", offset+written);
            written += xsm_headers.serializeMapHeader(dest, 0, offset+written);

            written += xde_string.serialize(dest, "sub_components", offset+written);
            written += xsm_headers.serializeMapHeader(dest, 0, offset+written);

            written += xde_string.serialize(dest, "parameters", offset+written);
            // Header with 9 entries, followed by the key/value pairs in field order.
            written += xsm_headers.serializeMapHeader(dest, 9, offset+written);
            written += xde_string.serialize(dest, "center", offset+written);
            written += xde_vector3d.serialize(dest, p_center,offset+written);
            written += xde_string.serialize(dest, "axis", offset+written);
            written += xde_vector3d.serialize(dest, p_axis,offset+written);
            written += xde_string.serialize(dest, "initial_position", offset+written);
            written += xde_double.serialize(dest, p_initial_position,offset+written);
            written += xde_string.serialize(dest, "initial_rot_velocity", offset+written);
            written += xde_vector3d.serialize(dest, p_initial_rot_velocity,offset+written);
            written += xde_string.serialize(dest, "initial_trans_velocity", offset+written);
            written += xde_double.serialize(dest, p_initial_trans_velocity,offset+written);
            written += xde_string.serialize(dest, "reference_position", offset+written);
            written += xde_double.serialize(dest, p_reference_position,offset+written);
            written += xde_string.serialize(dest, "limitsP", offset+written);
            written += xde_limit_data.serialize(dest, p_limitsP,offset+written);
            written += xde_string.serialize(dest, "use_damping", offset+written);
            written += xde_bool.serialize(dest, p_use_damping,offset+written);
            written += xde_string.serialize(dest, "damping", offset+written);
            written += xde_vector2d.serialize(dest, p_damping,offset+written);
            // For unchanged state this equals size().
            return written;
        }

        /// <summary>
        /// Reads the layout that serialize writes and returns the bytes consumed. Values are
        /// assigned by position: keys are read into st or param_name and discarded, and map_size is
        /// not checked, so the data must contain these entries in this exact order.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int read = 0;
            int map_size = 0;
            string st="";
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);
            read += xde_string.deserialize(src, ref st, offset+read);
            // Replaces any component data set earlier through FillComponentData.
            read += xde_component_data.deserialize( src, ref m_xsm_component_data,offset+read );

            read += xde_string.deserialize(src, ref st, offset+read);
            // base.deserialize consumes the parent value and restores the inherited state.
            read += base.deserialize(src, offset+read);
            read += xde_string.deserialize(src, ref st, offset+read);
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);

            read += xde_string.deserialize(src, ref st, offset+read);
            // Only the empty-map headers of references and sub_components are read, with no
            // entries after them.
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);
            read += xde_string.deserialize(src, ref st, offset+read);
            read += xsm_headers.deserializeMapHeader(src, offset+read,ref map_size);
            string param_name="";
            // The key is read and ignored; p_center takes the value that follows.
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_vector3d.deserialize(src, ref p_center,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_vector3d.deserialize(src, ref p_axis,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_initial_position,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            // Read with the Vector3d helper, matching how size and serialize handle this field.
            read += xde_vector3d.deserialize(src, ref p_initial_rot_velocity,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_initial_trans_velocity,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_double.deserialize(src, ref p_reference_position,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_limit_data.deserialize(src, ref p_limitsP,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_bool.deserialize(src, ref p_use_damping,offset+read);
            read += xde_string.deserialize(src, ref param_name, offset+read);
            read += xde_vector2d.deserialize(src, ref p_damping,offset+read);
            // Bytes consumed, so the caller can continue after this component.
            return read;
        }

        /// <summary>
        /// Only delegates to the base; this joint has no references of its own.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
        }
        #endregion

        #region pong communication
        /// <summary>
        /// Ignores buffer and offset, returns 0 and changes no state.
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
        /// Plain get/set over new_published, with no side effects.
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
        /// Key set once in the constructor and used for every getVelocity call.
        /// </summary>
        private string op_key_getVelocity;
        /// <summary>
        /// Raises onOperationStarted with the plain operation name, awaits XsmClient.call_operation
        /// with the key, raises onOperationEnded, and returns the generic_joint_velocity result. If
        /// the awaited call throws, the exception propagates and the end event is skipped; the
        /// methods below follow the same pattern.
        /// </summary>
        public async Task<generic_joint_velocity> call_getVelocityAsync()
        {
            m_client.onOperationStarted.Invoke("getVelocity");
            var ret = await m_client.XsmClient.call_operation<generic_joint_velocity>(op_key_getVelocity);
            m_client.onOperationEnded.Invoke("getVelocity");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setMinValue;
        /// <summary>
        /// Sends one double unchanged and returns the bool result of setMinValue.
        /// </summary>
        public async Task<bool> call_setMinValueAsync( double arg_1 )
        {
            m_client.onOperationStarted.Invoke("setMinValue");
            var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMinValue, arg_1);
            m_client.onOperationEnded.Invoke("setMinValue");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setMaxValue;
        /// <summary>
        /// Same pattern with the setMaxValue key.
        /// </summary>
        public async Task<bool> call_setMaxValueAsync( double arg_1 )
        {
            m_client.onOperationStarted.Invoke("setMaxValue");
            var ret = await m_client.XsmClient.call_operation<bool, double>(op_key_setMaxValue, arg_1);
            m_client.onOperationEnded.Invoke("setMaxValue");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setUseMax;
        /// <summary>
        /// Sends one bool unchanged and returns the bool result.
        /// </summary>
        public async Task<bool> call_setUseMaxAsync( bool arg_1 )
        {
            m_client.onOperationStarted.Invoke("setUseMax");
            var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMax, arg_1);
            m_client.onOperationEnded.Invoke("setUseMax");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setUseMin;
        /// <summary>
        /// Same pattern with the setUseMin key.
        /// </summary>
        public async Task<bool> call_setUseMinAsync( bool arg_1 )
        {
            m_client.onOperationStarted.Invoke("setUseMin");
            var ret = await m_client.XsmClient.call_operation<bool, bool>(op_key_setUseMin, arg_1);
            m_client.onOperationEnded.Invoke("setUseMin");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setPosition;
        /// <summary>
        /// Sends a generic_joint_position and returns the int result as received.
        /// </summary>
        public async Task<int> call_setPositionAsync( generic_joint_position arg_1 )
        {
            m_client.onOperationStarted.Invoke("setPosition");
            var ret = await m_client.XsmClient.call_operation<int, generic_joint_position>(op_key_setPosition, arg_1);
            m_client.onOperationEnded.Invoke("setPosition");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_setVelocity;
        /// <summary>
        /// Sends a generic_joint_velocity and returns the int result as received.
        /// </summary>
        public async Task<int> call_setVelocityAsync( generic_joint_velocity arg_1 )
        {
            m_client.onOperationStarted.Invoke("setVelocity");
            var ret = await m_client.XsmClient.call_operation<int, generic_joint_velocity>(op_key_setVelocity, arg_1);
            m_client.onOperationEnded.Invoke("setVelocity");
            return ret;
        }

        #pragma warning disable 0108
        private string op_key_getPosition;
        /// <summary>
        /// Takes no arguments and returns the generic_joint_position result of getPosition.
        /// </summary>
        public async Task<generic_joint_position> call_getPositionAsync()
        {
            m_client.onOperationStarted.Invoke("getPosition");
            var ret = await m_client.XsmClient.call_operation<generic_joint_position>(op_key_getPosition);
            m_client.onOperationEnded.Invoke("getPosition");
            return ret;
        }
    }
}
