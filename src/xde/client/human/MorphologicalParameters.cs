/*
 * Mirrors a server body-morphology component on the client: a name, a generator mode, mass,
 * stature, an XML file, internal parameters and internal mass. The constructor stores the client
 * and id and builds three operation keys from that id. size, serialize and deserialize handle the
 * public fields as one five-entry map in which parent, references and sub_components are always
 * empty. update_state consumes no bytes and setup_references does nothing, so the fields change
 * only through deserialize or direct writes. Each async operation raises onOperationStarted,
 * awaits the XsmClient call by key, raises onOperationEnded and returns the server's reply
 * unchanged.
 */
using System;

using almedor;

using xde_types;
using xde_types.human;
using xde.unity.math;


namespace xde.client.human
{
    /// <summary>
    /// Client-side mirror of a body's morphology, with seven parameters serialised in the server's
    /// map layout.
    /// </summary>
    public class MorphologicalParameters : IClientComponent
    {
        /// <summary>
        /// These seven public fields are exactly the seven parameters that size, serialize and
        /// deserialize handle, in the same order, and each starts at its type's default_value.
        /// </summary>
        public string p_name = xde_string.default_value(); //!< Name.
        public morpho_parameters_generator p_generator_mode = xde_morpho_parameters_generator.default_value(); //!< Generator mode.
        public Double p_mass = xde_double.default_value(); //!< Mass.
        public Double p_stature = xde_double.default_value(); //!< Stature.
        public string p_xml_file = xde_string.default_value(); //!< XML file.
        public morphological_parameters p_internal_params = xde_morphological_parameters.default_value(); //!< Internal parameters.
        public Double p_internal_mass = xde_double.default_value(); //!< Internal mass.
        /// <summary>
        /// Set only by the constructor. It is both getId's result and the number embedded in every
        /// operation key.
        /// </summary>
        protected long m_id; //!< Component id.
        protected XdeClient m_client; //!< XDE client.
        /// <summary>
        /// Separate from m_id and changed only by setClientId; nothing else in this class reads it.
        /// </summary>
        protected int m_client_id; //!< Client id.
        /// <summary>
        /// Written first under the component_data key and overwritten in place by deserialize.
        /// </summary>
        protected component_data m_xsm_component_data = xde_component_data.default_value(); //!< Component data.

        ///\brief     Get component id.
        public long getId()
        {
            return m_id;
        }

        ///\brief     Get client id.
        public int getClientId()
        {
            return m_client_id;
        }

        ///\brief     Set client id.
        public void setClientId(int id)
        {
            m_client_id = id;
        }

        /// <summary>
        /// Shared by all instances. The operation keys do not use this slash form; they use the
        /// dotted prefix "xsm.human.MorphologicalParameters".
        /// </summary>
        public static string Type // Returns the Component type.
        {
            get { return "human/MorphologicalParameters"; }
        }

        public virtual string getType()
        {
            return MorphologicalParameters.Type;
        }

        /// <summary>
        /// Replaces the stored component data, so the next size and serialize calls count and write
        /// the new value under component_data.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// The operation keys are built from the id here, so the id must not change after
        /// construction.
        /// </summary>
        public MorphologicalParameters(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;

            // Keys follow "xsm.human.MorphologicalParameters.<id>.operation.<name>", so with id 3
            // this gives "xsm.human.MorphologicalParameters.3.operation.generateXmlFile".
            op_key_generateXmlFile = "xsm.human.MorphologicalParameters." + getId().ToString()+".operation.generateXmlFile";
            op_key_getTotalMass = "xsm.human.MorphologicalParameters." + getId().ToString()+".operation.getTotalMass";
            op_key_updateParams = "xsm.human.MorphologicalParameters." + getId().ToString()+".operation.updateParams";

        }
    
        /// <summary>
        /// Returns a fresh empty list on every call, so this component reports no children and a
        /// caller may modify the list without affecting later calls.
        /// </summary>
        public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() {
            return new System.Collections.Generic.List<IClientComponent>();
        }

        public virtual System.Collections.Generic.List<string> getSubComponentsEntities() {
            return new System.Collections.Generic.List<string>();
        }


        /// <summary>
        /// Must match serialize byte for byte: five top-level entries, and the parameters map with
        /// seven name/value pairs in fixed order.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            // The top-level header counts five keys: component_data, parent, references,
            // sub_components and parameters.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // number of parameters

            string xsm_key = "component_data";
            size += xde_string.size(ref xsm_key);
            size += xde_component_data.size(ref m_xsm_component_data);
            xsm_key = "parent";
            size += xde_string.size(ref xsm_key);
            // parent, references and sub_components are empty maps, so only a zero-count header is
            // added for each of them.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // number of elements
            xsm_key = "references";
            size += xde_string.size(ref xsm_key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // number of elements
            xsm_key = "sub_components";
            size += xde_string.size(ref xsm_key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // number of elements
            xsm_key = "parameters";
            size += xde_string.size(ref xsm_key);
            // Seven parameters: name, generator_mode, mass, stature, xml_file, internal_params,
            // internal_mass.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(7); // number of elements
            // Each parameter costs its key string plus its encoded value. The string values p_name
            // and p_xml_file change length with their contents, so the total must be recomputed
            // after they change.
            xsm_key = "name";
            size += xde_string.size(ref xsm_key);
            size += xde_string.size(ref p_name);
            xsm_key = "generator_mode";
            size += xde_string.size(ref xsm_key);
            size += xde_morpho_parameters_generator.size(ref p_generator_mode);
            xsm_key = "mass";
            size += xde_string.size(ref xsm_key);
            size += xde_double.size(ref p_mass);
            xsm_key = "stature";
            size += xde_string.size(ref xsm_key);
            size += xde_double.size(ref p_stature);
            xsm_key = "xml_file";
            size += xde_string.size(ref xsm_key);
            size += xde_string.size(ref p_xml_file);
            xsm_key = "internal_params";
            size += xde_string.size(ref xsm_key);
            size += xde_morphological_parameters.size(ref p_internal_params);
            xsm_key = "internal_mass";
            size += xde_string.size(ref xsm_key);
            size += xde_double.size(ref p_internal_mass);
            // This total is the space serialize needs, so a caller can allocate new byte[size()]
            // and serialize at offset 0.
            return size;
        }

        
        /// <summary>
        /// dest must have room for size() bytes from offset; returns the bytes written.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            // current_offset advances by each helper's returned byte count, so each write starts
            // right after the previous one.
            int current_offset = offset;


            // Matches headerSize3(5) in size; the two header counts must stay equal or the buffer
            // length will be wrong.
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, current_offset); // write number of parameters

            {
            //-> Asserting parameters
            
            string xsm_key = "component_data";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_component_data.serialize(dest, m_xsm_component_data, current_offset);
            xsm_key = "parent";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            // parent, references and sub_components are written as zero-count maps with no pairs
            // after them, which matches what deserialize expects to read.
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset); // write number of elements
            xsm_key = "references";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset); // write number of elements
            xsm_key = "sub_components";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset); // write number of elements
            xsm_key = "parameters";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            // This count must equal the number of pairs written below; adding a parameter means
            // updating size, serialize and deserialize together.
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 7, current_offset); // write number of elements
            // Each pair is a key followed by its value, in the order size counts them and
            // deserialize reads them.
            xsm_key = "name";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_string.serialize(dest, p_name, current_offset);
            xsm_key = "generator_mode";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_morpho_parameters_generator.serialize(dest, p_generator_mode, current_offset);
            xsm_key = "mass";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_double.serialize(dest, p_mass, current_offset);
            xsm_key = "stature";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_double.serialize(dest, p_stature, current_offset);
            xsm_key = "xml_file";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_string.serialize(dest, p_xml_file, current_offset);
            xsm_key = "internal_params";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_morphological_parameters.serialize(dest, p_internal_params, current_offset);
            xsm_key = "internal_mass";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_double.serialize(dest, p_internal_mass, current_offset);
            }


            // Returns the byte count rather than the end offset: with offset 10 and 80 bytes
            // written, it returns 80.
            return current_offset-offset;
        }


        /// <summary>
        /// Positional read matching serialize's order, with keys discarded and counts unchecked;
        /// the fields are overwritten in place.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int current_offset = offset;

            // number_params is overwritten by every header read and is never compared, and xsm_key
            // receives every key string in turn.
            int number_params=0;
            string xsm_key="";

            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of parameters  
            
            // The component_data key is read and dropped, then its value overwrites
            // m_xsm_component_data.
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            // No pairs are read after these three headers, so the input must carry empty parent,
            // references and sub_components maps for the later reads to line up.
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            // Header of the parameters map. Its seven pairs follow, each read as a discarded key
            // and then a value stored in the matching field.
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_string.deserialize(src, ref p_name, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_morpho_parameters_generator.deserialize(src, ref p_generator_mode, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_double.deserialize(src, ref p_mass, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_double.deserialize(src, ref p_stature, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_string.deserialize(src, ref p_xml_file, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_morphological_parameters.deserialize(src, ref p_internal_params, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += xde_double.deserialize(src, ref p_internal_mass, current_offset);


            
            // As in serialize, the result is the number of bytes consumed, so a caller reading
            // several components adds it to its own offset.
            return current_offset-offset;
        }


        /// <summary>
        /// This component holds no references, so there is nothing to resolve.
        /// </summary>
        public virtual void setup_references()
        {
        }


        /// <summary>
        /// Reads nothing from buffer and returns 0, so a caller that advances by the result stays
        /// at the same offset.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int local_offset = 0;
            return local_offset;
        }


        /// <summary>
        /// A flag kept for callers; no other member of this class reads or sets it.
        /// </summary>
        bool new_published = false;
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

            #region Operation generateXmlFile
            string op_key_generateXmlFile;
            /// <summary>
            /// Raises onOperationStarted with the operation name, awaits the server's int reply for
            /// arg_1 under op_key_generateXmlFile, then raises onOperationEnded. If the await
            /// throws, the ended event is not raised.
            /// </summary>
            public async System.Threading.Tasks.Task<int> call_generateXmlFileAsync(String arg_1){
                m_client.onOperationStarted.Invoke("generateXmlFile");
                var Result = await m_client.XsmClient.call_operation<int, String>(op_key_generateXmlFile, arg_1);
                m_client.onOperationEnded.Invoke("generateXmlFile");
                return Result;
            }

            #endregion

            #region Operation getTotalMass
            string op_key_getTotalMass;
            /// <summary>
            /// Takes no arguments, so call_operation receives only the return type, Double. The
            /// value comes from the server and is not read from p_mass or p_internal_mass.
            /// </summary>
            public async System.Threading.Tasks.Task<Double> call_getTotalMassAsync(){
                m_client.onOperationStarted.Invoke("getTotalMass");
                var Result = await m_client.XsmClient.call_operation<Double>(op_key_getTotalMass);
                m_client.onOperationEnded.Invoke("getTotalMass");
                return Result;
            }

            #endregion

            #region Operation updateParams
            string op_key_updateParams;
            /// <summary>
            /// Arguments are sent in the order given here, and the server's resulting parameters
            /// are returned without being copied into p_internal_params.
            /// </summary>
            public async System.Threading.Tasks.Task<morphological_parameters> call_updateParamsAsync(morpho_parameters_generator arg_1,Double arg_2,Double arg_3,String arg_4,morphological_parameters arg_5){
                m_client.onOperationStarted.Invoke("updateParams");
                // In the type list, the return type comes first and the five argument types follow
                // in the same order as arg_1 to arg_5.
                var Result = await m_client.XsmClient.call_operation<morphological_parameters, morpho_parameters_generator, Double, Double, String, morphological_parameters>(op_key_updateParams, arg_1,arg_2,arg_3,arg_4,arg_5);
                m_client.onOperationEnded.Invoke("updateParams");
                // Returned as is, so p_internal_params keeps its old value until the next
                // deserialize or a direct assignment.
                return Result;
            }

            #endregion

    }
}//xde.client.human
