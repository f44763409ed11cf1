/*
 * Acts as the client-side proxy for a joint that is driven by a controlling UnitJoint and carries
 * six mapping parameters. The constructor builds one operation key per remote call from the
 * component id. size(), serialize() and deserialize() walk the same five-entry map in the same
 * order: component data, the nested base Joint block, the controlling joint reference, an empty
 * sub-component map and the parameters. Deserialization stores only the controlling joint's id,
 * and setup_references() must run afterwards to turn it into an object. The async call_* methods
 * send a request through the client's XsmClient and fire the client's started and ended events
 * around each call.
 */
using System;
using System.Threading.Tasks;

using UnityEngine;

using xde.unity;
using xde.unity.math;

namespace xde.client.core
{

/// <summary>
/// Client proxy for a joint whose motion is mapped from a controlling UnitJoint through its type,
/// axis, offset, scale and reference position.
/// </summary>
public class MappedJoint : Joint
{
	/// <summary>
	/// The new modifier hides the base Type, and getType() is overridden to return it, so a call
	/// through a Joint reference still reports the mapped joint's type string.
	/// </summary>
	public static new string Type { get{ return "core/MappedJoint";} }
	public override string getType () { return Type;}
    public void FillComponentData(xde_types.component_data data)
    {
            // The data stored here is written back unchanged by serialize() and replaced by
            // deserialize().
            m_xsm_component_data = data;
    }
    /// <summary>
    /// These six p_ fields are the values written under "parameters". They start at the library
    /// defaults until deserialize() overwrites them.
    /// </summary>
    public xde_types.core.mapped_joint_type p_mapped_type = xde_types.core.xde_mapped_joint_type.default_value();
	public xde.unity.math.Vector3d p_center = xde_types.xde_vector3d.default_value();
	public xde.unity.math.Vector3d p_axis = xde_types.xde_vector3d.default_value();
	public double p_offset = xde_types.xde_double.default_value();
	public double p_scale = xde_types.xde_double.default_value();
	public double p_reference_position = xde_types.xde_double.default_value();
	/// <summary>
	/// The id is read off the wire. The object is linked only later, in setup_references(). The
	/// value -1 means no controlling joint.
	/// </summary>
	public long m_controlling_joint_id = -1; public UnitJoint controlling_joint = null;
	/// <summary>
	/// Each key is filled once in the constructor and then only read by the matching call_*Async
	/// method.
	/// </summary>
	private string op_key_setOffset = null;
	private string op_key_setChildBodyPosition = null;
	private string op_key_get_position = null;
	private string op_key_setScale = null;
	/// <summary>
	/// This flag is read and written only through the Published property. No other code in this
	/// class looks at it.
	/// </summary>
	private bool new_published; /// flag relaitf à la méthode "Published"
	
    
/* methods */

        public MappedJoint(XdeClient client, long id) : base(client, id)
        {
            controlling_joint = null;
            // With id 7, for example, the key becomes
            // "xsm.core.MappedJoint.7.operation.setOffset". The id must therefore be final before
            // construction ends.
            op_key_setOffset = "xsm.core.MappedJoint." + getId().ToString() + ".operation.setOffset";
            op_key_setChildBodyPosition = "xsm.core.MappedJoint." + getId().ToString() + ".operation.setChildBodyPosition";
            op_key_get_position = "xsm.core.MappedJoint." + getId().ToString() + ".operation.get_position";
            op_key_setScale = "xsm.core.MappedJoint." + getId().ToString() + ".operation.setScale";
        }

        /// <summary>
        /// There are no children, which matches the empty "sub_components" map that serialize()
        /// writes.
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
        /// The returned byte count must equal what serialize() returns for the same state. Every
        /// key string and value counted here has a matching write, in the same order.
        /// </summary>
        public override int size()
        {
            int sz_msg = 0;
            // The five top-level entries are component_data, parent, references, sub_components
            // and parameters.
            sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // map of 5 

                string sz_key_component_data = ("component_data");
                sz_msg += xde_types.xde_string.size(ref sz_key_component_data);
                sz_msg += xde_types.xde_component_data.size(ref m_xsm_component_data);
            
                string sz_key_parent = ("parent");
                sz_msg += xde_types.xde_string.size(ref sz_key_parent);
                // The parent entry is the whole base Joint block, so its size comes from
                // base.size() rather than from a header.
                sz_msg += base.size();
            
                string sz_key_references = ("references");
                // There is one reference. The key string, the map header and the ref are summed
                // across the following lines.
                sz_msg += xde_types.xde_string.size(ref sz_key_references) + almedor.serialization.msgpack.xsm_headers.headerSize3(1); // map of 1 
            
                        string sz_key_controlling_joint = ("controlling_joint");
                        sz_msg += xde_types.xde_string.size(ref sz_key_controlling_joint);
                        // A null controlling_joint is written as the id -1, so size() and
                        // serialize() must pick the same value.
                        long sz_value_controlling_joint = controlling_joint != null ? controlling_joint.getId() : -1;
                        sz_msg += xde_types.xde_ref.size(ref sz_value_controlling_joint);
                    
                string sz_key_sub_components = ("sub_components");
                sz_msg += xde_types.xde_string.size(ref sz_key_sub_components);
                // This empty map mirrors the empty list returned by getSubComponents().
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // map of 0 
            
                string sz_key_parameters = ("parameters");
                sz_msg += xde_types.xde_string.size(ref sz_key_parameters);
                // There are six parameters. This count must match the pairs written in serialize()
                // and read in deserialize().
                sz_msg += almedor.serialization.msgpack.xsm_headers.headerSize3(6); // map of 6 

                        string sz_key_mapped_type = ("mapped_type");
                        sz_msg += xde_types.xde_string.size(ref sz_key_mapped_type) + xde_types.core.xde_mapped_joint_type.size(ref p_mapped_type);
                        string sz_key_center = ("center");
                        sz_msg += xde_types.xde_string.size(ref sz_key_center) + xde_types.xde_vector3d.size(ref p_center);
                        string sz_key_axis = ("axis");
                        sz_msg += xde_types.xde_string.size(ref sz_key_axis) + xde_types.xde_vector3d.size(ref p_axis);
                        string sz_key_offset = ("offset");
                        sz_msg += xde_types.xde_string.size(ref sz_key_offset) + xde_types.xde_double.size(ref p_offset);
                        string sz_key_scale = ("scale");
                        sz_msg += xde_types.xde_string.size(ref sz_key_scale) + xde_types.xde_double.size(ref p_scale);
                        string sz_key_reference_position = ("reference_position");
                        sz_msg += xde_types.xde_string.size(ref sz_key_reference_position) + xde_types.xde_double.size(ref p_reference_position);

            return sz_msg;
        }

        /// <summary>
        /// Each helper returns the number of bytes it wrote, and cnt advances by that amount. The
        /// final difference from offset is therefore the total written.
        /// </summary>
        public override int serialize(byte[] dest, int offset)
        {
            int cnt = offset;
            cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cnt); 

                        cnt += xde_types.xde_string.serialize(dest, "component_data", cnt);
                        cnt += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cnt);
                    
                        cnt += xde_types.xde_string.serialize(dest, "parent", cnt);
                        // The base class writes its own block at the current position, nested
                        // under "parent". base.deserialize() reads it back from the same place.
                        cnt += base.serialize(dest, cnt);
                    
                        cnt += xde_types.xde_string.serialize(dest, "references", cnt);
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, cnt);
							cnt += xde_types.xde_string.serialize(dest, "controlling_joint", cnt);
							// This must match the id counted in size(). If they differ, the byte
							// count returned by serialize() and the one from size() drift apart.
							long sz_value_controlling_joint = controlling_joint != null ? controlling_joint.getId() : -1;
							cnt += xde_types.xde_ref.serialize(dest, sz_value_controlling_joint, cnt);
						
                        cnt += xde_types.xde_string.serialize(dest, "sub_components", cnt);
						cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cnt);
						
                        cnt += xde_types.xde_string.serialize(dest, "parameters", cnt);
                        // The parameter order below is mapped_type, center, axis, offset, scale,
                        // reference_position. deserialize() relies on exactly this order.
                        cnt += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 6, cnt); 

                        cnt += xde_types.xde_string.serialize(dest, "mapped_type", cnt);
                        cnt += xde_types.core.xde_mapped_joint_type.serialize(dest, p_mapped_type, cnt);
                        cnt += xde_types.xde_string.serialize(dest, "center", cnt);
                        cnt += xde_types.xde_vector3d.serialize(dest, p_center, cnt);
                        cnt += xde_types.xde_string.serialize(dest, "axis", cnt);
                        cnt += xde_types.xde_vector3d.serialize(dest, p_axis, cnt);
                        cnt += xde_types.xde_string.serialize(dest, "offset", cnt);
                        cnt += xde_types.xde_double.serialize(dest, p_offset, cnt);
                        cnt += xde_types.xde_string.serialize(dest, "scale", cnt);
                        cnt += xde_types.xde_double.serialize(dest, p_scale, cnt);
                        cnt += xde_types.xde_string.serialize(dest, "reference_position", cnt);
                        cnt += xde_types.xde_double.serialize(dest, p_reference_position, cnt);
                    
            return cnt - offset; // == sz - offset
        }
        
        /// <summary>
        /// Entries are consumed strictly by position. Key strings land in s and map counts in sz,
        /// and neither is checked, so the read order must stay identical to serialize().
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
				// The base Joint fields are restored here. Its returned length moves cnt past the
				// nested block.
				cnt += base.deserialize(src, cnt);
			
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					// Only the raw id is stored here. controlling_joint stays stale until
					// setup_references() runs, after every component has been deserialized.
					cnt += xde_types.xde_ref.deserialize(src, ref m_controlling_joint_id, cnt);
				
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				// No entries are read after this header. The code therefore relies on the count
				// being 0, as serialize() writes it.
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
				
				cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
				// The six values that follow are assigned to fields by position, not by the key
				// string just read.
				cnt += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cnt, ref sz);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.core.xde_mapped_joint_type.deserialize(src, ref p_mapped_type, cnt);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_vector3d.deserialize(src, ref p_center, cnt);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_vector3d.deserialize(src, ref p_axis, cnt);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_double.deserialize(src, ref p_offset, cnt);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_double.deserialize(src, ref p_scale, cnt);
					cnt += xde_types.xde_string.deserialize(src, ref s, cnt);
					cnt += xde_types.xde_double.deserialize(src, ref p_reference_position, cnt);
				

            return cnt - offset; // returns deserialized bytes count
        }

        /// <summary>
        /// The base references are set up first, then the controlling joint is looked up by the id
        /// that deserialize() stored.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            // The lookup result is cast to UnitJoint. Any component of another type registered
            // under this id makes the cast throw InvalidCastException.
            controlling_joint = (UnitJoint)m_client.getComponent(m_controlling_joint_id);
        }
        /// <summary>
        /// This returns 0, so no bytes are consumed from the update buffer for this component and
        /// no published state is cached.
        /// </summary>
        public override int update_state(byte[] buffer, int offset)
        {
            return 0;
        }

        /// <summary>
        /// This property only stores and returns the flag. Nothing else in this class acts on its
        /// value.
        /// </summary>
        public bool Published // accesseur "published"
        {
            get { return this.new_published; }
            set { this.new_published = value; }
        }
        
/*ops*/

        
        public async Task<int> call_setOffsetAsync(double arg_1)
        {
            // The started event fires before the request is sent. If call_operation throws, the
            // ended event below is skipped because nothing catches the exception.
            m_client.onOperationStarted.Invoke("setOffset");
            // The request is addressed by the per-instance key built in the constructor, so it
            // reaches only this joint's setOffset operation.
            int ret = await m_client.XsmClient.call_operation <int, double>(
            this.op_key_setOffset
        , arg_1
        
        );
            m_client.onOperationEnded.Invoke("setOffset");

            return ret;
        }
        
        
        /// <summary>
        /// This follows the same pattern as call_setOffsetAsync, but it sends a Displacementd
        /// instead of a double.
        /// </summary>
        public async Task<int> call_setChildBodyPositionAsync(xde.unity.math.Displacementd arg_1)
        {
            m_client.onOperationStarted.Invoke("setChildBodyPosition");
            int ret = await m_client.XsmClient.call_operation <int, xde.unity.math.Displacementd>(
            this.op_key_setChildBodyPosition
        , arg_1
        
        );
            m_client.onOperationEnded.Invoke("setChildBodyPosition");

            return ret;
        }
        
        
        /// <summary>
        /// This uses the single-type-parameter overload of call_operation, which sends only the key
        /// and no argument.
        /// </summary>
        public async Task<double> call_get_positionAsync()
        {
            m_client.onOperationStarted.Invoke("get_position");
            double ret = await m_client.XsmClient.call_operation <double>
                (this.op_key_get_position);
            m_client.onOperationEnded.Invoke("get_position");

            return ret;
        }
        
        
        /// <summary>
        /// Unlike the other setters, this call returns a double from the simulation, not an int
        /// status.
        /// </summary>
        public async Task<double> call_setScaleAsync(double arg_1)
        {
            // The event names passed here and below are fixed operation names. They do not include
            // the component id, unlike the key passed to call_operation.
            m_client.onOperationStarted.Invoke("setScale");
            double ret = await m_client.XsmClient.call_operation <double, double>(
            this.op_key_setScale
        , arg_1
        
        );
            m_client.onOperationEnded.Invoke("setScale");

            return ret;
        }
        
        
        
}

} // namespace xde.client.core
