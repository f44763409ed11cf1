/*
 * Keeps a client-side copy of one remote scene's settings in public fields and moves them through
 * a fixed binary layout. size() measures, serialize() writes and deserialize() reads the same
 * outer map: component_data, three empty maps, then the thirty parameter pairs in one fixed order.
 * The constructor builds every subscription and operation key from the scene id, and those keys
 * are the only link this object has to its remote counterpart. write_lmd_max pushes values through
 * the owning client's XsmClient and skips repeats. The call_…Async methods wrap remote operations
 * between start and end notifications on that same client.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using almedor;
using xde_types;
using xde_types.core;
using xde.unity.math;

namespace xde.client.core
{
    /// <summary>
    /// Client-side mirror of the remote scene settings. State is a five-entry map with thirty
    /// parameters. The class can also push LMDmax updates and call scene operations asynchronously.
    /// </summary>
    public class Scene : IClientComponent
    {
        /// <summary>
        /// Each parameter starts at its wire type's default_value(). The order of these
        /// declarations does not matter, but the order of the pairs inside size, serialize and
        /// deserialize does.
        /// </summary>
        public string p_name = xde_string.default_value();
        public gvm_direct_solver p_direct_solver_flag = xde_gvm_direct_solver.default_value();
        public double p_timestep = xde_double.default_value();
        public Vector3d p_vertical_direction_up = xde_vector3d.default_value();
        public Quaterniond p_earth_rotation = xde_quaterniond.default_value();
        public Vector3d p_first_horizontal_direction = xde_vector3d.default_value();
        public Vector3d p_second_horizontal_direction = xde_vector3d.default_value();
        public bool p_frames_are_left_handed = xde_bool.default_value();
        public collision_solver p_CollisionEngine = xde_collision_solver.default_value();
        /// <summary>
        /// This serialized parameter and the value pushed by write_lmd_max are separate.
        /// write_lmd_max never assigns p_LMDmax, so the field keeps whatever deserialize or a
        /// caller last put in it.
        /// </summary>
        public double p_LMDmax = xde_double.default_value();
        public double p_angle_tolerance = xde_double.default_value();
        public double p_voxel_size = xde_double.default_value();
        public double p_fdvr_factor = xde_double.default_value();
        public bool p_embedded = xde_bool.default_value();
        public bool p_contact_monitoring = xde_bool.default_value();
        public double p_uc_relaxation_factor = xde_double.default_value();
        public limiter_mode p_limiter_mode = xde_limiter_mode.default_value();
        public contact_restitution_mode p_contact_restitution_mode = xde_contact_restitution_mode.default_value();
        public double p_contact_penalty_stiffness = xde_double.default_value();
        /// <summary>
        /// The minimum and maximum iteration counts are carried as two independent ints. They are
        /// encoded with xde_int and copied as given.
        /// </summary>
        public int p_gauss_seidel_min_iter = xde_int.default_value();
        public int p_gauss_seidel_max_iter = xde_int.default_value();
        public double p_gauss_seidel_tolerance = xde_double.default_value();
        public string p_persistence_subfolder = xde_string.default_value();
        /// <summary>
        /// Unlike the other parameters, gravity starts at standard gravity, 9.80665, instead of the
        /// type default. Deserialize overwrites it.
        /// </summary>
        public double p_gravity = 9.80665;
        public bool p_use_velocity_monitoring = xde_bool.default_value();
        /// <summary>
        /// The two velocity thresholds are floats, unlike the other numeric parameters, which are
        /// doubles. They are encoded with xde_float and round-trip at single precision.
        /// </summary>
        public float p_linear_velocity_threshold = xde_float.default_value();
        public float p_angular_velocity_threshold = xde_float.default_value();
        public bool p_enable_temporal_coherency = xde_bool.default_value();
        /// <summary>
        /// This field has no explicit initializer, so it starts as the bool default, false.
        /// </summary>
        public bool p_autosleep;
        /// <summary>
        /// This is the last parameter in the wire order. It is the final pair measured, written and
        /// read by the three serialization methods.
        /// </summary>
        public double p_auto_sleep_threshold = xde_double.default_value();

        /// <summary>
        /// Returns the id fixed by the constructor. No member changes m_id afterwards, so the keys
        /// built from it stay in step with this value.
        /// </summary>
        public long getId()
        {
            return m_id;
        }
        /// <summary>
        /// The client id is separate from m_id. It is set later through setClientId and does not
        /// appear in any key or in the serialized bytes.
        /// </summary>
        public int getClientId()
        {
            return m_client_id;
        }
        /// <summary>
        /// Overwrites the client id with no check. Nothing else in this class reads it.
        /// </summary>
        public void setClientId(int id)
        {
            m_client_id = id;
        }

        /// <summary>
        /// This type string is the key the component is known by. Changing it breaks the match with
        /// the server-side component.
        /// </summary>
        public static string Type { get { return "core/Scene"; } }

        /// <summary>
        /// Virtual so a subclass can report another type string. The static Type property would
        /// still return "core/Scene".
        /// </summary>
        public virtual string getType()
        {
            return Type;
        }

        /// <summary>
        /// Keeps the given value in m_xsm_component_data. serialize writes it as the first outer
        /// entry, and a later deserialize replaces it.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        
        /// <summary>
        /// Starts at the type default, so size and serialize have a value to encode before
        /// FillComponentData or deserialize runs.
        /// </summary>
        protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();
        /// <summary>
        /// Stores the owning client and the scene id. Both are used later by write_lmd_max and the
        /// operation wrappers, and neither has a setter.
        /// </summary>
        public Scene(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            // All keys are built once from the id given here. The subscription key and the
            // operation keys share the same prefix, with a subscribe or operation part after the
            // id.
            subscription_key_lmd_max = "xsm.core.Scene." + m_id.ToString() + ".subscribe.lmd_max";
            // For an id of 42, this key becomes "xsm.core.Scene.42.operation.setPhysicalTimeStep".
            // getId() returns m_id unchanged, so it gives the same text as the m_id.ToString()
            // used above.
            op_key_setPhysicalTimeStep = "xsm.core.Scene." + getId().ToString() + ".operation.setPhysicalTimeStep";
            op_key_add = "xsm.core.Scene." + getId().ToString() + ".operation.add";
            op_key_add_contact_material = "xsm.core.Scene." + getId().ToString() + ".operation.add_contact_material";
            op_key_add_contact_law = "xsm.core.Scene." + getId().ToString() + ".operation.add_contact_law";
            op_key_getEarthFrame = "xsm.core.Scene." + getId().ToString() + ".operation.getEarthFrame";
            op_key_getLMDThreshold = "xsm.core.Scene." + getId().ToString() + ".operation.getLMDThreshold";
        }


        /// <summary>
        /// Returns a new empty list on each call, which matches the empty sub_components map that
        /// serialize writes. Adding to the returned list has no effect on the scene.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents()
        {
            return new List<IClientComponent>();
        }
        /// <summary>
        /// Like getSubComponents, this returns a fresh empty list on every call.
        /// </summary>
        public virtual List<string> getSubComponentsEntities()
        {
            return new List<string>();
        }

        /// <summary>
        /// This must count exactly the bytes that serialize writes, in the same order. Callers can
        /// size the buffer from it, so a parameter added to only one of size, serialize or
        /// deserialize corrupts the stream.
        /// </summary>
        public virtual int size()
        {
            // Starts at zero rather than at an offset, because this method returns a pure byte
            // count.
            int size = 0;
            // The outer map has five entries: component_data, parent, references, sub_components
            // and parameters.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string str_size;
            str_size = "component_data";
            // Each entry costs its key string plus its encoded value. The component_data part
            // depends on the current m_xsm_component_data.
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_component_data.size(ref m_xsm_component_data);
            str_size = "parent";
            // Parent is encoded as a map header with a count of zero, so it adds only its key plus
            // that header.
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            str_size = "references";
            // A scene has no references, so this is an empty map, unlike components that point at
            // a body.
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            str_size = "sub_components";
            // Sub-components are likewise an empty map. This agrees with getSubComponents
            // returning nothing.
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            str_size = "parameters";
            // This count of 30 must equal the number of parameter entries that follow. Adding or
            // removing a parameter means changing it here and in serialize.
            size += xde_types.xde_string.size(ref str_size) + almedor.serialization.msgpack.xsm_headers.headerSize3(30);
            str_size = "name";
            // A string's encoded size depends on its length, so this total changes whenever p_name
            // or p_persistence_subfolder changes. Recompute it just before calling serialize.
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_string.size(ref p_name);
            str_size = "direct_solver_flag";
            size += xde_types.xde_string.size(ref str_size) + xde_types.core.xde_gvm_direct_solver.size(ref p_direct_solver_flag);
            str_size = "timestep";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_timestep);
            str_size = "vertical_direction_up";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_vector3d.size(ref p_vertical_direction_up);
            str_size = "earth_rotation";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_quaterniond.size(ref p_earth_rotation);
            str_size = "first_horizontal_direction";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_vector3d.size(ref p_first_horizontal_direction);
            str_size = "second_horizontal_direction";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_vector3d.size(ref p_second_horizontal_direction);
            str_size = "frames_are_left_handed";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_bool.size(ref p_frames_are_left_handed);
            str_size = "CollisionEngine";
            size += xde_types.xde_string.size(ref str_size) + xde_types.core.xde_collision_solver.size(ref p_CollisionEngine);
            str_size = "LMDmax";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_LMDmax);
            str_size = "angle_tolerance";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_angle_tolerance);
            str_size = "voxel_size";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_voxel_size);
            str_size = "fdvr_factor";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_fdvr_factor);
            str_size = "embedded";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_bool.size(ref p_embedded);
            str_size = "contact_monitoring";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_bool.size(ref p_contact_monitoring);
            str_size = "uc_relaxation_factor";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_uc_relaxation_factor);
            str_size = "limiter_mode";
            size += xde_types.xde_string.size(ref str_size) + xde_types.core.xde_limiter_mode.size(ref p_limiter_mode);
            str_size = "contact_restitution_mode";
            size += xde_types.xde_string.size(ref str_size) + xde_types.core.xde_contact_restitution_mode.size(ref p_contact_restitution_mode);
            str_size = "contact_penalty_stiffness";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_contact_penalty_stiffness);
            str_size = "gauss_seidel_min_iter";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_int.size(ref p_gauss_seidel_min_iter);
            str_size = "gauss_seidel_max_iter";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_int.size(ref p_gauss_seidel_max_iter);
            str_size = "gauss_seidel_tolerance";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_gauss_seidel_tolerance);
            str_size = "persistence_subfolder";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_string.size(ref p_persistence_subfolder);
            str_size = "gravity";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_gravity);
            str_size = "use_velocity_monitoring";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_bool.size(ref p_use_velocity_monitoring);
            str_size = "linear_velocity_threshold";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_float.size(ref p_linear_velocity_threshold);
            str_size = "angular_velocity_threshold";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_float.size(ref p_angular_velocity_threshold);
            str_size = "enable_temporal_coherency";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_bool.size(ref p_enable_temporal_coherency);
            str_size = "autosleep";
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_bool.size(ref p_autosleep);
            str_size = "auto_sleep_threshold";
            // A new parameter has to be added at the same position here, in serialize and in
            // deserialize, and the count of 30 must be raised in both header calls.
            size += xde_types.xde_string.size(ref str_size) + xde_types.xde_double.size(ref p_auto_sleep_threshold);
            return size;
        }
        /// <summary>
        /// This writes at dest from offset and returns the number of bytes written. The caller must
        /// provide at least size() bytes after offset.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset)
        {
            // The variable size holds the absolute write position, starting at offset. Each helper
            // returns the bytes it wrote, and that number is added to move past them.
            int size = offset;
            // The count of 5 must match the five key and value pairs that follow, and the 5 in
            // size().
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, size);
            size += xde_types.xde_string.serialize(dest, "component_data", size);
            size += xde_types.xde_component_data.serialize(dest, m_xsm_component_data, size);
            size += xde_types.xde_string.serialize(dest, "parent", size);
            // Only a zero-count header is written for parent. deserialize reads back just the
            // header at this point.
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size);
            size += xde_types.xde_string.serialize(dest, "references", size);
            // References are written as an empty map, the same way as parent.
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size);
            size += xde_types.xde_string.serialize(dest, "sub_components", size);
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, size);
            size += xde_types.xde_string.serialize(dest, "parameters", size);
            // The header count has to agree with the thirty key and value pairs below and with the
            // 30 in size().
            size += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 30, size);
            // Each parameter is written as its key string followed by its value, in the same order
            // that size() measured them.
            size += xde_types.xde_string.serialize(dest, "name", size);
            size += xde_types.xde_string.serialize(dest, p_name, size);
            size += xde_types.xde_string.serialize(dest, "direct_solver_flag", size);
            size += xde_types.core.xde_gvm_direct_solver.serialize(dest, p_direct_solver_flag, size);
            size += xde_types.xde_string.serialize(dest, "timestep", size);
            size += xde_types.xde_double.serialize(dest, p_timestep, size);
            size += xde_types.xde_string.serialize(dest, "vertical_direction_up", size);
            size += xde_types.xde_vector3d.serialize(dest, p_vertical_direction_up, size);
            size += xde_types.xde_string.serialize(dest, "earth_rotation", size);
            size += xde_types.xde_quaterniond.serialize(dest, p_earth_rotation, size);
            size += xde_types.xde_string.serialize(dest, "first_horizontal_direction", size);
            size += xde_types.xde_vector3d.serialize(dest, p_first_horizontal_direction, size);
            size += xde_types.xde_string.serialize(dest, "second_horizontal_direction", size);
            size += xde_types.xde_vector3d.serialize(dest, p_second_horizontal_direction, size);
            size += xde_types.xde_string.serialize(dest, "frames_are_left_handed", size);
            size += xde_types.xde_bool.serialize(dest, p_frames_are_left_handed, size);
            size += xde_types.xde_string.serialize(dest, "CollisionEngine", size);
            size += xde_types.core.xde_collision_solver.serialize(dest, p_CollisionEngine, size);
            size += xde_types.xde_string.serialize(dest, "LMDmax", size);
            size += xde_types.xde_double.serialize(dest, p_LMDmax, size);
            size += xde_types.xde_string.serialize(dest, "angle_tolerance", size);
            size += xde_types.xde_double.serialize(dest, p_angle_tolerance, size);
            size += xde_types.xde_string.serialize(dest, "voxel_size", size);
            size += xde_types.xde_double.serialize(dest, p_voxel_size, size);
            size += xde_types.xde_string.serialize(dest, "fdvr_factor", size);
            size += xde_types.xde_double.serialize(dest, p_fdvr_factor, size);
            size += xde_types.xde_string.serialize(dest, "embedded", size);
            size += xde_types.xde_bool.serialize(dest, p_embedded, size);
            size += xde_types.xde_string.serialize(dest, "contact_monitoring", size);
            size += xde_types.xde_bool.serialize(dest, p_contact_monitoring, size);
            size += xde_types.xde_string.serialize(dest, "uc_relaxation_factor", size);
            size += xde_types.xde_double.serialize(dest, p_uc_relaxation_factor, size);
            size += xde_types.xde_string.serialize(dest, "limiter_mode", size);
            size += xde_types.core.xde_limiter_mode.serialize(dest, p_limiter_mode, size);
            size += xde_types.xde_string.serialize(dest, "contact_restitution_mode", size);
            size += xde_types.core.xde_contact_restitution_mode.serialize(dest, p_contact_restitution_mode, size);
            size += xde_types.xde_string.serialize(dest, "contact_penalty_stiffness", size);
            size += xde_types.xde_double.serialize(dest, p_contact_penalty_stiffness, size);
            size += xde_types.xde_string.serialize(dest, "gauss_seidel_min_iter", size);
            size += xde_types.xde_int.serialize(dest, p_gauss_seidel_min_iter, size);
            size += xde_types.xde_string.serialize(dest, "gauss_seidel_max_iter", size);
            size += xde_types.xde_int.serialize(dest, p_gauss_seidel_max_iter, size);
            size += xde_types.xde_string.serialize(dest, "gauss_seidel_tolerance", size);
            size += xde_types.xde_double.serialize(dest, p_gauss_seidel_tolerance, size);
            size += xde_types.xde_string.serialize(dest, "persistence_subfolder", size);
            size += xde_types.xde_string.serialize(dest, p_persistence_subfolder, size);
            size += xde_types.xde_string.serialize(dest, "gravity", size);
            size += xde_types.xde_double.serialize(dest, p_gravity, size);
            size += xde_types.xde_string.serialize(dest, "use_velocity_monitoring", size);
            size += xde_types.xde_bool.serialize(dest, p_use_velocity_monitoring, size);
            size += xde_types.xde_string.serialize(dest, "linear_velocity_threshold", size);
            size += xde_types.xde_float.serialize(dest, p_linear_velocity_threshold, size);
            size += xde_types.xde_string.serialize(dest, "angular_velocity_threshold", size);
            size += xde_types.xde_float.serialize(dest, p_angular_velocity_threshold, size);
            size += xde_types.xde_string.serialize(dest, "enable_temporal_coherency", size);
            size += xde_types.xde_bool.serialize(dest, p_enable_temporal_coherency, size);
            size += xde_types.xde_string.serialize(dest, "autosleep", size);
            size += xde_types.xde_bool.serialize(dest, p_autosleep, size);
            size += xde_types.xde_string.serialize(dest, "auto_sleep_threshold", size);
            size += xde_types.xde_double.serialize(dest, p_auto_sleep_threshold, size);
            // Returns the byte count rather than the end position. For offset 10 and a 400-byte
            // encoding, the position ends at 410 and the method returns 400.
            return size - offset;
        }
        /// <summary>
        /// Entries are read strictly in the order serialize writes them. Key strings go into a
        /// scratch variable and are never compared, and header counts are never checked, so a
        /// sender with a different parameter order or count puts values into the wrong fields.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset)
        {
            // The variable size is the read cursor. Each deserialize helper returns the bytes it
            // consumed, which moves the cursor forward.
            int size = offset;
            // This receives each header's count. Every later header read overwrites it, and the
            // value is never used.
            int size_map = 0;
            // A scratch string that receives every key. Its contents are thrown away before the
            // next read.
            string str_size = "";
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // Replaces whatever FillComponentData stored with the component data found in the
            // stream.
            size += xde_types.xde_component_data.deserialize(src, ref m_xsm_component_data, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // Only the parent map's header is consumed. The stream must hold an empty map here for
            // the following reads to line up.
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // The sub_components header is consumed the same way, with no entries read after it.
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // This is the parameters header. The thirty key and value pairs are read right after
            // it, whatever count it holds.
            size += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, size, ref size_map);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // The two string parameters replace the current field values outright with whatever
            // the stream holds.
            size += xde_types.xde_string.deserialize(src, ref p_name, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // Enum-typed parameters are decoded by their own xde_types.core helpers, which match
            // the helpers used in size and serialize.
            size += xde_types.core.xde_gvm_direct_solver.deserialize(src, ref p_direct_solver_flag, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_timestep, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_vector3d.deserialize(src, ref p_vertical_direction_up, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_quaterniond.deserialize(src, ref p_earth_rotation, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_vector3d.deserialize(src, ref p_first_horizontal_direction, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_vector3d.deserialize(src, ref p_second_horizontal_direction, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_bool.deserialize(src, ref p_frames_are_left_handed, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.core.xde_collision_solver.deserialize(src, ref p_CollisionEngine, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // This overwrites p_LMDmax only. The cache that write_lmd_max compares against is left
            // unchanged.
            size += xde_types.xde_double.deserialize(src, ref p_LMDmax, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_angle_tolerance, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_voxel_size, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_fdvr_factor, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_bool.deserialize(src, ref p_embedded, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_bool.deserialize(src, ref p_contact_monitoring, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_uc_relaxation_factor, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.core.xde_limiter_mode.deserialize(src, ref p_limiter_mode, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.core.xde_contact_restitution_mode.deserialize(src, ref p_contact_restitution_mode, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_contact_penalty_stiffness, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_int.deserialize(src, ref p_gauss_seidel_min_iter, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_int.deserialize(src, ref p_gauss_seidel_max_iter, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_gauss_seidel_tolerance, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_string.deserialize(src, ref p_persistence_subfolder, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            // Gravity is overwritten here, so its 9.80665 starting value only lasts while nothing
            // has been deserialized.
            size += xde_types.xde_double.deserialize(src, ref p_gravity, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_bool.deserialize(src, ref p_use_velocity_monitoring, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_float.deserialize(src, ref p_linear_velocity_threshold, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_float.deserialize(src, ref p_angular_velocity_threshold, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_bool.deserialize(src, ref p_enable_temporal_coherency, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_bool.deserialize(src, ref p_autosleep, size);
            size += xde_types.xde_string.deserialize(src, ref str_size, size);
            size += xde_types.xde_double.deserialize(src, ref p_auto_sleep_threshold, size);
            // Returns the bytes consumed. For a stream written by serialize from the same layout,
            // this equals what serialize returned.
            return size - offset;
        }
        /// <summary>
        /// There is nothing to resolve, because a scene holds no references.
        /// </summary>
        public virtual void setup_references()
        {
        }

        /// <summary>
        /// The scene reads no live state, so it consumes zero bytes.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            // A caller that advances its offset by this result leaves the offset unchanged for
            // this component.
            return 0;
        }

        /// <summary>
        /// Backs the Published property. No other member of this class reads or writes it.
        /// </summary>
        bool new_published;
        public bool Published { get { return new_published; } set { new_published = value; } }

        /// <summary>
        /// write_lmd_max and every operation wrapper dereference this client.
        /// </summary>
        protected XdeClient m_client;
        protected long m_id;
        protected int m_client_id;
        /// <summary>
        /// Built once in the constructor. write_lmd_max sends under this key.
        /// </summary>
        string subscription_key_lmd_max;

        /// <summary>
        /// Makes the first accepted call send, even when the value equals the starting cache of the
        /// double default.
        /// </summary>
        bool lmd_max_first_write = true;
        /// <summary>
        /// Holds the decoded copy of the last value sent. Before any send, it holds the double
        /// default.
        /// </summary>
        double previous_value_lmd_max = xde_double.default_value();
        /// <summary>
        /// A scratch buffer reused by every call. It is replaced by a larger one only when the
        /// encoded double needs more than its current length, and it never shrinks.
        /// </summary>
        byte[] clone_lmd_max = new byte[255];
        /// <summary>
        /// This sends LMDmax only when it differs from the last value sent, on the first call, or
        /// when force is set. Calls made before the client has registered its components are
        /// dropped and do not count as the first write.
        /// </summary>
        public void write_lmd_max(double value, bool force = false)
        {
            // Returning here leaves the first-write flag and the cache untouched, so the next call
            // after registration is still treated as the first.
            if (!m_client.ComponentsRegistered)
                return;
            // For example, with 0.5 first, the flag sends it. A second 0.5 is equal and not
            // forced, so it is skipped. A later 0.6 differs and is sent.
            if (force || value != previous_value_lmd_max || lmd_max_first_write)
            {
                // The flag is cleared before sending, so a send that throws still counts as the
                // first write.
                lmd_max_first_write = false;
                // Measures the encoded size of the value so the scratch buffer can be checked
                // before writing into it.
                int size = xde_double.size(ref value);
                if (clone_lmd_max.Length < size)
                    clone_lmd_max = new byte[size];
                // The cached value is taken from a round-trip through the wire encoding, so the
                // next comparison is made against what was actually encoded.
                xde_double.serialize(clone_lmd_max, value, 0);
                xde_double.deserialize(clone_lmd_max, ref previous_value_lmd_max, 0);
                // The original value is sent, not the round-tripped copy kept for comparison.
                m_client.XsmClient.send_subscribe(subscription_key_lmd_max, value);
            }
        }

        /// <summary>
        /// These operation keys are filled by the constructor. Each wrapper below passes its own
        /// key to call_operation.
        /// </summary>
        string op_key_setPhysicalTimeStep;
        string op_key_add;
        string op_key_add_contact_material;
        string op_key_add_contact_law;
        string op_key_getEarthFrame;
        string op_key_getLMDThreshold;
    

        /// <summary>
        /// Each operation wrapper reports a start, awaits the remote call, then reports the end. If
        /// the call throws, onOperationEnded is skipped, so anything that counts started operations
        /// stays unbalanced.
        /// </summary>
        public async Task<bool> call_setPhysicalTimeStepAsync(double arg_1)
        {
            m_client.onOperationStarted("setPhysicalTimeStep");
            // The first type argument of call_operation is the result type, here bool. The second
            // is the argument type, here double.
            bool retval = await m_client.XsmClient.call_operation<bool, double>(op_key_setPhysicalTimeStep, arg_1);
            m_client.onOperationEnded("setPhysicalTimeStep");
            return retval;
        }
        /// <summary>
        /// The operation name passed to the start and end callbacks must match the suffix of the
        /// operation key for these reports to line up.
        /// </summary>
        public async Task<double> call_addAsync(double arg_1, double arg_2)
        {
            m_client.onOperationStarted("add");
            // With two arguments, the type list is the result type followed by one type per
            // argument, all of them double here.
            double retval = await m_client.XsmClient.call_operation<double, double, double>(op_key_add, arg_1, arg_2);
            m_client.onOperationEnded("add");
            return retval;
        }
        public async Task<bool> call_add_contact_materialAsync(string arg_1)
        {
            m_client.onOperationStarted("add_contact_material");
            // The contact material is passed as a single string argument, and the result comes
            // back as a bool.
            bool retval = await m_client.XsmClient.call_operation<bool, string>(op_key_add_contact_material, arg_1);
            m_client.onOperationEnded("add_contact_material");
            return retval;
        }
        public async Task<bool> call_add_contact_lawAsync(contact_law arg_1)
        {
            m_client.onOperationStarted("add_contact_law");
            // Passes the contact_law value as the one argument and returns the bool the remote
            // side gives back.
            bool retval = await m_client.XsmClient.call_operation<bool, contact_law>(op_key_add_contact_law, arg_1);
            m_client.onOperationEnded("add_contact_law");
            return retval;
        }
        public async Task<Displacementd> call_getEarthFrameAsync()
        {
            m_client.onOperationStarted("getEarthFrame");
            // With no arguments, only the result type is given. The remote side returns a
            // Displacementd.
            Displacementd retval = await m_client.XsmClient.call_operation<Displacementd>(op_key_getEarthFrame);
            m_client.onOperationEnded("getEarthFrame");
            return retval;
        }
        public async Task<double> call_getLMDThresholdAsync()
        {
            m_client.onOperationStarted("getLMDThreshold");
            // Also takes no arguments and returns the remote double directly. It does not update
            // p_LMDmax or the write_lmd_max cache.
            double retval = await m_client.XsmClient.call_operation<double>(op_key_getLMDThreshold);
            m_client.onOperationEnded("getLMDThreshold");
            return retval;
        }
    }

}
