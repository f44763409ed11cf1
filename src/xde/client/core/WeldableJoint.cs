/*
 * Client-side mirror of a remote weldable joint: it extends Joint with damping and welding
 * parameters, a reference to a Welder controller, and async wrappers that invoke named remote
 * operations. Its state travels as a five-key map whose "parent" entry nests the Joint
 * serialization, so size, serialize and deserialize must walk the same keys in the same order.
 * deserialize only records the controller's id, and setup_references must run afterwards to turn
 * that id into the Welder object through the client. Each operation key is built once in the
 * constructor from the component id and reused by the matching call_...Async method, which wraps
 * the remote call in the client's start and end events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using xde.unity.math; // Rotationd + Displacementd.

using xde_types; // generated.
using xde.client.core;



namespace xde.client.core
{
    /// <summary>
    /// Adds no published state of its own: update_state consumes nothing, so its values come only
    /// from the serialized parameters or from remote calls.
    /// </summary>
    public class WeldableJoint : Joint
    {
        /// <summary>
        /// new hides Joint's static Type, so code that reads Type through the Joint class still
        /// gets the base key; getType below is the override that returns this class's key through a
        /// Joint reference.
        /// </summary>
        public static new string Type { get { return "core/WeldableJoint"; } } // The static Type is the key in the factory.
        public override string getType() { return Type; } // The virtual getType allows to retrieve the type from the object.

        /// <summary>
        /// The parameter fields mirror the six entries of the "parameters" map; they start at the
        /// generated defaults and are overwritten by deserialize.
        /// </summary>
        public bool p_use_damping = xde_types.xde_bool.default_value();
        public double p_translation_damping = xde_types.xde_double.default_value();
        public double p_rotation_damping = xde_types.xde_double.default_value();
        public bool p_weld_at_start = xde_types.xde_bool.default_value();
        public bool p_automatic_welding = xde_types.xde_bool.default_value();
        /// <summary>
        /// Written and read as the last parameter entry, initial_interactions.
        /// </summary>
        public xde_types.vector_ref p_initial_interactions = xde_types.xde_vector_ref.default_value();

        /// <summary>
        /// Replaces the inherited component_data block, which serialize writes first under
        /// "component_data".
        /// </summary>
        public void FillComponentData(component_data data) { m_xsm_component_data = data; }

        /// <summary>
        /// Resolved Welder, null until setup_references runs; serialization writes its id, or -1
        /// while it is null.
        /// </summary>
        public Welder controller;

        /// <summary>
        /// Raw controller id filled by deserialize; it stays -1 until a serialization has been read
        /// and only becomes controller through setup_references.
        /// </summary>
        public long m_controller_id = -1;
        /// <summary>
        /// Backing flag for Published.
        /// </summary>
        private bool new_published = false;
        /// <summary>
        /// Remote operation keys, one per call_...Async method, filled in by the constructor.
        /// </summary>
        private string op_key_reweld;
        private string op_key_weld;
        private string op_key_getVelocity;
        private string op_key_unweld;
        private string op_key_setParent;
        private string op_key_setRelativePosition;
        private string op_key_welded;
        private string op_key_addInteractions;
        private string op_key_setPosition;
        private string op_key_setAutomaticWeldingEnabled;
        private string op_key_setVelocity;

        public WeldableJoint(XdeClient client, long id)
        : base(client, id)
        {
            controller = null;
            // Keys follow "xsm.core.WeldableJoint.<id>.operation.<name>"; for id 42 the weld key
            // is "xsm.core.WeldableJoint.42.operation.weld". They are computed once here, so they
            // depend on getId not changing after construction.
            op_key_reweld = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.reweld";
            op_key_weld = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.weld";
            op_key_getVelocity = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.getVelocity";
            op_key_unweld = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.unweld";
            op_key_setParent = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setParent";
            op_key_setRelativePosition = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setRelativePosition";
            op_key_welded = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.welded";
            op_key_addInteractions = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.addInteractions";
            op_key_setPosition = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setPosition";
            op_key_setAutomaticWeldingEnabled = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setAutomaticWeldingEnabled";
            op_key_setVelocity = "xsm.core.WeldableJoint." + getId().ToString() + ".operation.setVelocity";

        }

        /// <summary>
        /// Returns a fresh empty list on each call, matching the empty sub_components map this
        /// component serializes.
        /// </summary>
        public override List<IClientComponent> getSubComponents()
        {
            // Virtual methods should be overriden in order to return objects of the same class.
            // The reason is that the core library (that invokes this method) does not know about class extensions in serialisation.
            return new List<IClientComponent>();
        }

        public override List<string> getSubComponentsEntities()
        {
            return new List<string>();;
        }


        /// <summary>
        /// Adds up the same pieces serialize writes, in the same order, so a caller can size a
        /// buffer before serializing; any entry added to serialize has to be added here too.
        /// </summary>
        public override int size() // Size of the serialisation. 
        {
            int size_result = 0;

            // Five top-level entries: component_data, parent, references, sub_components and
            // parameters.
            size_result += almedor.serialization.msgpack.xsm_headers.headerSize3(5);

            {
                string key = "component_data";
                size_result += xde_string.size(ref key) + xde_component_data.size(ref m_xsm_component_data);
            }
            {
                string key = "parent";
                // The parent value is whatever Joint serializes, so its size comes from base.size.
                size_result += xde_string.size(ref key) + base.size();
            }
            {
                string key = "references";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(1);
                {
                    // Sized with the same id serialize will write, -1 when no controller is set.
                    string submap_key = "controller"; long value = (controller!=null)? controller.getId() : -1;
                    size_result += xde_string.size(ref submap_key) + xde_ref.size(ref value); // Submap size.
                }
            }
            {
                string key = "sub_components";
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
            {
                string key = "parameters";
                // The count 6 must equal the number of parameter entries below, and it must be the
                // same in size, serialize and deserialize.
                size_result += xde_string.size(ref key) + almedor.serialization.msgpack.xsm_headers.headerSize3(6);
                {
                    string submap_key = "use_damping";
                    size_result += xde_string.size(ref submap_key) + xde_bool.size(ref p_use_damping); // Submap size.
                }
                {
                    string submap_key = "translation_damping";
                    size_result += xde_string.size(ref submap_key) + xde_double.size(ref p_translation_damping); // Submap size.
                }
                {
                    string submap_key = "rotation_damping";
                    size_result += xde_string.size(ref submap_key) + xde_double.size(ref p_rotation_damping); // Submap size.
                }
                {
                    string submap_key = "weld_at_start";
                    size_result += xde_string.size(ref submap_key) + xde_bool.size(ref p_weld_at_start); // Submap size.
                }
                {
                    string submap_key = "automatic_welding";
                    size_result += xde_string.size(ref submap_key) + xde_bool.size(ref p_automatic_welding); // Submap size.
                }
                {
                    string submap_key = "initial_interactions";
                    size_result += xde_string.size(ref submap_key) + xde_vector_ref.size(ref p_initial_interactions); // Submap size.
                }
            }
            
            return size_result; // Return the total size taken by the serialiation.
        }

        /// <summary>
        /// Writes the map into dest starting at offset, advancing by the byte count each helper
        /// returns; dest needs size() bytes free from offset for every write to fit.
        /// </summary>
        public override int serialize(byte[] dest, int offset) // Fill dest starting from offset using serialisation.
        {
            int size_result = offset;

            // size_result is an absolute position in dest, not a count; the subtraction at the end
            // turns it back into bytes written.
            size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, size_result);
            {
                string key = "component_data";
                size_result += xde_string.serialize(dest, key, size_result); size_result += xde_component_data.serialize(dest, m_xsm_component_data, size_result);
            }
            {
                string key = "parent";
                size_result += xde_string.serialize(dest, key, size_result); 
                    // Nests the whole Joint serialization as the value of "parent".
                    size_result += base.serialize(dest, size_result); // Base serialisation.
            }
            {
                string key = "references";
                size_result += xde_string.serialize(dest, key, size_result); 
                size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, size_result); // References map size.
                {
                    string submap_key = "controller";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    // -1 stands for no controller and is the value deserialize will place in
                    // m_controller_id.
                    long value = (controller!=null)? controller.getId() : -1;
                    size_result += xde_ref.serialize(dest, value, size_result);
                }
            }
            {
                string key = "sub_components";
                size_result += xde_string.serialize(dest, key, size_result); 
                    size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size_result); // Parameterless component doesn't serialize sub_components.
            }
            {
                string key = "parameters";
                size_result += xde_string.serialize(dest, key, size_result); 
                size_result += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 6, size_result); // Parameter map size.
                {
                    string submap_key = "use_damping";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    size_result += xde_bool.serialize(dest, p_use_damping, size_result);
                }
                {
                    string submap_key = "translation_damping";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    size_result += xde_double.serialize(dest, p_translation_damping, size_result);
                }
                {
                    string submap_key = "rotation_damping";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    size_result += xde_double.serialize(dest, p_rotation_damping, size_result);
                }
                {
                    string submap_key = "weld_at_start";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    size_result += xde_bool.serialize(dest, p_weld_at_start, size_result);
                }
                {
                    string submap_key = "automatic_welding";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    size_result += xde_bool.serialize(dest, p_automatic_welding, size_result);
                }
                {
                    string submap_key = "initial_interactions";
                    size_result += xde_string.serialize(dest, submap_key, size_result); 
                    size_result += xde_vector_ref.serialize(dest, p_initial_interactions, size_result);
                }
            }
            
            // Example: with offset 10 and the position ending at 130, the method returns 120 bytes
            // written.
            return size_result - offset; // Return the number of bytes written.
        }

        /// <summary>
        /// Reads entries in a fixed order without matching the key strings against expected names,
        /// so the input must list keys and parameters in exactly the order serialize writes them;
        /// the position advances by each helper's returned byte count.
        /// </summary>
        public override int deserialize(byte[] src, int offset) // Update the object from the serialisation contained in src starting from offset.
        {
            int size_result = offset; int submap_size_max = 0; string key = "";

            size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the map size
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'component_data'
                // Replaces the component data with the decoded block.
                size_result += xde_component_data.deserialize(src, ref m_xsm_component_data, size_result);
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'parent'
                // Lets Joint read its own state from the nested parent value, moving the position
                // by the bytes it reports.
                size_result += base.deserialize(src, size_result); // Base deserialisation.
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'references'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the references map size
                {
                    string submap_key = ""; size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'controller'
                    // Only the id is stored here; controller keeps its previous object until
                    // setup_references runs.
                    size_result += xde_ref.deserialize(src, ref m_controller_id, size_result);
                    
                }
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'sub_components'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the sub_components map size
            }
            {
                size_result += xde_string.deserialize(src, ref key, size_result); // Deserializing key: 'parameters'
                size_result += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size_result, ref submap_size_max); // Deserializing the parameters map size
                {
                    // The six parameters are read back to back in serialize's order; an entry that
                    // is reordered or missing shifts every later read.
                    string submap_key = ""; size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'use_damping'
                    size_result += xde_bool.deserialize(src, ref p_use_damping, size_result);
                    
                    size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'translation_damping'
                    size_result += xde_double.deserialize(src, ref p_translation_damping, size_result);
                    
                    size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'rotation_damping'
                    size_result += xde_double.deserialize(src, ref p_rotation_damping, size_result);
                    
                    size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'weld_at_start'
                    size_result += xde_bool.deserialize(src, ref p_weld_at_start, size_result);
                    
                    size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'automatic_welding'
                    size_result += xde_bool.deserialize(src, ref p_automatic_welding, size_result);
                    
                    size_result += xde_string.deserialize(src, ref submap_key, size_result); // Deserializing key: 'initial_interactions'
                    size_result += xde_vector_ref.deserialize(src, ref p_initial_interactions, size_result);

                }
            }
            return size_result - offset; // Return the number of bytes read.
        }

        /// <summary>
        /// Call after deserialize so m_controller_id holds the read id; Joint's references are
        /// resolved first. The cast throws if the component returned for that id is not a Welder.
        /// </summary>
        public override void setup_references()
        {
            base.setup_references();
            controller = (Welder)m_client.getComponent(m_controller_id);
        }

        /// <summary>
        /// Reads no published state and returns 0, so the caller's position in buffer does not move
        /// for this component.
        /// </summary>
        public override int update_state(byte[] buffer, int offset) 
        {
            int size = 0;

            return size;
        }

        /// <summary>
        /// Plain flag with no side effects in this class.
        /// </summary>
        public bool Published 
        { 
            get { return new_published; }    
            set { new_published = value; } 
        }

        /// <summary>
        /// Each call_...Async method follows this pattern: raise onOperationStarted with the
        /// operation name, await the remote call on XsmClient with the precomputed key and
        /// argument, raise onOperationEnded, then return the remote result. If the awaited call
        /// throws, the exception propagates and onOperationEnded is not raised for that call.
        /// </summary>
        public async Task<bool> call_reweldAsync(long arg_1) 
        {
            m_client.onOperationStarted.Invoke("reweld");
            bool results = await m_client.XsmClient.call_operation<bool, long >(op_key_reweld,arg_1);
            m_client.onOperationEnded.Invoke("reweld");
            return results;
        }

        public async Task<bool> call_weldAsync() 
        {
            m_client.onOperationStarted.Invoke("weld");
            bool results = await m_client.XsmClient.call_operation<bool>(op_key_weld);
            m_client.onOperationEnded.Invoke("weld");
            return results;
        }

        /// <summary>
        /// Returns the Twist reported by the remote side; no local field is read or stored.
        /// </summary>
        public async Task<xde.unity.math.Twist> call_getVelocityAsync() 
        {
            m_client.onOperationStarted.Invoke("getVelocity");
            xde.unity.math.Twist results = await m_client.XsmClient.call_operation<xde.unity.math.Twist>(op_key_getVelocity);
            m_client.onOperationEnded.Invoke("getVelocity");
            return results;
        }

        public async Task<bool> call_unweldAsync() 
        {
            m_client.onOperationStarted.Invoke("unweld");
            bool results = await m_client.XsmClient.call_operation<bool>(op_key_unweld);
            m_client.onOperationEnded.Invoke("unweld");
            return results;
        }

        public async Task<bool> call_setParentAsync(long arg_1) 
        {
            m_client.onOperationStarted.Invoke("setParent");
            bool results = await m_client.XsmClient.call_operation<bool, long >(op_key_setParent,arg_1);
            m_client.onOperationEnded.Invoke("setParent");
            return results;
        }

        /// <summary>
        /// Returns an int from the remote side rather than a bool, as setPosition and setVelocity
        /// also do.
        /// </summary>
        public async Task<int> call_setRelativePositionAsync(xde.unity.math.Displacementd arg_1) 
        {
            m_client.onOperationStarted.Invoke("setRelativePosition");
            int results = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacementd >(op_key_setRelativePosition,arg_1);
            m_client.onOperationEnded.Invoke("setRelativePosition");
            return results;
        }

        public async Task<bool> call_weldedAsync() 
        {
            m_client.onOperationStarted.Invoke("welded");
            bool results = await m_client.XsmClient.call_operation<bool>(op_key_welded);
            m_client.onOperationEnded.Invoke("welded");
            return results;
        }

        /// <summary>
        /// Sends the given vector_ref as is; the local p_initial_interactions is left unchanged.
        /// </summary>
        public async Task<bool> call_addInteractionsAsync(vector_ref arg_1) 
        {
            m_client.onOperationStarted.Invoke("addInteractions");
            bool results = await m_client.XsmClient.call_operation<bool, vector_ref >(op_key_addInteractions,arg_1);
            m_client.onOperationEnded.Invoke("addInteractions");
            return results;
        }

        public async Task<int> call_setPositionAsync(xde.unity.math.Displacementd arg_1) 
        {
            m_client.onOperationStarted.Invoke("setPosition");
            int results = await m_client.XsmClient.call_operation<int, xde.unity.math.Displacementd >(op_key_setPosition,arg_1);
            m_client.onOperationEnded.Invoke("setPosition");
            return results;
        }

        /// <summary>
        /// Only calls the remote operation; p_automatic_welding keeps its deserialized value until
        /// the next deserialize.
        /// </summary>
        public async Task<bool> call_setAutomaticWeldingEnabledAsync(bool arg_1) 
        {
            m_client.onOperationStarted.Invoke("setAutomaticWeldingEnabled");
            bool results = await m_client.XsmClient.call_operation<bool, bool >(op_key_setAutomaticWeldingEnabled,arg_1);
            m_client.onOperationEnded.Invoke("setAutomaticWeldingEnabled");
            return results;
        }

        public async Task<int> call_setVelocityAsync(xde.unity.math.Twist arg_1) 
        {
            m_client.onOperationStarted.Invoke("setVelocity");
            int results = await m_client.XsmClient.call_operation<int, xde.unity.math.Twist >(op_key_setVelocity,arg_1);
            m_client.onOperationEnded.Invoke("setVelocity");
            return results;
        }
    }
}
