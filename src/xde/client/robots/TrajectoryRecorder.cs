/*
 * Client-side mirror of a remote trajectory recorder component, holding its parameters, its robot
 * references and one published duration value. size, serialize and deserialize share one component
 * layout, a five-entry MessagePack map in a fixed order, so the three must stay in step.
 * deserialize stores only robot ids in m_robots_id, and setup_references must run afterward to
 * turn them into Robot objects through the owning client. update_state reads the published
 * duration from a state buffer, and the call_*Async methods send operations to the server under
 * per-instance keys built in the constructor.
 */
using System.Collections.Generic;

using xde.client;
using xde_types;

namespace xde.client.robots
{
    public class TrajectoryRecorder : IClientComponent
    {
        // Output ports accessors

        public bool Published
        {
            // The backing field new_published is held locally only; size, serialize, deserialize
            // and update_state never touch it.
            get {
                return new_published;
            }
            set {
                new_published = value;
            }
        }

        /// <summary>
        /// Copies the duration last read by update_state into the caller's variable; before any
        /// update it holds the xde_double default.
        /// </summary>
        public void read_duration(ref double value) {
            value = m_published_duration;
        }

        /// Params

        public bool p_record_at_startup = xde_bool.default_value();
        public bool p_save_at_stop = xde_bool.default_value();
        public string p_filename = xde_string.default_value();
        public double p_period = xde_double.default_value();

        // References

        public List<Robot > robots;
        /// <summary>
        /// Robot ids filled by deserialize; setup_references resolves them into the robots list,
        /// which size and serialize read.
        /// </summary>
        public List<long> m_robots_id;

        // Additionnal attributes

        protected long m_id;
        /// <summary>
        /// Owning client, used both to resolve robot ids into components and to run remote
        /// operations.
        /// </summary>
        protected XdeClient m_client;
        protected int m_client_id;

        public long getId() { return m_id; }
        public int getClientId() { return m_client_id; }
        public void setClientId(int id) { m_client_id = id; }
        // Operation keys related properties

        private string op_key_reset_recording;
        /// <summary>
        /// Every operation key is fixed once per instance in the constructor from the component id
        /// and never rebuilt.
        /// </summary>
        private string op_key_enable_save_at_stop;
        private string op_key_is_recording;
        private string op_key_save_recording;
        private string op_key_stop_recording;
        private string op_key_set_filename;
        private string op_key_start_recording;
        public static string Type { get { return "robots/TrajectoryRecorder"; } }
        public virtual string getType() { return Type; }
        /// <summary>
        /// Replaces the component data that size and serialize write first; a later deserialize
        /// overwrites it again.
        /// </summary>
        public void FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }


        protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();

	    private bool new_published;

        /// <summary>
        /// Last published duration, refreshed by update_state and exposed through read_duration.
        /// </summary>
        private double m_published_duration = xde_double.default_value();

        /// <summary>
        /// Each operation key is the prefix, the id and the operation name joined by dots; for id 7
        /// the start key is xsm.robots.TrajectoryRecorder.7.operation.start_recording.
        /// </summary>
        public TrajectoryRecorder(XdeClient client, long id) {
            m_client = client;
            m_id = id;            
            // Both lists start empty, so size and serialize write an empty robots array until
            // references are set up.
            robots = new List<Robot >();
            m_robots_id = new List<long>();
            op_key_reset_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.reset_recording";
            op_key_enable_save_at_stop = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.enable_save_at_stop";
            op_key_is_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.is_recording";
            op_key_save_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.save_recording";
            op_key_stop_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.stop_recording";
            op_key_set_filename = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.set_filename";
            op_key_start_recording = "xsm.robots.TrajectoryRecorder." + getId().ToString() + ".operation.start_recording";
        }

        // Subcomponents related functions.

        public virtual List<IClientComponent> getSubComponents() {
            // No subcomponents: a new empty list on every call, which matches the empty
            // sub_components map in the serialized form.
            List<IClientComponent> subComponents = new List<IClientComponent>();

            return subComponents;
        }

        /// <summary>
        /// Also always empty; each call returns a fresh list the caller may modify.
        /// </summary>
        public virtual List<string> getSubComponentsEntities() {
            List<string> subComponentsEntities = new List<string>();

            return subComponentsEntities;
        }

        /// <summary>
        /// Counts the bytes serialize will write, in the same order: a header for five top-level
        /// entries, then each key string followed by its value.
        /// </summary>
        public virtual int size() {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);

            // component_data data;

	        string key_component_data = "component_data";
            size += xde_string.size(ref key_component_data);
	        size += xde_component_data.size(ref m_xsm_component_data);
	        // parent entity;

	        string key_parent = "parent";
	        size += xde_string.size(ref key_parent);
            // parent is always an empty map, so only its zero-entry header is counted.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            // PropertyMap references;

	        
            string key_references = "references";
	        size += xde_string.size(ref key_references);
            // The references map holds a single entry, robots.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
	        string key_robots = "robots";
	        size += xde_string.size(ref key_robots);
	        size += almedor.serialization.msgpack.xsm_headers.headerSize3(robots.Count);
	        for ( int  size_index = 0 ; size_index < robots.Count ; size_index ++ ) {
		        // A null robot still counts as an id of -1, so the array length always equals
		        // robots.Count.
		        long robots_item = robots[size_index] != null ? robots[size_index].getId() : -1;
		        size += xde_ref.size(ref robots_item);
	        }
	        // PropertyMap sub_components;

	        string key_sub_components = "sub_components";
	        size += xde_string.size(ref key_sub_components);
            // sub_components is written as an empty map, matching getSubComponents.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            // PropertyMap parameters;

	        string key_parameters = "parameters";
	        size += xde_string.size(ref key_parameters);
            // Four parameter entries, which must match the four key/value pairs counted below and
            // written by serialize.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
	        string key_record_at_startup = "record_at_startup";
	        size += xde_string.size(ref key_record_at_startup);
	        size += xde_bool.size(ref p_record_at_startup);
	        string key_save_at_stop = "save_at_stop";
	        size += xde_string.size(ref key_save_at_stop);
	        size += xde_bool.size(ref p_save_at_stop);
	        string key_filename = "filename";
	        size += xde_string.size(ref key_filename);
	        size += xde_string.size(ref p_filename);
	        string key_period = "period";
	        size += xde_string.size(ref key_period);
	        size += xde_double.size(ref p_period);
	        return size;
        }

        /// <summary>
        /// Writes the layout that size describes, starting at offset, and returns the number of
        /// bytes written; dest needs room for size() bytes from offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset) {
            // ioffset tracks the absolute write position, which is why the result is ioffset minus
            // offset.
            int ioffset = offset;
            

            ioffset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,5,  ioffset);
            // component_data data;

	        string key_component_data = "component_data";
            ioffset += xde_string.serialize(dest, key_component_data, ioffset);
	        ioffset += xde_component_data.serialize(dest, m_xsm_component_data, ioffset);
	        // parent entity;
	        
            string key_parent = "parent";
            ioffset += xde_string.serialize(dest, key_parent, ioffset);
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,ioffset);
            // PropertyMap references;
	        
            string key_references = "references";
            ioffset += xde_string.serialize(dest, key_references, ioffset);
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,1,ioffset);
	        string key_robots = "robots";
	        ioffset += xde_string.serialize(dest, key_robots, ioffset);
	        int robots_size = robots.Count;
	        ioffset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, robots_size, ioffset);
	        for ( int  robots_index = 0 ; robots_index < robots_size ; robots_index ++ ) {
		        // A null robot is written as reference -1, so its slot in the array is kept.
		        long robots_robots_item = robots[robots_index] != null ? robots[robots_index].getId() : -1 ;
		        ioffset += xde_ref.serialize(dest, robots_robots_item, ioffset);
	        }
	        // PropertyMap sub_components;

	        string key_sub_components = "sub_components";
            ioffset += xde_string.serialize(dest, key_sub_components, ioffset);
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,0,ioffset);
            // PropertyMap parameters;
	        
            string key_parameters = "parameters";
            ioffset += xde_string.serialize(dest, key_parameters, ioffset);
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest,4,ioffset);
	        string key_record_at_startup = "record_at_startup";
	        ioffset += xde_string.serialize(dest, key_record_at_startup, ioffset);
	        ioffset += xde_bool.serialize(dest, p_record_at_startup, ioffset);
	        string key_save_at_stop = "save_at_stop";
	        ioffset += xde_string.serialize(dest, key_save_at_stop, ioffset);
	        ioffset += xde_bool.serialize(dest, p_save_at_stop, ioffset);
	        string key_filename = "filename";
	        ioffset += xde_string.serialize(dest, key_filename, ioffset);
	        ioffset += xde_string.serialize(dest, p_filename, ioffset);
	        string key_period = "period";
	        ioffset += xde_string.serialize(dest, key_period, ioffset);
	        ioffset += xde_double.serialize(dest, p_period, ioffset);
	        return ioffset-offset;
        }

        
        /// <summary>
        /// Reads the layout serialize writes purely by position: map sizes land in decode_map_size
        /// and key strings in throwaway locals without being checked, so entries must arrive in
        /// exactly the serialized order.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset) {
                int ioffset = offset;
	        int decode_map_size = 0;
	        string key = "";

	        ioffset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,ioffset, ref decode_map_size);
            // component_data data;

	        ioffset += xde_string.deserialize(src, ref key, ioffset);
	        ioffset += xde_component_data.deserialize(src,ref m_xsm_component_data, ioffset);
	        // entity parent;

	        ioffset += xde_string.deserialize(src, ref key, ioffset);
            // parent is read as a map header only, matching the empty map that serialize produces.
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,ioffset,ref decode_map_size);
            // PropertyMap references;

	        ioffset += xde_string.deserialize(src, ref key, ioffset);
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,ioffset,ref decode_map_size);
	        string key_robots = "";
	        ioffset += xde_string.deserialize(src, ref key_robots, ioffset);
	        int robots_size = -1;
	        ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, ioffset, ref robots_size);
	        long robots_robots_item = -1;
	        // Raising capacity before Clear reserves room for all ids at once, because List.Clear
	        // keeps the capacity.
	        if ( m_robots_id.Capacity < robots_size ) {
		        m_robots_id.Capacity = robots_size;
	        }
	        // The old ids are dropped here, but robots still holds the previous objects until
	        // setup_references runs.
	        m_robots_id.Clear();
	        for ( int  robots_index = 0 ; robots_index < robots_size ; robots_index ++ ) {
		        // Ids are stored exactly as read, including -1 for a reference that was null when
		        // written.
		        ioffset += xde_ref.deserialize(src, ref robots_robots_item, ioffset);
		        m_robots_id.Add(robots_robots_item);
	        }
	        // PropertyMap sub_components;

	        ioffset += xde_string.deserialize(src, ref key, ioffset);
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,ioffset,ref decode_map_size);
            // PropertyMap parameters;

	        ioffset += xde_string.deserialize(src, ref key, ioffset);
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src,ioffset,ref decode_map_size);
	        string key_record_at_startup = "";
	        ioffset += xde_string.deserialize(src, ref key_record_at_startup, ioffset);
	        ioffset += xde_bool.deserialize(src, ref p_record_at_startup, ioffset);
	        string key_save_at_stop = "";
	        ioffset += xde_string.deserialize(src, ref key_save_at_stop, ioffset);
	        ioffset += xde_bool.deserialize(src, ref p_save_at_stop, ioffset);
	        string key_filename = "";
	        ioffset += xde_string.deserialize(src, ref key_filename, ioffset);
	        ioffset += xde_string.deserialize(src, ref p_filename, ioffset);
	        string key_period = "";
	        ioffset += xde_string.deserialize(src, ref key_period, ioffset);
	        ioffset += xde_double.deserialize(src, ref p_period, ioffset);
	        return ioffset-offset;
        }

        /// <summary>
        /// Clears and refills robots, so calling this twice lists each robot once.
        /// Precondition: deserialize has filled m_robots_id.
        /// </summary>
        public virtual void setup_references()  {            
            {
                // Setup for robots
                robots.Clear();
                for (int i = 0; i < m_robots_id.Count; ++i) {
                    // The explicit cast throws InvalidCastException if the component is not a
                    // Robot, while a null result is added as null.
                    robots.Add((Robot)m_client.getComponent(m_robots_id[i]));
                }
            }
        }

        /// <summary>
        /// Reads the state block as an array header followed by the duration double. Unlike
        /// serialize, ioffset here is relative to offset, so it is already the byte count to
        /// return.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)  {
             int ioffset = 0;
             int read_array_size = 0;
             { // published_duration 
                 
                 ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + ioffset, ref read_array_size);
                 ioffset += xde_double.deserialize(buffer, ref m_published_duration, offset + ioffset);
                 
             }
             return ioffset;
        }

        /// <summary>
        /// Each call_*Async method wraps the remote call in onOperationStarted and onOperationEnded
        /// on the client; if the awaited call throws, onOperationEnded is not reached and the
        /// exception passes to the awaiting caller.
        /// </summary>
        public async System.Threading.Tasks.Task<int> call_reset_recordingAsync()
        {
            m_client.onOperationStarted("reset_recording");
            int return_value = await m_client.XsmClient.call_operation<int>(this.op_key_reset_recording);
            m_client.onOperationEnded("reset_recording");
            return return_value;
        }

        /// <summary>
        /// arg_1 is sent as the operation's single argument, and the int result is returned
        /// unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task<int> call_enable_save_at_stopAsync(bool arg_1)
        {
            m_client.onOperationStarted("enable_save_at_stop");
            int return_value = await m_client.XsmClient.call_operation<int, bool>(this.op_key_enable_save_at_stop, arg_1);
            m_client.onOperationEnded("enable_save_at_stop");
            return return_value;
        }

        /// <summary>
        /// Same pattern as above, but it returns the server's bool answer.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> call_is_recordingAsync()
        {
            m_client.onOperationStarted("is_recording");
            bool return_value = await m_client.XsmClient.call_operation<bool>(this.op_key_is_recording);
            m_client.onOperationEnded("is_recording");
            return return_value;
        }

        /// <summary>
        /// The string argument goes to the server as given; nothing here checks it for null or
        /// emptiness.
        /// </summary>
        public async System.Threading.Tasks.Task<int> call_save_recordingAsync(string arg_1)
        {
            m_client.onOperationStarted("save_recording");
            int return_value = await m_client.XsmClient.call_operation<int, string>(this.op_key_save_recording, arg_1);
            m_client.onOperationEnded("save_recording");
            return return_value;
        }

        public async System.Threading.Tasks.Task<int> call_stop_recordingAsync()
        {
            m_client.onOperationStarted("stop_recording");
            int return_value = await m_client.XsmClient.call_operation<int>(this.op_key_stop_recording);
            m_client.onOperationEnded("stop_recording");
            return return_value;
        }

        /// <summary>
        /// Sends the filename as a remote operation; p_filename is not updated locally by this
        /// call.
        /// </summary>
        public async System.Threading.Tasks.Task<int> call_set_filenameAsync(string arg_1)
        {
            m_client.onOperationStarted("set_filename");
            int return_value = await m_client.XsmClient.call_operation<int, string>(this.op_key_set_filename, arg_1);
            m_client.onOperationEnded("set_filename");
            return return_value;
        }

        public async System.Threading.Tasks.Task<int> call_start_recordingAsync()
        {
            m_client.onOperationStarted("start_recording");
            int return_value = await m_client.XsmClient.call_operation<int>(this.op_key_start_recording);
            m_client.onOperationEnded("start_recording");
            return return_value;
        }
    }
}
