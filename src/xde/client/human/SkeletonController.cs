/*
 * Mirrors one skeleton controller held by the server, identified by a numeric id from which the
 * constructor derives every subscription and operation key. size, serialize and deserialize walk
 * the same five-entry map in the same order; deserialize keeps only the component data and the
 * humanoid reference id, which setup_references later turns into a Humanoid through the client.
 * write_targets and write_base_frame push values over the client's subscribe channel, skipping
 * repeated values, and send nothing until the client reports its components registered. Each
 * call_*Async method wraps one remote operation between the client's started and ended callbacks.
 */
using System;

using xde.unity.math;
using xde_types;
using xde_types.human;

namespace xde.client.human
{
    public class SkeletonController : IClientComponent
    {
        /// <summary>
        /// Null until setup_references resolves it from m_humanoid_id; while null, size and
        /// serialize write -1 as its reference.
        /// </summary>
        public xde.client.core.Humanoid humanoid; //!< Humanoid.
        /// <summary>
        /// Filled by deserialize from the "humanoid" reference entry and read by setup_references;
        /// stays -1 until a deserialize runs.
        /// </summary>
        public long m_humanoid_id = -1; //!< Humanoid id.
        protected long m_id; //!< Component id.
        protected XdeClient m_client; //!< XDE client.
        protected int m_client_id; //!< Client id.
        /// <summary>
        /// Starts at the library default and is replaced either by FillComponentData or by
        /// deserialize; serialize writes it as the first map entry.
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
        /// Same string the controller factory matches, so a component built there reports this type
        /// back through getType.
        /// </summary>
        public static string Type // Returns the Component type.
        {
            get { return "human/SkeletonController"; }          
        }

        public virtual string getType()
        {
            return SkeletonController.Type;
        }

        /// <summary>
        /// Keeps the given object as is; the next serialize or size call uses whatever it holds at
        /// that time.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Every key is built once here from the id, e.g. id 42 gives
        /// "xsm.human.SkeletonController.42.subscribe.targets" and
        /// "xsm.human.SkeletonController.42.operation.getTargetPos".
        /// </summary>
        public SkeletonController(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            humanoid = null;
            
            subscription_key_targets = "xsm.human.SkeletonController."+m_id.ToString()+".subscribe.targets";
            subscription_key_base_frame = "xsm.human.SkeletonController."+m_id.ToString()+".subscribe.base_frame";

            // getId returns m_id, so operation keys share the prefix of the subscription keys
            // above.
            op_key_addTargetAtSkeletonPos = "xsm.human.SkeletonController." + getId().ToString()+".operation.addTargetAtSkeletonPos";
            op_key_getTargetWeights = "xsm.human.SkeletonController." + getId().ToString()+".operation.getTargetWeights";
            op_key_setTargetMode = "xsm.human.SkeletonController." + getId().ToString()+".operation.setTargetMode";
            op_key_setTargetWeight = "xsm.human.SkeletonController." + getId().ToString()+".operation.setTargetWeight";
            op_key_getTargetPos = "xsm.human.SkeletonController." + getId().ToString()+".operation.getTargetPos";
            op_key_saveTargets = "xsm.human.SkeletonController." + getId().ToString()+".operation.saveTargets";
            op_key_addTarget = "xsm.human.SkeletonController." + getId().ToString()+".operation.addTarget";
            op_key_getAllTargetPos = "xsm.human.SkeletonController." + getId().ToString()+".operation.getAllTargetPos";
            op_key_setSkeletonPosAsTargets = "xsm.human.SkeletonController." + getId().ToString()+".operation.setSkeletonPosAsTargets";
            op_key_setAllTargetPosAtSkeletonPos = "xsm.human.SkeletonController." + getId().ToString()+".operation.setAllTargetPosAtSkeletonPos";
            op_key_removeTarget = "xsm.human.SkeletonController." + getId().ToString()+".operation.removeTarget";
            op_key_loadTargets = "xsm.human.SkeletonController." + getId().ToString()+".operation.loadTargets";
            op_key_setTargetPosAtSkeletonPos = "xsm.human.SkeletonController." + getId().ToString()+".operation.setTargetPosAtSkeletonPos";
            op_key_setTargetModes = "xsm.human.SkeletonController." + getId().ToString()+".operation.setTargetModes";
            op_key_setTargetWeights = "xsm.human.SkeletonController." + getId().ToString()+".operation.setTargetWeights";
            op_key_getTargetModes = "xsm.human.SkeletonController." + getId().ToString()+".operation.getTargetModes";

        }
    
        /// <summary>
        /// Returns a new empty list on each call, in line with the empty "sub_components" map that
        /// serialize writes.
        /// </summary>
        public virtual System.Collections.Generic.List<IClientComponent> getSubComponents() {
            return new System.Collections.Generic.List<IClientComponent>();
        }

        /// <summary>
        /// Also a new empty list each call; callers may change it without affecting the component.
        /// </summary>
        public virtual System.Collections.Generic.List<string> getSubComponentsEntities() {
            return new System.Collections.Generic.List<string>();
        }


        /// <summary>
        /// Counts the bytes serialize writes, in the same order: a five-entry map header, then each
        /// key string with its value, which are the component data, an empty "parent" map, a
        /// one-entry "references" map holding "humanoid" and its id, and empty "sub_components" and
        /// "parameters" maps. Any entry added to serialize must be added here too, or buffers sized
        /// from this result come up short.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5); // number of parameters

            string xsm_key = "component_data";
            size += xde_string.size(ref xsm_key);
            size += xde_component_data.size(ref m_xsm_component_data);
            xsm_key = "parent";
            size += xde_string.size(ref xsm_key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // number of elements
            xsm_key = "references";
            size += xde_string.size(ref xsm_key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1); // number of elements

            //-> Referenced property humanoid
            string referenced_key64 = "humanoid";
            size += xde_string.size(ref referenced_key64);
            // Uses the same -1 rule as serialize so the counted reference matches the one written.
            long referenced_id64 = (humanoid is null) ? -1 : humanoid.getId();
            size += xde_ref.size(ref referenced_id64);

            xsm_key = "sub_components";
            size += xde_string.size(ref xsm_key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // number of elements
            xsm_key = "parameters";
            size += xde_string.size(ref xsm_key);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0); // number of elements
            return size;
        }

        
        /// <summary>
        /// Writes into dest from offset and returns the number of bytes written, not the new
        /// offset: starting at 100 and ending at 180 returns 80. dest needs at least size() bytes
        /// free from offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            int current_offset = offset;


            // Five is the number of top-level keys written in the block below.
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, current_offset); // write number of parameters

            {
            //-> Asserting parameters
            
            string xsm_key = "component_data";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += xde_component_data.serialize(dest, m_xsm_component_data, current_offset);
            xsm_key = "parent";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset); // write number of elements
            xsm_key = "references";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 1, current_offset); // write number of elements
            

            //-> Referenced property humanoid
            string referenced_key85 = "humanoid";
            current_offset += xde_string.serialize(dest, referenced_key85, current_offset);
            // The id is read at write time, so a humanoid assigned after construction changes the
            // written reference.
            long referenced_id85 = (humanoid is null) ? -1 : humanoid.getId();
            current_offset += xde_ref.serialize(dest, referenced_id85, current_offset);

            xsm_key = "sub_components";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset); // write number of elements
            xsm_key = "parameters";
            current_offset += xde_string.serialize(dest, xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, current_offset); // write number of elements
            }


            return current_offset-offset;
        }


        /// <summary>
        /// Reads entries strictly by position, in exactly serialize's layout; the key strings and
        /// map counts it reads only move the offset forward, so the buffer must carry the same five
        /// entries in the same order with a single humanoid reference. Returns the bytes consumed.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            int current_offset = offset;

            int number_params=0;
            string xsm_key="";

            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of parameters  
            
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            // Replaces the held component data with the decoded one.
            current_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, current_offset);
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            // The "parent" map header; its count is read into number_params and then overwritten
            // by the next header read.
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  
            
            string reference_key54="";
            current_offset += xde_string.deserialize(src, ref reference_key54, current_offset);
            // Stores only the id; the Humanoid object itself is looked up later by
            // setup_references, which must therefore run after this.
            current_offset += xde_ref.deserialize(src, ref m_humanoid_id, current_offset); //There is a reference
            
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  
            current_offset += xde_string.deserialize(src, ref xsm_key, current_offset);
            current_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, current_offset, ref number_params); // read number of elements  



            
            return current_offset-offset;
        }


        /// <summary>
        /// Looks up the component with m_humanoid_id in the client and casts it to Humanoid; a
        /// component of another type under that id makes the cast throw InvalidCastException.
        /// </summary>
        public virtual void setup_references()
        {
            humanoid = (xde.client.core.Humanoid)m_client.getComponent(m_humanoid_id);
        }


        /// <summary>
        /// Consumes no bytes; the 0 returned tells the caller the offset does not move.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            int local_offset = 0;
            return local_offset;
        }


        bool new_published = false;
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }

        /// <summary>
        /// Lets the first accepted write be sent regardless of value; it is cleared only inside the
        /// send branch, so writes made before registration leave it set.
        /// </summary>
        bool targets_first_write = true; //!< True until 'targets' first write.
        /// <summary>
        /// Compared against each new value to decide whether to send; refreshed from the serialized
        /// bytes on every send.
        /// </summary>
        vector_pair_int_Displacementd previous_value_targets = xde_vector_pair_int_Displacementd.default_value(); //!< Previous written value of 'targets' (allow to write only if different from previous write value).
        /// <summary>
        /// Starts at 255 bytes and is replaced by a larger array whenever a value serializes
        /// bigger; it never shrinks.
        /// </summary>
        byte[] clone_targets = new byte[255]; //!< Buffer used to store temporarly 'targets'.
        string subscription_key_targets; //!< Key to map with the server.
        /// <summary>
        /// Sends value on the targets subscription key when it is the first write, or when it is
        /// non-null and either forced or != the previous value. After the first send, a null value
        /// is never sent, and force has effect only for non-null values.
        /// </summary>
        public void write_targets(vector_pair_int_Displacementd value, bool force=false)
        {
            // Returns before the first-write flag is touched, so a write made before registration
            // neither sends nor counts as the first one.
            if(!m_client.ComponentsRegistered)
                return;


            if(((value != null) && (force || (value != previous_value_targets))) || targets_first_write)
            {
                targets_first_write = false;
                   
                int size = xde_vector_pair_int_Displacementd.size(ref value);
                if(clone_targets.Length < size)
                    clone_targets = new byte[size];

                // Serializing and then deserializing into previous_value_targets makes the stored
                // previous value come from the bytes rather than from the caller's object.
                xde_vector_pair_int_Displacementd.serialize(clone_targets, value, 0);

                // Updating clone and previous characteristic values

                xde_vector_pair_int_Displacementd.deserialize(clone_targets, ref previous_value_targets, 0);

                // The caller's value is sent, not the decoded copy.
                m_client.XsmClient.send_subscribe<vector_pair_int_Displacementd>(subscription_key_targets, value);
            }

        }


            /// <summary>
            /// Same role as the targets fields, for the base frame displacement.
            /// </summary>
            bool base_frame_first_write = true; //!< True until 'base_frame' first write.
            xde.unity.math.Displacementd previous_value_base_frame = xde_displacementd.default_value(); //!< Previous written value of 'base_frame' (allow to write only if different from previous write value).
            byte[] clone_base_frame = new byte[255]; //!< Buffer used to store temporarly 'base_frame'.
            string subscription_key_base_frame; //!< Key to map with the server.
            /// <summary>
            /// Follows write_targets except that value is not tested for null: it is sent on the
            /// first write, when forced, or when != the previous base frame.
            /// </summary>
            public void write_base_frame(xde.unity.math.Displacementd value, bool force=false)
            {
                if(!m_client.ComponentsRegistered)
                    return;


                // No null term here, unlike write_targets, so any value that differs from the
                // previous one is sent.
                if((force || (value != previous_value_base_frame)) || base_frame_first_write)
                {
                    base_frame_first_write = false;
                       
                    int size = xde_displacementd.size(ref value);
                    if(clone_base_frame.Length < size)
                        clone_base_frame = new byte[size];

                    // The round trip through clone_base_frame refreshes previous_value_base_frame
                    // from the encoded bytes.
                    xde_displacementd.serialize(clone_base_frame, value, 0);

                    // Updating clone and previous characteristic values

                    xde_displacementd.deserialize(clone_base_frame, ref previous_value_base_frame, 0);

                    // Sent on subscription_key_base_frame, which carries this component's id.
                    m_client.XsmClient.send_subscribe<xde.unity.math.Displacementd>(subscription_key_base_frame, value);
                }

            }

            #region Operation addTargetAtSkeletonPos
            string op_key_addTargetAtSkeletonPos;
            /// <summary>
            /// Raises onOperationStarted with the operation name, awaits call_operation on this
            /// component's key, raises onOperationEnded and returns the result. The first type
            /// argument is the result type and the rest are the argument types, here an int result
            /// from two ints. If the await throws, onOperationEnded is not raised and the exception
            /// reaches the caller. Unlike the write methods, there is no registration check.
            /// </summary>
            public async System.Threading.Tasks.Task<int> call_addTargetAtSkeletonPosAsync(int arg_1,int arg_2){
                m_client.onOperationStarted.Invoke("addTargetAtSkeletonPos");
                var Result = await m_client.XsmClient.call_operation<int, int, int>(op_key_addTargetAtSkeletonPos, arg_1,arg_2);
                m_client.onOperationEnded.Invoke("addTargetAtSkeletonPos");
                return Result;
            }

            #endregion

            #region Operation getTargetWeights
            string op_key_getTargetWeights;
            /*!< Fetch the weights of all the modified targets in a vector pair of int and doubles.*/ 
            public async System.Threading.Tasks.Task<vector_pair_int_double> call_getTargetWeightsAsync(){
                m_client.onOperationStarted.Invoke("getTargetWeights");
                // Only the result type is given, so the operation is called with no arguments and
                // returns id–weight pairs.
                var Result = await m_client.XsmClient.call_operation<vector_pair_int_double>(op_key_getTargetWeights);
                m_client.onOperationEnded.Invoke("getTargetWeights");
                return Result;
            }

            #endregion

            #region Operation setTargetMode
            string op_key_setTargetMode;
            /*!< Set the control mode for a target based on its identifier.*/ 
            public async System.Threading.Tasks.Task<int> call_setTargetModeAsync(int arg_1,int arg_2){
                m_client.onOperationStarted.Invoke("setTargetMode");
                // The int result comes from two int arguments, passed in order as the target id
                // and the mode value.
                var Result = await m_client.XsmClient.call_operation<int, int, int>(op_key_setTargetMode, arg_1,arg_2);
                m_client.onOperationEnded.Invoke("setTargetMode");
                return Result;
            }

            #endregion

            #region Operation setTargetWeight
            string op_key_setTargetWeight;
            /*!< Set the weight for a target based on its id.*/ 
            public async System.Threading.Tasks.Task<int> call_setTargetWeightAsync(int arg_1,Double arg_2){
                m_client.onOperationStarted.Invoke("setTargetWeight");
                // The type list reads int result, int id, Double weight, matching the two
                // parameters in order.
                var Result = await m_client.XsmClient.call_operation<int, int, Double>(op_key_setTargetWeight, arg_1,arg_2);
                m_client.onOperationEnded.Invoke("setTargetWeight");
                return Result;
            }

            #endregion

            #region Operation getTargetPos
            string op_key_getTargetPos;
            /*!< Fetch the position of the target based on its id.*/ 
            public async System.Threading.Tasks.Task<Displacementd> call_getTargetPosAsync(int arg_1){
                m_client.onOperationStarted.Invoke("getTargetPos");
                // Sends one int and expects a Displacementd back.
                var Result = await m_client.XsmClient.call_operation<Displacementd, int>(op_key_getTargetPos, arg_1);
                m_client.onOperationEnded.Invoke("getTargetPos");
                return Result;
            }

            #endregion

            #region Operation saveTargets
            string op_key_saveTargets;
            /*!< Save the targets to a file on the server.*/ 
            public async System.Threading.Tasks.Task<int> call_saveTargetsAsync(String arg_1,Double arg_2){
                m_client.onOperationStarted.Invoke("saveTargets");
                // Sends a String and a Double in that order and gets an int back.
                var Result = await m_client.XsmClient.call_operation<int, String, Double>(op_key_saveTargets, arg_1,arg_2);
                m_client.onOperationEnded.Invoke("saveTargets");
                return Result;
            }

            #endregion

            #region Operation addTarget
            string op_key_addTarget;
            /*!< Add a target based on its skeleton's Id.*/ 
            public async System.Threading.Tasks.Task<int> call_addTargetAsync(int arg_1,Displacementd arg_2,int arg_3){
                m_client.onOperationStarted.Invoke("addTarget");
                // Three arguments, passed in parameter order as int, Displacementd, int; the
                // result is an int.
                var Result = await m_client.XsmClient.call_operation<int, int, Displacementd, int>(op_key_addTarget, arg_1,arg_2,arg_3);
                m_client.onOperationEnded.Invoke("addTarget");
                return Result;
            }

            #endregion

            #region Operation getAllTargetPos
            string op_key_getAllTargetPos;
            /*!< Fetch all the positions of the modified targets in a vector pair of int and Displacementds.*/ 
            public async System.Threading.Tasks.Task<vector_pair_int_Displacementd> call_getAllTargetPosAsync(){
                m_client.onOperationStarted.Invoke("getAllTargetPos");
                // No arguments; the result pairs target ids with displacements, the same type
                // write_targets sends.
                var Result = await m_client.XsmClient.call_operation<vector_pair_int_Displacementd>(op_key_getAllTargetPos);
                m_client.onOperationEnded.Invoke("getAllTargetPos");
                return Result;
            }

            #endregion

            #region Operation setSkeletonPosAsTargets
            string op_key_setSkeletonPosAsTargets;
            public async System.Threading.Tasks.Task<int> call_setSkeletonPosAsTargetsAsync(){
                m_client.onOperationStarted.Invoke("setSkeletonPosAsTargets");
                // No arguments and an int result, like the operation below.
                var Result = await m_client.XsmClient.call_operation<int>(op_key_setSkeletonPosAsTargets);
                m_client.onOperationEnded.Invoke("setSkeletonPosAsTargets");
                return Result;
            }

            #endregion

            #region Operation setAllTargetPosAtSkeletonPos
            string op_key_setAllTargetPosAtSkeletonPos;
            public async System.Threading.Tasks.Task<int> call_setAllTargetPosAtSkeletonPosAsync(){
                m_client.onOperationStarted.Invoke("setAllTargetPosAtSkeletonPos");
                // No arguments; the name of the operation sent to the callbacks matches the key
                // suffix.
                var Result = await m_client.XsmClient.call_operation<int>(op_key_setAllTargetPosAtSkeletonPos);
                m_client.onOperationEnded.Invoke("setAllTargetPosAtSkeletonPos");
                return Result;
            }

            #endregion

            #region Operation removeTarget
            string op_key_removeTarget;
            /*!< Remove a target based on its identifier.*/ 
            public async System.Threading.Tasks.Task<int> call_removeTargetAsync(int arg_1){
                m_client.onOperationStarted.Invoke("removeTarget");
                // One int argument and an int result.
                var Result = await m_client.XsmClient.call_operation<int, int>(op_key_removeTarget, arg_1);
                m_client.onOperationEnded.Invoke("removeTarget");
                return Result;
            }

            #endregion

            #region Operation loadTargets
            string op_key_loadTargets;
            /*!< Load targets from a file.*/ 
            public async System.Threading.Tasks.Task<bool> call_loadTargetsAsync(String arg_1,Double arg_2){
                m_client.onOperationStarted.Invoke("loadTargets");
                // Unlike the other operations with arguments, the result type is bool; it takes
                // the same String and Double argument types as saveTargets.
                var Result = await m_client.XsmClient.call_operation<bool, String, Double>(op_key_loadTargets, arg_1,arg_2);
                m_client.onOperationEnded.Invoke("loadTargets");
                return Result;
            }

            #endregion

            #region Operation setTargetPosAtSkeletonPos
            string op_key_setTargetPosAtSkeletonPos;
            /*!< Set target displacement as the current skeleton's displacement.*/ 
            public async System.Threading.Tasks.Task<int> call_setTargetPosAtSkeletonPosAsync(int arg_1){
                m_client.onOperationStarted.Invoke("setTargetPosAtSkeletonPos");
                // One int argument, the same shape as removeTarget but on its own key.
                var Result = await m_client.XsmClient.call_operation<int, int>(op_key_setTargetPosAtSkeletonPos, arg_1);
                m_client.onOperationEnded.Invoke("setTargetPosAtSkeletonPos");
                return Result;
            }

            #endregion

            #region Operation setTargetModes
            string op_key_setTargetModes;
            /*!< Set the targets' modes in a bulk operation via a vector pair of int and int.*/ 
            public async System.Threading.Tasks.Task<int> call_setTargetModesAsync(vector_pair_int_int arg_1){
                m_client.onOperationStarted.Invoke("setTargetModes");
                // Sends the whole id–mode pair list in one call and gets an int back.
                var Result = await m_client.XsmClient.call_operation<int, vector_pair_int_int>(op_key_setTargetModes, arg_1);
                m_client.onOperationEnded.Invoke("setTargetModes");
                return Result;
            }

            #endregion

            #region Operation setTargetWeights
            string op_key_setTargetWeights;
            /*!< Set the targets' weights in a bulk operation via a vector pair of int and Doubles.*/ 
            public async System.Threading.Tasks.Task<int> call_setTargetWeightsAsync(vector_pair_int_double arg_1){
                m_client.onOperationStarted.Invoke("setTargetWeights");
                // Sends the whole id–weight pair list in one call, the same pair type
                // getTargetWeights returns.
                var Result = await m_client.XsmClient.call_operation<int, vector_pair_int_double>(op_key_setTargetWeights, arg_1);
                m_client.onOperationEnded.Invoke("setTargetWeights");
                return Result;
            }

            #endregion

            #region Operation getTargetModes
            string op_key_getTargetModes;
            /*!< Fetch the modes of all the targets in a vector pair of int and int.*/ 
            public async System.Threading.Tasks.Task<vector_pair_int_int> call_getTargetModesAsync(){
                m_client.onOperationStarted.Invoke("getTargetModes");
                // No arguments; returns id–mode pairs, the same type setTargetModes takes.
                var Result = await m_client.XsmClient.call_operation<vector_pair_int_int>(op_key_getTargetModes);
                m_client.onOperationEnded.Invoke("getTargetModes");
                return Result;
            }

            #endregion

    }

}//xde.client.human
