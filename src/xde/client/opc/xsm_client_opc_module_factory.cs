/*
 * Defines two client-side components for the OPC plugin and the factories that create them from a
 * type string. Each component writes itself as a map with five keys: component_data, parent,
 * references, sub_components and parameters. size, serialize and deserialize walk that layout in
 * one fixed order, so the byte count from size matches what serialize writes and what deserialize
 * reads back. OPCVariableId stores its links as ids: deserialize fills only the numeric ids, and
 * setup_references must run afterwards to turn them into objects through the client. PluginFactory
 * hands the module factory to the loader, and createComponent maps type strings to constructors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using xde.client.core;
using xde_types;
using xde_types.opc;

namespace xde.client.opc
{
    /// <summary>
    /// Component with five parameters that serializes them and forwards a "connect" operation to
    /// the remote side through the client.
    /// </summary>
    public class OpcClient : IClientComponent
    {
        /// <summary>
        /// Each p_ field is written under the "parameters" map in the order endpoint, period,
        /// verbose, enable_server, server_port, and deserialize overwrites them in that same order.
        /// </summary>
        public string p_endpoint = xde_string.default_value();
        public int p_period = xde_int.default_value();
        public bool p_verbose = xde_bool.default_value();
        public bool p_enable_server = xde_bool.default_value();
        public int p_server_port = xde_int.default_value();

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

        /// <summary>
        /// createComponent in the module factory compares against the same literal, so the two
        /// strings have to change together.
        /// </summary>
        public static string Type
        {
            get
            {
                return "opc/OpcClient";
            }
        }

        public virtual string getType()
        {
            return Type;
        }

        /// <summary>
        /// Replaces the stored component data wholesale; it is the first value written by
        /// serialize.
        /// </summary>
        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;
        protected component_data m_xsm_component_data = xde_component_data.default_value();

        /// <summary>
        /// The operation key is built once from the id. For example, id 7 gives
        /// "xsm.opc.OpcClient.7.operation.connect", and it does not change later because m_id is
        /// only set here.
        /// </summary>
        public OpcClient(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;

            this.op_key_connect = "xsm.opc.OpcClient." + getId() + ".operation.connect";
        }

        /// <summary>
        /// Returns a new empty list on each call, matching the empty "sub_components" map that
        /// serialize writes.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> sub_components = new List<IClientComponent>();
            return sub_components;
        }

        public virtual List<string> getSubComponentsEntities()
        {
            List<string> sub_components_entities = new List<string>();
            return sub_components_entities;
        }

        /// <summary>
        /// Adds up the exact bytes serialize writes, step for step: each header, each key string
        /// and each value. A field added to serialize must be added here at the same position, or
        /// the two counts will differ.
        /// </summary>
        public virtual int size()
        {
            int size = 0;
            // The outer map has five entries: component_data, parent, references, sub_components
            // and parameters.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string elem_name = "component_data";
            size += xde_string.size(ref elem_name);
            size += xde_component_data.size(ref m_xsm_component_data);
            elem_name = "parent";
            size += xde_string.size(ref elem_name);
            // parent, references and sub_components are each an empty map for this component, so
            // only a zero-entry header is counted for each.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            elem_name = "references";
            size += xde_string.size(ref elem_name);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            elem_name = "sub_components";
            size += xde_string.size(ref elem_name);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            elem_name = "parameters";
            size += xde_string.size(ref elem_name);
            // The parameters map holds the five p_ fields counted below.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            elem_name = "endpoint";
            size += xde_string.size(ref elem_name);
            size += xde_string.size(ref p_endpoint);
            elem_name = "period";
            size += xde_string.size(ref elem_name);
            size += xde_int.size(ref p_period);
            elem_name = "verbose";
            size += xde_string.size(ref elem_name);
            size += xde_bool.size(ref p_verbose);
            elem_name = "enable_server";
            size += xde_string.size(ref elem_name);
            size += xde_bool.size(ref p_enable_server);
            elem_name = "server_port";
            size += xde_string.size(ref elem_name);
            size += xde_int.size(ref p_server_port);
            return size;
        }

        /// <summary>
        /// Writes the component into dest starting at offset and returns the number of bytes
        /// written (curr_offset minus offset). Each helper returns its own byte count, so
        /// curr_offset advances by exactly that much. dest needs room for size() bytes from offset.
        /// </summary>
        public virtual int serialize(Byte[] dest, int offset)
        {
            int curr_offset = offset;
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, curr_offset);
            curr_offset += xde_string.serialize(dest, "component_data", curr_offset);
            curr_offset += xde_component_data.serialize(dest, m_xsm_component_data, curr_offset);
            curr_offset += xde_string.serialize(dest, "parent", curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, curr_offset);
            curr_offset += xde_string.serialize(dest, "references", curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, curr_offset);
            curr_offset += xde_string.serialize(dest, "sub_components", curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, curr_offset);
            curr_offset += xde_string.serialize(dest, "parameters", curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, curr_offset);
            curr_offset += xde_string.serialize(dest, "endpoint", curr_offset);
            curr_offset += xde_string.serialize(dest, p_endpoint, curr_offset);
            curr_offset += xde_string.serialize(dest, "period", curr_offset);
            curr_offset += xde_int.serialize(dest, p_period, curr_offset);
            curr_offset += xde_string.serialize(dest, "verbose", curr_offset);
            curr_offset += xde_bool.serialize(dest, p_verbose, curr_offset);
            curr_offset += xde_string.serialize(dest, "enable_server", curr_offset);
            curr_offset += xde_bool.serialize(dest, p_enable_server, curr_offset);
            curr_offset += xde_string.serialize(dest, "server_port", curr_offset);
            curr_offset += xde_int.serialize(dest, p_server_port, curr_offset);
            return curr_offset - offset;
        }

        /// <summary>
        /// Reads values purely by position. Key names go into elem_name and map counts into
        /// map_size, and neither is compared, so the input must follow serialize's order exactly.
        /// Returns the number of bytes consumed.
        /// </summary>
        public virtual int deserialize(Byte[] src, int offset)
        {
            int curr_offset = offset;

            int map_size = 0;
            string elem_name = "";

            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            // These three header reads consume the empty parent, references and sub_components
            // maps; no entries follow them.
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_string.deserialize(src, ref p_endpoint, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_int.deserialize(src, ref p_period, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_bool.deserialize(src, ref p_verbose, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_bool.deserialize(src, ref p_enable_server, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_int.deserialize(src, ref p_server_port, curr_offset);
            return curr_offset - offset;
        }
        
        /// <summary>
        /// Has no references to resolve, so the method is empty.
        /// </summary>
        public virtual void setup_references()
        {
        }

        /// <summary>
        /// Returns 0 and does not touch buffer or offset.
        /// </summary>
        public virtual int update_state(Byte[] buffer, int offset)
        {
            int read_bytes = 0;
            return read_bytes;
        }


        /// <summary>
        /// Set in the constructor and passed as the operation key by call_connectAsync.
        /// </summary>
        private string op_key_connect;

        /// <summary>
        /// Signals onOperationStarted, awaits the remote call keyed by op_key_connect with arg_1,
        /// then signals onOperationEnded and returns the Boolean result. If the awaited call
        /// throws, onOperationEnded is skipped because there is no try/finally.
        /// </summary>
        public async Task<Boolean> call_connectAsync(string arg_1)
        {
            m_client.onOperationStarted("connect");
            Boolean res = await m_client.XsmClient.call_operation<Boolean, string>(op_key_connect, arg_1);
            m_client.onOperationEnded("connect");
            return res;
        }

        /// <summary>
        /// Plain flag, false at construction; nothing in this class reads it.
        /// </summary>
        private bool new_published = false;
        public bool Published { get => new_published; set => new_published = value; }
    }

    /// <summary>
    /// Component that identifies an OPC variable by namespace and id, and links to an OpcClient and
    /// a Variable component by reference.
    /// </summary>
    public class OPCVariableId : IClientComponent
    {
        /// <summary>
        /// Six parameters, serialized in this order. p_type tells NUMERIC from STRING, but both
        /// p_numeric_id and p_string_id are written whatever p_type holds.
        /// </summary>
        public string p_ns_uri = xde_string.default_value();
        public int p_ns_idx = xde_int.default_value();
        public opc_id_type p_type = xde_opc_id_type.default_value();
        public int p_numeric_id = xde_int.default_value();
        public string p_string_id = xde_string.default_value();
        public string p_display_name = xde_string.default_value();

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
            get
            {
                return "opc/OPCVariableId";
            }
        }

        public virtual string getType()
        {
            return Type;
        }

        public void FillComponentData(component_data data)
        {
            m_xsm_component_data = data;
        }

        protected long m_id;
        protected XdeClient m_client;
        protected int m_client_id;
        protected component_data m_xsm_component_data = xde_component_data.default_value();

        /// <summary>
        /// Links start unresolved: object fields are null and the stored ids are -1.
        /// </summary>
        public OPCVariableId(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;

            opc_client = null;
            variable = null;
            m_opc_client_id = -1;
            m_variable_id = -1;
        }

        /// <summary>
        /// opc_client and variable are the resolved objects. m_opc_client_id and m_variable_id hold
        /// the ids read by deserialize until setup_references looks them up. serialize takes the
        /// ids from the objects, not from these fields.
        /// </summary>
        public OpcClient opc_client;
        public long m_opc_client_id;
        public Variable variable;
        public long m_variable_id;

        public virtual List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> sub_components = new List<IClientComponent>();
            return sub_components;
        }

        public virtual List<string> getSubComponentsEntities()
        {
            List<string> sub_components_entities = new List<string>();
            return sub_components_entities;
        }

        public virtual int size()
        {
            int size = 0;
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            string elem_name = "component_data";
            size += xde_string.size(ref elem_name);
            size += xde_component_data.size(ref m_xsm_component_data);
            elem_name = "parent";
            size += xde_string.size(ref elem_name);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            elem_name = "references";
            size += xde_string.size(ref elem_name);
            // The references map has two entries, opc_client and variable, each a key followed by
            // an id.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
            {
                elem_name = "opc_client";
                size += xde_string.size(ref elem_name);
                // A null link is counted as id -1, the same value serialize writes for it, so size
                // and serialize agree.
                long opc_client_ref = opc_client != null ? opc_client.getId() : -1;
                size += xde_ref.size(ref opc_client_ref);
                elem_name = "variable";
                size += xde_string.size(ref elem_name);
                long variable_ref = variable != null ? variable.getId() : -1;
                size += xde_ref.size(ref variable_ref);
            }
            elem_name = "sub_components";
            size += xde_string.size(ref elem_name);
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
            elem_name = "parameters";
            size += xde_string.size(ref elem_name);
            // The parameters map holds six entries, one per p_ field.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(6);
            elem_name = "ns_uri";
            size += xde_string.size(ref elem_name);
            size += xde_string.size(ref p_ns_uri);
            elem_name = "ns_idx";
            size += xde_string.size(ref elem_name);
            size += xde_int.size(ref p_ns_idx);
            elem_name = "type";
            size += xde_string.size(ref elem_name);
            size += xde_opc_id_type.size(ref p_type);
            elem_name = "numeric_id";
            size += xde_string.size(ref elem_name);
            size += xde_int.size(ref p_numeric_id);
            elem_name = "string_id";
            size += xde_string.size(ref elem_name);
            size += xde_string.size(ref p_string_id);
            elem_name = "display_name";
            size += xde_string.size(ref elem_name);
            size += xde_string.size(ref p_display_name);
            return size;
        }

        /// <summary>
        /// Same layout as OpcClient, except that the references map carries two ids and the
        /// parameters map carries six fields.
        /// </summary>
        public virtual int serialize(Byte[] dest, int offset)
        {
            int curr_offset = offset;
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, curr_offset);
            curr_offset += xde_string.serialize(dest, "component_data", curr_offset);
            curr_offset += xde_component_data.serialize(dest, m_xsm_component_data, curr_offset);
            curr_offset += xde_string.serialize(dest, "parent", curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, curr_offset);
            curr_offset += xde_string.serialize(dest, "references", curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, curr_offset);
            {
                curr_offset += xde_string.serialize(dest, "opc_client", curr_offset);
                // The id comes from the live object via getId. An instance that was deserialized
                // but not yet set up still has null objects, so it writes -1 even though
                // m_opc_client_id was read.
                long opc_client_ref = opc_client != null ? opc_client.getId() : -1;
                curr_offset += xde_ref.serialize(dest, opc_client_ref, curr_offset);
                curr_offset += xde_string.serialize(dest, "variable", curr_offset);
                long variable_ref = variable != null ? variable.getId() : -1;
                curr_offset += xde_ref.serialize(dest, variable_ref, curr_offset);
            }
            curr_offset += xde_string.serialize(dest, "sub_components", curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, curr_offset);
            curr_offset += xde_string.serialize(dest, "parameters", curr_offset);
            // The count 6 must match the number of key/value pairs written below and the count
            // used in size.
            curr_offset += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 6, curr_offset);
            curr_offset += xde_string.serialize(dest, "ns_uri", curr_offset);
            curr_offset += xde_string.serialize(dest, p_ns_uri, curr_offset);
            curr_offset += xde_string.serialize(dest, "ns_idx", curr_offset);
            curr_offset += xde_int.serialize(dest, p_ns_idx, curr_offset);
            curr_offset += xde_string.serialize(dest, "type", curr_offset);
            curr_offset += xde_opc_id_type.serialize(dest, p_type, curr_offset);
            curr_offset += xde_string.serialize(dest, "numeric_id", curr_offset);
            curr_offset += xde_int.serialize(dest, p_numeric_id, curr_offset);
            curr_offset += xde_string.serialize(dest, "string_id", curr_offset);
            curr_offset += xde_string.serialize(dest, p_string_id, curr_offset);
            curr_offset += xde_string.serialize(dest, "display_name", curr_offset);
            curr_offset += xde_string.serialize(dest, p_display_name, curr_offset);
            return curr_offset - offset;
        }

        /// <summary>
        /// Mirrors serialize positionally. References land in the id fields only; the object fields
        /// stay as they were until setup_references runs.
        /// </summary>
        public virtual int deserialize(Byte[] src, int offset)
        {
            int curr_offset = offset;

            int map_size = 0;
            string elem_name = "";

            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_component_data.deserialize(src, ref m_xsm_component_data, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            // The two-entry references map: each id follows its key string, whose text is
            // discarded.
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            {
                curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
                curr_offset += xde_ref.deserialize(src, ref m_opc_client_id, curr_offset);
                curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
                curr_offset += xde_ref.deserialize(src, ref m_variable_id, curr_offset);
            }
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, curr_offset, ref map_size);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_string.deserialize(src, ref p_ns_uri, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_int.deserialize(src, ref p_ns_idx, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_opc_id_type.deserialize(src, ref p_type, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_int.deserialize(src, ref p_numeric_id, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_string.deserialize(src, ref p_string_id, curr_offset);
            curr_offset += xde_string.deserialize(src, ref elem_name, curr_offset);
            curr_offset += xde_string.deserialize(src, ref p_display_name, curr_offset);
            return curr_offset - offset;
        }
        /// <summary>
        /// Must run after deserialize, since it reads the ids that deserialize stored. Each lookup
        /// result is cast, so a component of another type under that id throws
        /// InvalidCastException.
        /// </summary>
        public virtual void setup_references()
        {
            opc_client = (OpcClient)m_client.getComponent(m_opc_client_id);
            variable = (Variable)m_client.getComponent(m_variable_id);
        }

        public virtual int update_state(Byte[] buffer, int offset)
        {
            int read_bytes = 0;
            return read_bytes;
        }

        private bool new_published = false;
        public bool Published { get => new_published; set => new_published = value; }
    }


    /// <summary>
    /// Creates components of the two OPC types for the client.
    /// </summary>
    public class opc_uaModuleFactory : IModuleFactory
    {
        /// <summary>
        /// The static constructor runs before the factory is first used, registering the
        /// opc_id_type serializer with the msgpack Registry once per process.
        /// </summary>
        static opc_uaModuleFactory()
        {
            almedor.serialization.msgpack.Registry.Register<opc_id_type>(new xde_opc_id_type());
        }
        /// <summary>
        /// Matches the exact type strings from each class's Type property and returns null for any
        /// other type.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if (type == "opc/OpcClient")
                return new OpcClient(client, id);
            if (type == "opc/OPCVariableId")
                return new OPCVariableId(client, id);
            return null;
        }
    }

    /// <summary>
    /// Exposes the plugin under two different strings: "opc" as the static pluginName and
    /// "opcPlugin" as the instance name.
    /// </summary>
    public class PluginFactory : IPluginFactory
    {
        public static string pluginName
        {
            get
            {
                return "opc";
            }
        }
        public string name
        {
            get
            {
                return "opcPlugin";
            }
        }

        /// <summary>
        /// Appends one new module factory to the list the caller supplies; the list is not cleared.
        /// </summary>
        public void loadFactories(List<IModuleFactory> factories)
        {
            factories.Add(new opc_uaModuleFactory());
        }
    }
}
