/*
 * Holds client-side copies of three component kinds and moves their state between objects and byte
 * buffers. Each class writes a five-entry map: component_data, an empty parent map, references, an
 * empty sub_components map, and its own parameters. The class reads that map back by position.
 * deserialize stores referenced bodies only as IDs. setup_references then turns those IDs into
 * objects through the owning XdeClient. Later size and serialize write the IDs of those objects.
 * This gives the required order: deserialize, then setup_references, then size or serialize.
 * Published state arrives through update_state. Remote operations go through XsmClient, wrapped in
 * the client's started and ended notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace xde.client.core 
{ 
    /// <summary>
    /// Client copy of a component that carries a body list, per-body layer IDs, layer names and
    /// interaction settings. It takes interference and contact results from update_state and
    /// exposes six awaitable operations keyed by its ID.
    /// </summary>
    public class CollisionLayerMatrix : IClientComponent
    {
        
        /// <summary>
        /// Resolved body objects, rebuilt by setup_references from m_bodies_id. size and serialize
        /// read this list, not the ID list, so the references written out reflect the last
        /// setup_references call or any direct edits. A null entry is written as the reference -1.
        /// </summary>
        public List<Body> bodies;
        /// <summary>
        /// Raw body IDs as read by deserialize, kept in stream order. deserialize fills this
        /// without looking up any component; the lookup into bodies is left to setup_references.
        /// </summary>
        public List<long> m_bodies_id;

        public long getId()
        {
            return m_id;
        }

        public int getClientId()
        {
            return m_client_id;
        }

        public void setClientId(int id)
        {
            m_client_id = id;
        }

        public static string Type
        {
            get { return @"core/CollisionLayerMatrix"; }
        }
        /// <summary>
        /// Virtual, while Type is static: an override changes what getType reports without changing
        /// CollisionLayerMatrix.Type.
        /// </summary>
        public virtual string getType()
        {
            return Type;
        }

        /// <summary>
        /// Replaces the stored component data wholesale. serialize writes it out as the first map
        /// entry, and the next deserialize overwrites it again.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        

                /// <summary>
                /// The seven p_ fields are the entries of the parameters map. size, serialize and
                /// deserialize all handle them in this declaration order, and deserialize matches
                /// entries by position alone. Reordering a field or adding one means changing all
                /// three methods and the entry count of 7.
                /// </summary>
                public xde_types.vector_string p_layerNames = xde_types.xde_vector_string.default_value();
                                public xde_types.vector_int p_bodyLayerId = xde_types.xde_vector_int.default_value();
                                public xde_types.core.layer_interaction_list p_starting_interaction = xde_types.core.xde_layer_interaction_list.default_value();
                                public double p_impactDetectionThreshold = xde_types.xde_double.default_value();
                                public bool p_logImpacts = xde_types.xde_bool.default_value();
                                public bool p_monitoring_enabled = xde_types.xde_bool.default_value();
                                public float p_tolerance = xde_types.xde_float.default_value();
                                /// <summary>
                                /// Written out under component_data. It is filled either by
                                /// FillComponentData or by deserialize.
                                /// </summary>
                                protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
                protected long m_id;
        /// <summary>
        /// Owning client, used for three things: resolving reference IDs, sending operation calls
        /// through XsmClient, and raising the operation started and ended notifications.
        /// </summary>
        protected XdeClient m_client;
        protected int m_client_id;

        /// <summary>
        /// Operation keys, built once in the constructor from the ID, so each call reuses the same
        /// string.
        /// </summary>
        private string op_key_addRigidBody;
        private string op_key_refreshLayers;
        private string op_key_setInteractionMode;
        private string op_key_set_tolerance;
        private string op_key_removeRigidBody;
        private string op_key_enable_monitoring;
        
        
        
        /// <summary>
        /// Last interference list read by update_state. It keeps its default value until the first
        /// update_state call.
        /// </summary>
        private xde_types.core.interference_list m_published_interferenceResult = xde_types.core.xde_interference_list.default_value();
        
        
        /// <summary>
        /// Last contact events read by update_state, directly after the interference list in the
        /// same buffer.
        /// </summary>
        private xde_types.core.contact_events m_published_contactPoints = xde_types.core.xde_contact_events.default_value();
        
        

        /// <summary>
        /// Backing field for Published. Nothing else in this class reads or writes it.
        /// </summary>
        private bool new_published;
                /// <summary>
                /// Starts with empty body and ID lists, so size and serialize work before any
                /// deserialize and write an empty bodies array. Each operation key has the form
                /// prefix, ID, operation name: ID 42 gives
                /// "xsm.core.CollisionLayerMatrix.42.operation.addRigidBody".
                /// </summary>
                public CollisionLayerMatrix(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            bodies = new List<Body>();
            m_bodies_id = new List<long>();
            
            
            op_key_addRigidBody = @"xsm.core.CollisionLayerMatrix." + getId().ToString() + @".operation.addRigidBody";
            op_key_refreshLayers = @"xsm.core.CollisionLayerMatrix." + getId().ToString() + @".operation.refreshLayers";
            op_key_setInteractionMode = @"xsm.core.CollisionLayerMatrix." + getId().ToString() + @".operation.setInteractionMode";
            op_key_set_tolerance = @"xsm.core.CollisionLayerMatrix." + getId().ToString() + @".operation.set_tolerance";
            op_key_removeRigidBody = @"xsm.core.CollisionLayerMatrix." + getId().ToString() + @".operation.removeRigidBody";
            op_key_enable_monitoring = @"xsm.core.CollisionLayerMatrix." + getId().ToString() + @".operation.enable_monitoring";
                        
            
            
            
            
                    }

                /// <summary>
                /// Returns a new empty list on each call, in line with the empty sub_components map
                /// that serialize writes.
                /// </summary>
                public virtual List<IClientComponent> getSubComponents() 
        {
            return new List<IClientComponent>(); 
        }
        /// <summary>
        /// Returns a new empty list on each call.
        /// </summary>
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Computes the exact byte count serialize will write by taking the same steps in the same
        /// order, one size call per serialize call. Any change to serialize needs the matching
        /// change here, or a buffer sized from this result will be too small or too large.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            // Header for the five top-level entries.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                        {
                string key = "component_data";
                size += xde_types.xde_string.size(ref key);
                size += xde_types.xde_component_data.size(ref m_xsm_component_data);
            }
                        {
                string key = "parent";
                size += xde_types.xde_string.size(ref key);
                // Parent is always sized as an empty map, matching serialize.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
                        {
                string key = "references";
                size += xde_types.xde_string.size(ref key);
                // One entry, bodies, inside the references map.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
                            {
                    string reference_key = "bodies";
                    size += xde_types.xde_string.size(ref reference_key);
                    // An array header for the current body count, followed by one reference per
                    // element. For two bodies with IDs 7 and 9, this adds the header for 2 plus
                    // the encoded sizes of 7 and 9.
                    size += almedor.serialization.msgpack.xsm_headers.headerSize3(bodies.Count);
                    
                    for (int i = 0; i < bodies.Count; i++)
                    {
                        // A null element is sized as -1, the same value serialize writes, so the
                        // total stays exact even with unresolved entries.
                        long body_ref = bodies[i] != null ? bodies[i].getId() : -1;
                        size += xde_types.xde_ref.size(ref body_ref);
                    }
                }
            }
                        {
                string key = "sub_components";
                size += xde_types.xde_string.size(ref key);
                // sub_components is always sized as an empty map.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
                        {
                string key = "parameters";
                size += xde_types.xde_string.size(ref key);
                // Header for the seven parameter entries. Each one adds its key string and then
                // its encoded value.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(7);

                                                                string _layerNames_key = "layerNames";
                size += xde_types.xde_string.size(ref _layerNames_key);
                size += xde_types.xde_vector_string.size(ref p_layerNames);
                                                                                string _bodyLayerId_key = "bodyLayerId";
                size += xde_types.xde_string.size(ref _bodyLayerId_key);
                size += xde_types.xde_vector_int.size(ref p_bodyLayerId);
                                                                                string _starting_interaction_key = "starting_interaction";
                size += xde_types.xde_string.size(ref _starting_interaction_key);
                size += xde_types.core.xde_layer_interaction_list.size(ref p_starting_interaction);
                                                                                string _impactDetectionThreshold_key = "impactDetectionThreshold";
                size += xde_types.xde_string.size(ref _impactDetectionThreshold_key);
                size += xde_types.xde_double.size(ref p_impactDetectionThreshold);
                                                                                string _logImpacts_key = "logImpacts";
                size += xde_types.xde_string.size(ref _logImpacts_key);
                size += xde_types.xde_bool.size(ref p_logImpacts);
                                                                                string _monitoring_enabled_key = "monitoring_enabled";
                size += xde_types.xde_string.size(ref _monitoring_enabled_key);
                size += xde_types.xde_bool.size(ref p_monitoring_enabled);
                                                                                string _tolerance_key = "tolerance";
                size += xde_types.xde_string.size(ref _tolerance_key);
                size += xde_types.xde_float.size(ref p_tolerance);
                            }
                        
            return size;
        }

        /// <summary>
        /// Writes this component into dest starting at offset and returns the number of bytes
        /// written (cursor minus offset). The total equals what size returns for the same state, so
        /// callers can allocate dest from size.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int cursor = offset;
            // Entries are written in a fixed order: component_data, parent, references,
            // sub_components, parameters. deserialize reads them back by position, so this order
            // is part of the format.
            cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cursor);
                        {

                cursor += xde_types.xde_string.serialize(dest, "component_data", cursor);
                cursor += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "parent", cursor);
                // Parent is written as an empty map.
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "references", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, cursor);
                                {
                    cursor += xde_types.xde_string.serialize(dest, "bodies", cursor);
                    
                    // The count is read once and used both for the array header and the loop
                    // bound, so header and element count agree.
                    int count = bodies.Count;
                    cursor += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, count, cursor);

                    for (int i = 0; i < count; i++)
                    {
                        // Writes each body's ID, or -1 for a null element. No lookup happens here:
                        // the ID comes from the Body object itself.
                        long body_ref = (bodies[i] != null) ? bodies[i].getId() : -1;
                        cursor += xde_types.xde_ref.serialize(dest, body_ref, cursor);
                    }
                    
                }
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "sub_components", cursor);
                // sub_components is written as an empty map.
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "parameters", cursor);
                // Header for seven parameter entries, written as key then value in the same order
                // size counts them.
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 7, cursor);

                                                                cursor += xde_types.xde_string.serialize(dest, "layerNames", cursor);
                cursor += xde_types.xde_vector_string.serialize(dest, p_layerNames, cursor);
                                                                                cursor += xde_types.xde_string.serialize(dest, "bodyLayerId", cursor);
                cursor += xde_types.xde_vector_int.serialize(dest, p_bodyLayerId, cursor);
                                                                                cursor += xde_types.xde_string.serialize(dest, "starting_interaction", cursor);
                cursor += xde_types.core.xde_layer_interaction_list.serialize(dest, p_starting_interaction, cursor);
                                                                                cursor += xde_types.xde_string.serialize(dest, "impactDetectionThreshold", cursor);
                cursor += xde_types.xde_double.serialize(dest, p_impactDetectionThreshold, cursor);
                                                                                cursor += xde_types.xde_string.serialize(dest, "logImpacts", cursor);
                cursor += xde_types.xde_bool.serialize(dest, p_logImpacts, cursor);
                                                                                cursor += xde_types.xde_string.serialize(dest, "monitoring_enabled", cursor);
                cursor += xde_types.xde_bool.serialize(dest, p_monitoring_enabled, cursor);
                                                                                cursor += xde_types.xde_string.serialize(dest, "tolerance", cursor);
                cursor += xde_types.xde_float.serialize(dest, p_tolerance, cursor);
                            }
                        return cursor - offset;
        }

        /// <summary>
        /// Reads a map in the layout serialize writes and returns the bytes consumed from offset.
        /// Keys are read into temporaries and not compared, and map sizes go into entity_pair_size
        /// without being used to drive the reads. So the input must list every entry in exactly
        /// serialize's order and count. Reference IDs land in m_bodies_id; bodies stays as it was
        /// until setup_references runs.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int cursor = offset;
            int entity_pair_size = 0;
            string temp_key = "";
            cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Overwrites the stored component data with the decoded value.
                cursor += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cursor);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Only the parent header is consumed, so this read expects an empty parent map, as
                // serialize writes it.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Header of the references map. Its single entry is then read as the bodies array.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);

                    // Decodes the bodies array into m_bodies_id, replacing the previous contents.
                    // Three encoded references 4, 5 and 6 leave m_bodies_id as [4, 5, 6]. An empty
                    // array leaves it empty.
                    int array_size_bodies = -1;
                    cursor += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, cursor, ref array_size_bodies);
                    long temp_values_bodies = -1;

                    // Capacity is raised before Clear and the adds so that the loop does not
                    // reallocate. Clear keeps the capacity, so a later, shorter array reuses the
                    // same storage.
                    if(m_bodies_id.Capacity < array_size_bodies)
                    {
                        m_bodies_id.Capacity = array_size_bodies;
                    }
                    m_bodies_id.Clear();
           
                    for(int i = 0; i < array_size_bodies; i++)
                    {
                        // The same temporary is reused for each element, and its decoded value is
                        // appended.
                        cursor += xde_types.xde_ref.deserialize(src, ref temp_values_bodies, cursor);

                        m_bodies_id.Add(temp_values_bodies);
                    }
                }
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Only the sub_components header is consumed, so an empty map is expected here.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Parameter entries follow. Each key is read into a throwaway string, and then the
                // value goes into its p_ field in declaration order: layerNames, bodyLayerId,
                // starting_interaction, impactDetectionThreshold, logImpacts, monitoring_enabled,
                // tolerance.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_vector_string.deserialize(src, ref p_layerNames, cursor);
                                                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_vector_int.deserialize(src, ref p_bodyLayerId, cursor);
                                                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.core.xde_layer_interaction_list.deserialize(src, ref p_starting_interaction, cursor);
                                                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_double.deserialize(src, ref p_impactDetectionThreshold, cursor);
                                                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_bool.deserialize(src, ref p_logImpacts, cursor);
                                                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_bool.deserialize(src, ref p_monitoring_enabled, cursor);
                                                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_float.deserialize(src, ref p_tolerance, cursor);
                            }
                        return cursor - offset;
        }

        /// <summary>
        /// Rebuilds bodies from m_bodies_id, one lookup per ID, keeping the same order. Call it
        /// after deserialize, once the referenced components can be found through
        /// m_client.getComponent. Otherwise, a later serialize writes the old bodies list rather
        /// than the IDs just read. Before any deserialize, m_bodies_id is empty and bodies ends up
        /// empty.
        /// </summary>
        public virtual void setup_references()
        {
            bodies.Clear();
            for(int i = 0; i < m_bodies_id.Count; i++)
            {
                // The explicit cast throws InvalidCastException if getComponent returns a non-null
                // component that is not a Body. A null result is added as a null element, which
                // serialize writes as -1.
                bodies.Add((Body)m_client.getComponent(m_bodies_id[i]));
            }
        }

        /// <summary>
        /// Reads one published-state record at offset: an array header, then the interference list,
        /// then the contact events. Both stored results are overwritten. The array count is read
        /// but not used. cursor starts at zero here, unlike deserialize, so the return value is the
        /// number of bytes consumed relative to offset.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {         
            int cursor = 0;
            int array_size = 0;
            cursor += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer,offset+cursor, ref array_size);
            cursor += xde_types.core.xde_interference_list.deserialize(buffer, ref m_published_interferenceResult, offset + cursor);
            
            cursor += xde_types.core.xde_contact_events.deserialize(buffer, ref m_published_contactPoints, offset + cursor);
            
            return cursor;
        }

        /// <summary>
        /// Flag stored for callers. No method of this class sets or reads it.
        /// </summary>
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

                
        /// <summary>
        /// Hands back the interference list last stored by update_state, or the default value if
        /// update_state has not run yet.
        /// </summary>
        public void read_interferenceResult(ref xde_types.core.interference_list value)
        {
            value = m_published_interferenceResult;
        }
        
        /// <summary>
        /// Hands back the contact events last stored by update_state, or the default value before
        /// the first update.
        /// </summary>
        public void read_contactPoints(ref xde_types.core.contact_events value)
        {
            value = m_published_contactPoints;
        }
        
        
        /// <summary>
        /// Raises onOperationStarted with the operation name, awaits the addRigidBody call on
        /// XsmClient with both arguments, then raises onOperationEnded and returns the bool result.
        /// There is no try/finally, so if the awaited call throws, the exception reaches the caller
        /// and onOperationEnded is not raised.
        /// </summary>
        public async Task<bool> call_addRigidBodyAsync (long arg_1, int arg_2)
        {
            m_client.onOperationStarted.Invoke("addRigidBody");
            
            bool result = await m_client.XsmClient.call_operation<bool, long, int>(op_key_addRigidBody, arg_1, arg_2);
            
            m_client.onOperationEnded.Invoke("addRigidBody");
            return result;             
        }


        /// <summary>
        /// Calls refreshLayers with no arguments, wrapped in the same start and end notifications
        /// as the other operations.
        /// </summary>
        public async Task<bool> call_refreshLayersAsync ()
        {
            m_client.onOperationStarted.Invoke("refreshLayers");
            
            bool result = await m_client.XsmClient.call_operation<bool>(op_key_refreshLayers);
            
            m_client.onOperationEnded.Invoke("refreshLayers");
            return result;             
        }


        /// <summary>
        /// Sends one layer_interaction value to setInteractionMode and returns the bool result,
        /// raising the start notification before the call and the end notification after it.
        /// </summary>
        public async Task<bool> call_setInteractionModeAsync (xde_types.core.layer_interaction arg_1)
        {
            m_client.onOperationStarted.Invoke("setInteractionMode");
            
            bool result = await m_client.XsmClient.call_operation<bool, xde_types.core.layer_interaction>(op_key_setInteractionMode, arg_1);
            
            m_client.onOperationEnded.Invoke("setInteractionMode");
            return result;             
        }


        /// <summary>
        /// Sends a float to set_tolerance and returns the bool result. The local p_tolerance field
        /// is not touched; it only changes through deserialize or direct assignment.
        /// </summary>
        public async Task<bool> call_set_toleranceAsync (float arg_1)
        {
            m_client.onOperationStarted.Invoke("set_tolerance");
            
            bool result = await m_client.XsmClient.call_operation<bool, float>(op_key_set_tolerance, arg_1);
            
            m_client.onOperationEnded.Invoke("set_tolerance");
            return result;             
        }


        /// <summary>
        /// Sends one long to removeRigidBody and returns the bool result. The local bodies and
        /// m_bodies_id lists are left unchanged.
        /// </summary>
        public async Task<bool> call_removeRigidBodyAsync (long arg_1)
        {
            m_client.onOperationStarted.Invoke("removeRigidBody");
            
            bool result = await m_client.XsmClient.call_operation<bool, long>(op_key_removeRigidBody, arg_1);
            
            m_client.onOperationEnded.Invoke("removeRigidBody");
            return result;             
        }


        /// <summary>
        /// Sends a bool to enable_monitoring and returns the bool result. p_monitoring_enabled is
        /// not updated by this call.
        /// </summary>
        public async Task<bool> call_enable_monitoringAsync (bool arg_1)
        {
            m_client.onOperationStarted.Invoke("enable_monitoring");
            
            bool result = await m_client.XsmClient.call_operation<bool, bool>(op_key_enable_monitoring, arg_1);
            
            m_client.onOperationEnded.Invoke("enable_monitoring");
            return result;             
        }
        
        

        
    }

    /// <summary>
    /// Client copy of a component that references two rigid bodies and carries a name and a
    /// distance value. Besides the shared map format, it pushes one double through a subscription
    /// key with change detection and offers one operation that returns a double.
    /// </summary>
    public class LMDOverride : IClientComponent
    {
        
        /// <summary>
        /// Resolved from m_target_body1_id by setup_references. size and serialize write this
        /// object's ID, or -1 when it is null.
        /// </summary>
        public RigidBody target_body1;
        /// <summary>
        /// Resolved from m_target_body2_id by setup_references, and written the same way as the
        /// first target.
        /// </summary>
        public RigidBody target_body2;

        public long getId()
        {
            return m_id;
        }

        public int getClientId()
        {
            return m_client_id;
        }

        public void setClientId(int id)
        {
            m_client_id = id;
        }

        public static string Type
        {
            get { return @"core/LMDOverride"; }
        }
        public virtual string getType()
        {
            return Type;
        }

        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        

                /// <summary>
                /// The two parameter entries, name then distance, in the order all three encoding
                /// methods use.
                /// </summary>
                public string p_name = xde_types.xde_string.default_value();
                                public double p_distance = xde_types.xde_double.default_value();
                                /// <summary>
                                /// Raw reference IDs as read by deserialize. They start at -1,
                                /// which setup_references passes to getComponent unchanged when
                                /// deserialize has not run.
                                /// </summary>
                                public long m_target_body1_id = -1;
                                public long m_target_body2_id = -1;
                                protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
                protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;

        /// <summary>
        /// Subscription key for lmd_threshold, built from the ID in the constructor.
        /// </summary>
        private string subscription_key_lmd_threshold;
        private string op_key_getLMDThreshold;
        
        
        /// <summary>
        /// Forces the first write_lmd_threshold call that gets past the registration check to send,
        /// even when the value equals the default in previous_value_lmd_threshold.
        /// </summary>
        bool lmd_threshold_first_write = true;
        /// <summary>
        /// Last value sent, stored as it reads back after encoding. write_lmd_threshold compares
        /// against this value.
        /// </summary>
        double previous_value_lmd_threshold = xde_types.xde_double.default_value();
        /// <summary>
        /// Scratch buffer for encoding the value before it is stored as previous. It starts at 255
        /// bytes and grows only if an encoded double needs more.
        /// </summary>
        byte[] clone_lmd_threshold = new byte[255];  
        
        
        
        
        
        

        private bool new_published;
                /// <summary>
                /// Both targets start null, so serialize writes -1 for each until setup_references
                /// or a direct assignment sets them. Keys follow the same prefix, ID, suffix
                /// pattern as the other classes; ID 3 gives
                /// "xsm.core.LMDOverride.3.subscribe.lmd_threshold".
                /// </summary>
                public LMDOverride(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            target_body1 = null;
            target_body2 = null;
            subscription_key_lmd_threshold = @"xsm.core.LMDOverride." + m_id.ToString() + @".subscribe.lmd_threshold";
            op_key_getLMDThreshold = @"xsm.core.LMDOverride." + getId().ToString() + @".operation.getLMDThreshold";
                        
            
            
            
            
                    }

                /// <summary>
                /// Returns a new empty list on each call, in line with the empty sub_components
                /// map.
                /// </summary>
                public virtual List<IClientComponent> getSubComponents() 
        {
            return new List<IClientComponent>(); 
        }
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Counts the bytes serialize will write for this state. The references map here has two
        /// single references rather than arrays, and the parameters map has two entries.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                        {
                string key = "component_data";
                size += xde_types.xde_string.size(ref key);
                size += xde_types.xde_component_data.size(ref m_xsm_component_data);
            }
                        {
                string key = "parent";
                size += xde_types.xde_string.size(ref key);
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
                        {
                string key = "references";
                size += xde_types.xde_string.size(ref key);
                // Header for the two reference entries. Each one adds its key and one reference,
                // with -1 counted for a null target.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);

                                                                {
                    string reference_key = "target_body1";
                    size += xde_types.xde_string.size(ref reference_key);
                    
                    
                    long body_ref = target_body1 != null ? target_body1.getId() : -1;
                    size += xde_types.xde_ref.size(ref body_ref);
                }

                                                                {
                    string reference_key = "target_body2";
                    size += xde_types.xde_string.size(ref reference_key);
                    
                    
                    long body_ref = target_body2 != null ? target_body2.getId() : -1;
                    size += xde_types.xde_ref.size(ref body_ref);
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
                // Header for two parameter entries, name and distance.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);

                                                                string _name_key = "name";
                size += xde_types.xde_string.size(ref _name_key);
                size += xde_types.xde_string.size(ref p_name);
                                                                                string _distance_key = "distance";
                size += xde_types.xde_string.size(ref _distance_key);
                size += xde_types.xde_double.size(ref p_distance);
                            }
                        
            return size;
        }

        /// <summary>
        /// Writes the five-entry map starting at offset and returns the byte count. The result
        /// equals size for the same state. Each target is written as its ID, or -1 when null.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int cursor = offset;
            cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cursor);
                        {

                cursor += xde_types.xde_string.serialize(dest, "component_data", cursor);
                cursor += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "parent", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "references", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, cursor);
                                {
                    cursor += xde_types.xde_string.serialize(dest, "target_body1", cursor);
                    long body_ref = (target_body1 != null) ? target_body1.getId() : -1;
                    cursor += xde_types.xde_ref.serialize(dest, body_ref, cursor);
                }
                {
                    cursor += xde_types.xde_string.serialize(dest, "target_body2", cursor);
                    long body_ref = (target_body2 != null) ? target_body2.getId() : -1;
                    cursor += xde_types.xde_ref.serialize(dest, body_ref, cursor);
                }
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "sub_components", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "parameters", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, cursor);

                                                                cursor += xde_types.xde_string.serialize(dest, "name", cursor);
                cursor += xde_types.xde_string.serialize(dest, p_name, cursor);
                                                                                cursor += xde_types.xde_string.serialize(dest, "distance", cursor);
                cursor += xde_types.xde_double.serialize(dest, p_distance, cursor);
                            }
                        return cursor - offset;
        }

        /// <summary>
        /// Reads the layout serialize writes, by position, and returns the bytes consumed from
        /// offset. The two reference IDs go into m_target_body1_id and m_target_body2_id, but the
        /// target objects keep their old values until setup_references runs. Keys and map counts
        /// are read and not checked, so entries must arrive in serialize's order.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int cursor = offset;
            int entity_pair_size = 0;
            string temp_key = "";
            cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                cursor += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cursor);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Only the parent header is consumed, so an empty parent map is expected.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Two reference entries follow, each a key and one ID, with no array header.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                    cursor += xde_types.xde_ref.deserialize(src, ref m_target_body1_id, cursor);
                }
                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                    cursor += xde_types.xde_ref.deserialize(src, ref m_target_body2_id, cursor);
                }
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Only the sub_components header is consumed, so an empty map is expected.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Parameter keys are read and discarded; values are stored in declaration order:
                // name, then distance.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_string.deserialize(src, ref p_name, cursor);
                                                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_double.deserialize(src, ref p_distance, cursor);
                            }
                        return cursor - offset;
        }

        /// <summary>
        /// Resolves both targets from the stored IDs. The explicit cast throws InvalidCastException
        /// if a non-null component is not a RigidBody. A null result leaves that target null, and
        /// serialize then writes -1 for it.
        /// </summary>
        public virtual void setup_references()
        {
            target_body1 = (RigidBody)m_client.getComponent(m_target_body1_id);
            target_body2 = (RigidBody)m_client.getComponent(m_target_body2_id);
        }

        /// <summary>
        /// Reads nothing from buffer and reports zero bytes consumed.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {         
            return 0;
        }

        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

                

        /// <summary>
        /// Sends value on the lmd_threshold subscription only when the client reports that
        /// components are registered. Within that, it sends when force is set, when the value
        /// differs from the last one sent, or on the first write. Example: after registration, 0.5
        /// is sent (first write), a second 0.5 is skipped, 0.5 with force=true is sent again, and
        /// 0.7 is sent. Calls made before registration return without clearing the first-write
        /// flag.
        /// </summary>
        public void write_lmd_threshold(double value, bool force=false)
        {
            if(!m_client.ComponentsRegistered)
            {
                return;
            }
            // Comparison uses the double != operator, so NaN never equals the stored value, and a
            // NaN argument is sent on every call.
            if(force || value != previous_value_lmd_threshold || lmd_threshold_first_write)
            {
                lmd_threshold_first_write = false;
                // Buffer length is checked against the encoded size, so the scratch buffer is
                // replaced only when it is too small. The 255-byte start is normally reused.
                int write_length = xde_types.xde_double.size(ref value);
                if(clone_lmd_threshold.Length < write_length)
                {
                    clone_lmd_threshold = new byte[write_length];
                }
                // Encoding and then decoding into previous_value_lmd_threshold stores the value as
                // it comes back from encoding. Later comparisons are against that round-tripped
                // value rather than the raw argument.
                xde_types.xde_double.serialize(clone_lmd_threshold, value, 0);
                    
                xde_types.xde_double.deserialize(clone_lmd_threshold, ref previous_value_lmd_threshold, 0);
                
                // The raw argument is what gets sent; the scratch buffer only feeds the
                // previous-value record.
                m_client.XsmClient.send_subscribe<double>(subscription_key_lmd_threshold, value);
                
            } 
        }
        
        
        
        
        /// <summary>
        /// Awaits getLMDThreshold with no arguments and returns its double result, raising the
        /// start and end notifications around the call. If the call throws, onOperationEnded is not
        /// raised.
        /// </summary>
        public async Task<double> call_getLMDThresholdAsync ()
        {
            m_client.onOperationStarted.Invoke("getLMDThreshold");
            
            double result = await m_client.XsmClient.call_operation<double>(op_key_getLMDThreshold);
            
            m_client.onOperationEnded.Invoke("getLMDThreshold");
            return result;             
        }
        

        
    }

    /// <summary>
    /// Client copy of a component that references two lists of rigid bodies and carries a name. It
    /// receives one published distance value through update_state and, unlike the other two
    /// classes, has no operation or subscription keys.
    /// </summary>
    public class DistanceMonitor : IClientComponent
    {
        
        /// <summary>
        /// Resolved from m_bodies1_id by setup_references. size and serialize write each element's
        /// ID, or -1 for a null element.
        /// </summary>
        public List<RigidBody> bodies1;
        /// <summary>
        /// Raw IDs for the first list, filled by deserialize in stream order.
        /// </summary>
        public List<long> m_bodies1_id;

        /// <summary>
        /// Resolved from m_bodies2_id by setup_references, and written the same way as the first
        /// list.
        /// </summary>
        public List<RigidBody> bodies2;
        /// <summary>
        /// Raw IDs for the second list, filled by deserialize after the first list.
        /// </summary>
        public List<long> m_bodies2_id;


        public long getId()
        {
            return m_id;
        }

        public int getClientId()
        {
            return m_client_id;
        }

        public void setClientId(int id)
        {
            m_client_id = id;
        }

        public static string Type
        {
            get { return @"core/DistanceMonitor"; }
        }
        public virtual string getType()
        {
            return Type;
        }

        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        

                /// <summary>
                /// The only parameter entry, name.
                /// </summary>
                public string p_name = xde_types.xde_string.default_value();
                                protected xde_types.component_data m_xsm_component_data = xde_types.xde_component_data.default_value();
                protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;

        
        
        
        
        
        
        

        /// <summary>
        /// Last distance read by update_state, kept at its default until the first update.
        /// </summary>
        private xde_types.core.distance m_published_distance = xde_types.core.xde_distance.default_value();
        

        private bool new_published;
                /// <summary>
                /// Starts all four lists empty, so serialize before any deserialize writes two
                /// empty arrays. No keys are built because this class has no operations or
                /// subscriptions.
                /// </summary>
                public DistanceMonitor(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            bodies1 = new List<RigidBody>();
            m_bodies1_id = new List<long>();
            bodies2 = new List<RigidBody>();
            m_bodies2_id = new List<long>();
            
            
            
            
                        
                       
            
            
            
            
                    }

                /// <summary>
                /// Returns a new empty list on each call, in line with the empty sub_components
                /// map.
                /// </summary>
                public virtual List<IClientComponent> getSubComponents() 
        {
            return new List<IClientComponent>(); 
        }
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// Counts the bytes serialize will write. The references map has two arrays, bodies1 then
        /// bodies2, each an array header for its count plus one reference per element. The
        /// parameters map has one entry.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
                        {
                string key = "component_data";
                size += xde_types.xde_string.size(ref key);
                size += xde_types.xde_component_data.size(ref m_xsm_component_data);
            }
                        {
                string key = "parent";
                size += xde_types.xde_string.size(ref key);
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            }
                        {
                string key = "references";
                size += xde_types.xde_string.size(ref key);
                // Header for the two reference arrays.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
                            {
                    string reference_key = "bodies1";
                    size += xde_types.xde_string.size(ref reference_key);
                    // Array header sized for the current bodies1 count. Elements follow, with null
                    // counted as -1.
                    size += almedor.serialization.msgpack.xsm_headers.headerSize3(bodies1.Count);
                    
                    for (int i = 0; i < bodies1.Count; i++)
                    {
                        long body_ref = bodies1[i] != null ? bodies1[i].getId() : -1;
                        size += xde_types.xde_ref.size(ref body_ref);
                    }
                }
                            {
                    string reference_key = "bodies2";
                    size += xde_types.xde_string.size(ref reference_key);
                    // Same sizing for bodies2, which comes after bodies1 in the stream.
                    size += almedor.serialization.msgpack.xsm_headers.headerSize3(bodies2.Count);
                    
                    for (int i = 0; i < bodies2.Count; i++)
                    {
                        long body_ref = bodies2[i] != null ? bodies2[i].getId() : -1;
                        size += xde_types.xde_ref.size(ref body_ref);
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
                // Header for the single parameter entry.
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);

                                                                string _name_key = "name";
                size += xde_types.xde_string.size(ref _name_key);
                size += xde_types.xde_string.size(ref p_name);
                            }
                        
            return size;
        }

        /// <summary>
        /// Writes the five-entry map starting at offset and returns the byte count. The result
        /// equals size for the same state. bodies1 is written before bodies2, and deserialize
        /// relies on that order.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int cursor = offset;
            cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, cursor);
                        {

                cursor += xde_types.xde_string.serialize(dest, "component_data", cursor);
                cursor += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "parent", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "references", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, cursor);
                                {
                    cursor += xde_types.xde_string.serialize(dest, "bodies1", cursor);
                    
                    // Count is read once for both the header and the loop bound, so the two agree.
                    int count = bodies1.Count;
                    cursor += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, count, cursor);

                    for (int i = 0; i < count; i++)
                    {
                        // Writes the body's ID, or -1 for a null element.
                        long body_ref = (bodies1[i] != null) ? bodies1[i].getId() : -1;
                        cursor += xde_types.xde_ref.serialize(dest, body_ref, cursor);
                    }
                    
                }
                {
                    cursor += xde_types.xde_string.serialize(dest, "bodies2", cursor);
                    
                    // Second list, encoded the same way as the first.
                    int count = bodies2.Count;
                    cursor += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, count, cursor);

                    for (int i = 0; i < count; i++)
                    {
                        long body_ref = (bodies2[i] != null) ? bodies2[i].getId() : -1;
                        cursor += xde_types.xde_ref.serialize(dest, body_ref, cursor);
                    }
                    
                }
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "sub_components", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, cursor);
            }
                        {

                cursor += xde_types.xde_string.serialize(dest, "parameters", cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, cursor);

                                                                cursor += xde_types.xde_string.serialize(dest, "name", cursor);
                cursor += xde_types.xde_string.serialize(dest, p_name, cursor);
                            }
                        return cursor - offset;
        }

        /// <summary>
        /// Reads the layout serialize writes, by position, and returns the bytes consumed from
        /// offset. Both ID lists are replaced, but the resolved lists keep their old contents until
        /// setup_references runs. Keys and map counts are not checked, so entries must arrive in
        /// serialize's order.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int cursor = offset;
            int entity_pair_size = 0;
            string temp_key = "";
            cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                cursor += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, cursor);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Only the parent header is consumed, so an empty parent map is expected.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);

                    // The first array replaces m_bodies1_id. Capacity is raised before Clear so
                    // the adds do not reallocate, and Clear keeps that capacity.
                    int array_size_bodies1 = -1;
                    cursor += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, cursor, ref array_size_bodies1);
                    long temp_values_bodies1 = -1;

                    if(m_bodies1_id.Capacity < array_size_bodies1)
                    {
                        m_bodies1_id.Capacity = array_size_bodies1;
                    }
                    m_bodies1_id.Clear();
           
                    for(int i = 0; i < array_size_bodies1; i++)
                    {
                        cursor += xde_types.xde_ref.deserialize(src, ref temp_values_bodies1, cursor);

                        m_bodies1_id.Add(temp_values_bodies1);
                    }
                }
                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);

                    // The second array replaces m_bodies2_id in the same way. Encoded arrays [1,
                    // 2] and [3] leave the ID lists as [1, 2] and [3].
                    int array_size_bodies2 = -1;
                    cursor += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, cursor, ref array_size_bodies2);
                    long temp_values_bodies2 = -1;

                    if(m_bodies2_id.Capacity < array_size_bodies2)
                    {
                        m_bodies2_id.Capacity = array_size_bodies2;
                    }
                    m_bodies2_id.Clear();
           
                    for(int i = 0; i < array_size_bodies2; i++)
                    {
                        cursor += xde_types.xde_ref.deserialize(src, ref temp_values_bodies2, cursor);

                        m_bodies2_id.Add(temp_values_bodies2);
                    }
                }
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // Only the sub_components header is consumed, so an empty map is expected.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
            }
                        {
                cursor += xde_types.xde_string.deserialize(src, ref temp_key, cursor);
                // The single parameter key is read and discarded, and its value is stored in
                // p_name.
                cursor += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, cursor, ref entity_pair_size);
                                                                                {
                    string temp_key1 = "";
                    cursor += xde_types.xde_string.deserialize(src, ref temp_key1, cursor);
                }
                cursor += xde_types.xde_string.deserialize(src, ref p_name, cursor);
                            }
                        return cursor - offset;
        }

        /// <summary>
        /// Rebuilds both resolved lists from their ID lists, in order, one getComponent lookup per
        /// ID. The explicit cast throws InvalidCastException for a non-null component that is not a
        /// RigidBody, and a null result is kept as a null element. Call it after deserialize, or
        /// serialize will still write the old lists.
        /// </summary>
        public virtual void setup_references()
        {
            bodies1.Clear();
            for(int i = 0; i < m_bodies1_id.Count; i++)
            {
                bodies1.Add((RigidBody)m_client.getComponent(m_bodies1_id[i]));
            }
            bodies2.Clear();
            for(int i = 0; i < m_bodies2_id.Count; i++)
            {
                bodies2.Add((RigidBody)m_client.getComponent(m_bodies2_id[i]));
            }
        }

        /// <summary>
        /// Reads one published record at offset: an array header whose count is unused, then the
        /// distance value. The stored distance is overwritten, and the return value is the number
        /// of bytes consumed relative to offset.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {         
            int cursor = 0;
            int array_size = 0;
            cursor += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer,offset+cursor, ref array_size);
            cursor += xde_types.core.xde_distance.deserialize(buffer, ref m_published_distance, offset + cursor);
            
            return cursor;
        }

        /// <summary>
        /// Flag stored for callers. No method of this class sets or reads it.
        /// </summary>
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

                
        /// <summary>
        /// Hands back the distance last stored by update_state, or the default value before the
        /// first update.
        /// </summary>
        public void read_distance(ref xde_types.core.distance value)
        {
            value = m_published_distance;
        }
        
        

        
    }
} 
