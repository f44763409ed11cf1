/*
 * Client-side proxy for a ball joint component: it writes and reads its description as a
 * five-entry msgpack map (component_data, parent, references, sub_components, parameters), and the
 * Joint base class encodes the "parent" entry. size() must count exactly the bytes serialize()
 * writes. deserialize() reads the same entries in the same order by position. Four remote
 * operations go to the XSM client under per-instance keys built from the id, and the client's
 * start and end events bracket each call. update_state consumes no bytes for this type.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;

using xde.unity;
using xde.unity.math;

namespace xde.client.core
{

public class BallJoint : Joint
{
	/// <summary>
	/// `new` hides Joint's static Type, and the getType override returns this class's string, so a
	/// BallJoint handled through a Joint reference still reports "core/BallJoint".
	/// </summary>
	public static new string Type { get{ return "core/BallJoint";} }
	public override string getType () { return Type;}
    /// <summary>
    /// Replaces the stored component data as a whole; serialize writes it as the first map entry.
    /// </summary>
    public void FillComponentData(xde_types.component_data data)
    {
            m_xsm_component_data = data;
    }
    /// <summary>
    /// The three parameters start at the xde_types defaults and travel under "parameters" in the
    /// fixed order center, initial_velocity, rotation_damping.
    /// </summary>
    public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();
	public xde.unity.math.Vector3d p_initial_velocity = xde_types.xde_vector3d.default_value();
	public double p_rotation_damping = xde_types.xde_double.default_value();
	/// <summary>
	/// Operation keys, built once in the constructor and never changed afterwards.
	/// </summary>
	private string op_key_getVelocities = null;
	private string op_key_setPosition = null;
	private string op_key_setVelocities = null;
	private string op_key_getPosition = null;
	/// <summary>
	/// Only the Published property reads or writes this flag in this class.
	/// </summary>
	private bool new_published; /// flag relaitf à la méthode "Published"
	
    
/* methods */

        public BallJoint(XdeClient client, long id) : base(client, id)
        {
            // Each key has the form "xsm.core.BallJoint.<id>.operation.<name>". For example, if
            // getId() returns 42, this gives "xsm.core.BallJoint.42.operation.getVelocities".
            op_key_getVelocities = "xsm.core.BallJoint." + getId().ToString() + ".operation.getVelocities";
            op_key_setPosition = "xsm.core.BallJoint." + getId().ToString() + ".operation.setPosition";
            op_key_setVelocities = "xsm.core.BallJoint." + getId().ToString() + ".operation.setVelocities";
            op_key_getPosition = "xsm.core.BallJoint." + getId().ToString() + ".operation.getPosition";
        }

        /// <summary>
        /// A ball joint has no sub components, so each call returns a new empty list.
        /// </summary>
        public override System.Collections.Generic.List<IClientComponent> getSubComponents()
        {
            return new System.Collections.Generic.List<IClientComponent>() {  };
        }
        public override System.Collections.Generic.List<string> getSubComponentsEntities()
        {
            return new System.Collections.Generic.List<string>() {  };
        }

        
        
        /// <summary>
        /// Computes the buffer length for serialize by summing each key string and value in the
        /// same order serialize writes them. If a field is added, change this method, serialize,
        /// deserialize and the map counts together, or the written bytes will overrun or fall short
        /// of this total.
        /// </summary>
        public override int size()
        {
            int sz_msg = 0;
            // Counts the header for five top-level entries, matching the 5 passed to
            // serializeMapHeader in serialize.
            sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // map of 5 

                string sz_key_component_data = ("component_data");
                sz_msg += xde_types.xde_string.size(ref sz_key_component_data);
                sz_msg += xde_types.xde_component_data.size(ref m_xsm_component_data);
            
                string sz_key_parent = ("parent");
                sz_msg += xde_types.xde_string.size(ref sz_key_parent);
                // The whole encoded Joint base is nested as the value of "parent", so its length
                // is whatever base.size() reports.
                sz_msg += base.size();
            
                string sz_key_references = ("references");
                sz_msg += xde_types.xde_string.size(ref sz_key_references);
                // references and sub_components are empty maps, so only their headers are counted.
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map of 0 
            
                string sz_key_sub_components = ("sub_components");
                sz_msg += xde_types.xde_string.size(ref sz_key_sub_components);
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map of 0 
            
                string sz_key_parameters = ("parameters");
                sz_msg += xde_types.xde_string.size(ref sz_key_parameters);
                // Counts the header for three parameter entries; each entry adds its key size plus
                // its value size.
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(3); // map of 3 

                        string sz_key_center = ("center");
                        sz_msg += xde_types.xde_string.size(ref sz_key_center) + xde_types.xde_vector3d.size(ref p_center);
                        string sz_key_initial_velocity = ("initial_velocity");
                        sz_msg += xde_types.xde_string.size(ref sz_key_initial_velocity) + xde_types.xde_vector3d.size(ref p_initial_velocity);
                        string sz_key_rotation_damping = ("rotation_damping");
                        sz_msg += xde_types.xde_string.size(ref sz_key_rotation_damping) + xde_types.xde_double.size(ref p_rotation_damping);

            return sz_msg;
        }

        /// <summary>
        /// Writes from offset into dest, which must have room for size() bytes after offset. Each
        /// serializer returns its byte count, and cnt advances by that amount.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int cnt = offset;
            cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cnt); 

                        cnt += xde_types.xde_string.serialize(dest, "component_data", cnt);
                        cnt += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cnt);
                    
                        cnt += xde_types.xde_string.serialize(dest, "parent", cnt);
                        // The base class writes its own fields at cnt, nested as the value of
                        // "parent".
                        cnt += base.serialize(dest, cnt);
                    
                        cnt += xde_types.xde_string.serialize(dest, "references", cnt);
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cnt);
						
                        cnt += xde_types.xde_string.serialize(dest, "sub_components", cnt);
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cnt);
						
                        cnt += xde_types.xde_string.serialize(dest, "parameters", cnt);
                        cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, cnt); 

                        cnt += xde_types.xde_string.serialize(dest, "center", cnt);
                        cnt += xde_types.xde_vector3d.serialize(dest, p_center, cnt);
                        cnt += xde_types.xde_string.serialize(dest, "initial_velocity", cnt);
                        cnt += xde_types.xde_vector3d.serialize(dest, p_initial_velocity, cnt);
                        cnt += xde_types.xde_string.serialize(dest, "rotation_damping", cnt);
                        cnt += xde_types.xde_double.serialize(dest, p_rotation_damping, cnt);
                    
            // Returns the byte count relative to offset, which should equal size().
            return cnt - offset; // == sz - offset
        }
        
        /// <summary>
        /// Reads by position: key strings go into s and are discarded, and map sizes go into sz and
        /// are ignored. The input must therefore hold the entries in exactly the order serialize
        /// writes them.
        /// </summary>
        public override int deserialize(byte[] src, int offset)
        {
            int cnt = offset;
            
            // local vars related to headers
            int sz = 0;
            string s = "";

            cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
			
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cnt);
			
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				// The base class restores its own part from the nested "parent" value.
				cnt += base.deserialize(src, cnt);
			
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				// Only the headers are consumed here, matching the empty maps that serialize
				// writes for references and sub_components.
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
				
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
				
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				// The three parameters are read back into the fields in their written order.
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_vector3d.deserialize(src, ref p_center, cnt);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_vector3d.deserialize(src, ref p_initial_velocity, cnt);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_double.deserialize(src, ref p_rotation_damping, cnt);
				

            return cnt - offset; // returns deserialized bytes count
        }

        /// <summary>
        /// BallJoint has no references of its own, so it only runs the base wiring.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
        }
        /// <summary>
        /// Returns 0 bytes consumed, so no published state is read into this object.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

        public bool Published // accesseur "published"
        {
            get { return this.new_published; }
            set { this.new_published = value; }
        }
        
/*ops*/

        
        public async Task<xde.unity.math.Vector3d> call_getVelocitiesAsync()
        {
            // The event fires with the operation name before the await. If call_operation throws,
            // the exception propagates and onOperationEnded is not invoked.
            m_client.onOperationStarted.Invoke("getVelocities");
            xde.unity.math.Vector3d ret = await m_client.XsmClient.call_operation <xde.unity.math.Vector3d>
                (this.op_key_getVelocities);
            m_client.onOperationEnded.Invoke("getVelocities");

            return ret;
        }
        
        
        /// <summary>
        /// Sends a Quaterniond under the setPosition key and returns the int the remote operation
        /// yields.
        /// </summary>
        public async Task<int> call_setPositionAsync(xde.unity.math.Quaterniond arg_1)
        {
            m_client.onOperationStarted.Invoke("setPosition");
            int ret = await m_client.XsmClient.call_operation <int, xde.unity.math.Quaterniond>(
            this.op_key_setPosition
        , arg_1
        
        );
            m_client.onOperationEnded.Invoke("setPosition");

            return ret;
        }
        
        
        /// <summary>
        /// Sends a Vector3d under the setVelocities key and returns the remote int result.
        /// </summary>
        public async Task<int> call_setVelocitiesAsync(xde.unity.math.Vector3d arg_1)
        {
            m_client.onOperationStarted.Invoke("setVelocities");
            int ret = await m_client.XsmClient.call_operation <int, xde.unity.math.Vector3d>(
            this.op_key_setVelocities
        , arg_1
        
        );
            m_client.onOperationEnded.Invoke("setVelocities");

            return ret;
        }
        
        
        /// <summary>
        /// Reads back a Quaterniond, the same type that setPosition takes.
        /// </summary>
        public async Task<xde.unity.math.Quaterniond> call_getPositionAsync()
        {
            m_client.onOperationStarted.Invoke("getPosition");
            xde.unity.math.Quaterniond ret = await m_client.XsmClient.call_operation <xde.unity.math.Quaterniond>
                (this.op_key_getPosition);
            m_client.onOperationEnded.Invoke("getPosition");

            return ret;
        }
        
        
        
}

} // namespace xde.client.core
