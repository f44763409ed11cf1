/*
 * Client-side proxies for two collision query components, plus a factory that turns a type string
 * into a new proxy. Each proxy keeps its id, two parameters and one reference to another
 * component. Its size, serialize and deserialize methods walk the same five-entry map in the same
 * fixed order. deserialize stores only the referenced component's id, and setup_references later
 * resolves that id through the client into an object. The factory's static constructor registers
 * one serializer object per collision value type in Registry before any factory member is used.
 */
using System;
using System.Collections.Generic;

using xde;
using xde.client;
using almedor.serialization.msgpack;
using xde_types.core;
using xde_types;
using System.Threading.Tasks;

namespace xde.client.core
{
    /// <summary>
    /// Proxy whose parameters are a layer id and a query type, with a single reference to a
    /// CollisionLayerMatrix.
    /// </summary>
    public class IntersectQueryType : IClientComponent        {
        /// <summary>
        /// Stays null until setup_references resolves it. While it is null, size and serialize
        /// write -1 in place of an id.
        /// </summary>
        public CollisionLayerMatrix layer_matrix;

        protected long                 m_id;
        protected XdeClient            m_client;
        protected int                  m_client_id;

        public long                    getId() => m_id;
        public int                     getClientId() { return m_client_id; }
        public void                    setClientId(int id) { m_client_id = id; }
        public static                  string Type { get { return "core/IntersectQueryType"; } }
        public virtual string          getType() { return Type; }

        /// <summary>
        /// Built once in the constructor from the id. m_id is assigned only there, so the key stays
        /// valid for the object's lifetime.
        /// </summary>
        private string op_key_setQueryType;

        /// <summary>
        /// Backing field for Published. Nothing in this class sets it except the property setter.
        /// </summary>
        private bool                   new_published = false;
        public void                    FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// Parameters written under the "parameters" map. layer_id is written before query_type,
        /// and deserialize relies on that order.
        /// </summary>
        public int                   p_layer_id = xde_int.default_value();
        public xde_types.core.intersect_query_type      p_query_type = xde_intersect_query_type.default_value();
        /// <summary>
        /// Holds the id read by deserialize until setup_references turns it into layer_matrix. The
        /// default of -1 matches the value serialize writes for a null reference.
        /// </summary>
        public long                  m_layer_matrix_id = -1;

        protected xde_types.component_data   m_xsm_component_data = xde_component_data.default_value();

        public IntersectQueryType(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            layer_matrix = null ;
            // For id 42 this gives "xsm.core.IntersectQueryType.42.operation.setQueryType". The id
            // segment keeps keys distinct between instances of this type.
            op_key_setQueryType = "xsm." + "core" + "." + "IntersectQueryType" + "." + getId().ToString() + ".operation.setQueryType";
        }
        /// <summary>
        /// Returns a fresh empty list on each call, so callers may modify it without affecting this
        /// component.
        /// </summary>
        public virtual List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> b = new List<IClientComponent>();
            return b;
        }
        public virtual List<string> getSubComponentsEntities()
        {
            List <string> b = new List<string>();
            return b;
        }
        /// <summary>
        /// Adds up the exact byte count that serialize writes, one term per header, key string and
        /// value, in the same order. A caller can allocate size() bytes and then serialize into
        /// them, so any field added to serialize must also be added here.
        /// </summary>
        public virtual int             size()
        {
            int d = 0;
            // The top-level map holds five entries: component_data, parent, references,
            // sub_components and parameters.
            d += xsm_headers.headerSize3(5);
            string _xsm_strk = "component_data";
            d += xde_string.size(ref _xsm_strk);
            d += xde_component_data.size(ref m_xsm_component_data);
            _xsm_strk = "parent";
            d += xde_string.size(ref _xsm_strk);
            // parent is always an empty map, so only its zero-count header is counted.
            d += xsm_headers.headerSize3(0);
            _xsm_strk = "references";
            d += xde_string.size(ref _xsm_strk);
            d += xsm_headers.headerSize3(1);
            _xsm_strk = "layer_matrix";
            d += xde_string.size(ref _xsm_strk);
            // A null reference is counted as the -1 id, the same value serialize writes, so the
            // two totals agree.
            var _xsm_reflayer_matrix = layer_matrix != null ? layer_matrix.getId() : -1;
            d += xde_ref.size(ref _xsm_reflayer_matrix);

            _xsm_strk = "sub_components";
            d += xde_string.size(ref _xsm_strk);
            d += xsm_headers.headerSize3(0);
            _xsm_strk = "parameters";
            d += xde_string.size(ref _xsm_strk);
            d += xsm_headers.headerSize3(2);
            _xsm_strk = "layer_id";
            d += xde_string.size(ref _xsm_strk);
            d += xde_int.size(ref p_layer_id);
            _xsm_strk = "query_type";
            d += xde_string.size(ref _xsm_strk);
            d += xde_intersect_query_type.size(ref p_query_type);

            return d;
        }
        /// <summary>
        /// Writes starting at offset and returns the number of bytes written (d - offset), not the
        /// end position. The caller advances its own cursor by the returned value.
        /// </summary>
        public virtual int             serialize(byte[] dest, int offset)
        {
            int d = offset;
            d += xsm_headers.serializeMapHeader(dest, 5,d);
            d += xde_string.serialize(dest, "component_data",d);
            d += xde_component_data.serialize(dest, m_xsm_component_data, d);
            d += xde_string.serialize(dest, "parent",d);
            d += xsm_headers.serializeMapHeader(dest, 0,d);
            d += xde_string.serialize(dest, "references",d);
            d += xsm_headers.serializeMapHeader(dest, 1,d);
            d += xde_string.serialize(dest, "layer_matrix",d);
            var _xsm_reflayer_matrix = layer_matrix != null ? layer_matrix.getId() : -1;
            d += xde_ref.serialize(dest, _xsm_reflayer_matrix,d);

            d += xde_string.serialize(dest, "sub_components",d);
            d += xsm_headers.serializeMapHeader(dest, 0,d);
            d += xde_string.serialize(dest, "parameters",d);
            d += xsm_headers.serializeMapHeader(dest, 2,d);
            d += xde_string.serialize(dest, "layer_id",d);
            d += xde_int.serialize(dest, p_layer_id,d);
            d += xde_string.serialize(dest, "query_type",d);
            d += xde_intersect_query_type.serialize(dest, p_query_type, d);

            return d - offset;
        }
        /// <summary>
        /// Reads purely by position. Every key string is read and then discarded, and each header
        /// count is written into unpackedSize without being checked. The input must therefore
        /// follow serialize's exact order, because a reordered or extra entry would land in the
        /// wrong field. Returns the number of bytes consumed.
        /// </summary>
        public virtual int             deserialize(byte[] src, int offset)
        {
            int d = offset;

            int unpackedSize = 0;
            string _xsm_strk = "";
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            // Overwrites any data set earlier through FillComponentData.
            d += xde_component_data.deserialize(src, ref m_xsm_component_data, d);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            string _xsm_reflayer_matrix = "";
            // The "layer_matrix" key is read into its own variable and then ignored, like the
            // other keys.
            d += xde_string.deserialize(src, ref _xsm_reflayer_matrix, d);
            // Only the id is updated here. layer_matrix keeps its previous object until
            // setup_references runs.
            d += xde_ref.deserialize(src, ref m_layer_matrix_id, d);

            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            string _xsm_strp = "";
            d += xde_string.deserialize(src, ref _xsm_strp, d);
            d += xde_int.deserialize(src, ref p_layer_id, d);
            d += xde_string.deserialize(src, ref _xsm_strp, d);
            d += xde_intersect_query_type.deserialize(src, ref p_query_type, d);

            return d - offset;
        }
        
        /// <summary>
        /// Looks up the stored id through the client and casts the result. A returned component of
        /// a different class makes the cast throw InvalidCastException. This is meaningful only
        /// after deserialize has set m_layer_matrix_id.
        /// </summary>
        public virtual void setup_references()
        {
            layer_matrix = (CollisionLayerMatrix) m_client.getComponent(m_layer_matrix_id);
        }

        /// <summary>
        /// Reads nothing from the buffer and reports 0 bytes consumed.
        /// </summary>
        public virtual int update_state(byte[] buffer, int offset)
        {
            

            return 0;
        }

        
        
        /// <summary>
        /// Only stores and returns the flag. Nothing else in this class reads it.
        /// </summary>
        public bool Published
        {
            get { return new_published; }
            set { new_published = value; }
        }
        
        /// <summary>
        /// Raises onOperationStarted, awaits the remote operation under this instance's key, then
        /// raises onOperationEnded with the same name before returning the remote bool result.
        /// </summary>
        public async Task<bool> call_setQueryTypeAsync(xde_types.core.intersect_query_type arg_1)
        {
            this.m_client.onOperationStarted.Invoke("setQueryType");
            bool r = await m_client.XsmClient.call_operation<bool, intersect_query_type>(op_key_setQueryType, arg_1);
            this.m_client.onOperationEnded.Invoke("setQueryType");
			return r;
        }
    }
}

namespace xde.client.core
{
    /// <summary>
    /// Same wire layout and lifecycle as IntersectQueryType, except the reference is a
    /// CollisionRuleSet under "ruleset" and the first parameter is group_id.
    /// </summary>
    public class IntersectQueryType2 : IClientComponent        {
        /// <summary>
        /// Null until setup_references runs. A null value is serialized as id -1.
        /// </summary>
        public CollisionRuleSet ruleset;

        protected long                 m_id;
        protected XdeClient            m_client;
        protected int                  m_client_id;

        public long                    getId() => m_id;
        public int                     getClientId() { return m_client_id; }
        public void                    setClientId(int id) { m_client_id = id; }
        public static                  string Type { get { return "core/IntersectQueryType2"; } }
        public virtual string          getType() { return Type; }

        private string op_key_setQueryType;

        private bool                   new_published = false;
        public void                    FillComponentData(xde_types.component_data data)
        {
            m_xsm_component_data = data;
        }

        /// <summary>
        /// group_id is written before query_type inside "parameters", and deserialize reads them in
        /// that order.
        /// </summary>
        public int                   p_group_id = xde_int.default_value();
        public xde_types.core.intersect_query_type      p_query_type = xde_intersect_query_type.default_value();
        /// <summary>
        /// Set by deserialize and consumed by setup_references. The default of -1 matches the value
        /// written for a null ruleset.
        /// </summary>
        public long                  m_ruleset_id = -1;

        protected xde_types.component_data   m_xsm_component_data = xde_component_data.default_value();

        public IntersectQueryType2(XdeClient client, long id)
        {
            m_client = client;
            m_id = id;
            ruleset = null ;
            // For id 7 this gives "xsm.core.IntersectQueryType2.7.operation.setQueryType". The
            // type-name segment keeps it separate from an IntersectQueryType with the same id.
            op_key_setQueryType = "xsm." + "core" + "." + "IntersectQueryType2" + "." + getId().ToString() + ".operation.setQueryType";
        }
        public virtual List<IClientComponent> getSubComponents()
        {
            List<IClientComponent> b = new List<IClientComponent>();
            return b;
        }
        public virtual List<string> getSubComponentsEntities()
        {
            List <string> b = new List<string>();
            return b;
        }
        /// <summary>
        /// Counts the same five sections as IntersectQueryType. The key strings "ruleset" and
        /// "group_id" differ in length from "layer_matrix" and "layer_id", so the totals of the two
        /// classes differ. This must match serialize term for term.
        /// </summary>
        public virtual int             size()
        {
            int d = 0;
            d += xsm_headers.headerSize3(5);
            string _xsm_strk = "component_data";
            d += xde_string.size(ref _xsm_strk);
            d += xde_component_data.size(ref m_xsm_component_data);
            _xsm_strk = "parent";
            d += xde_string.size(ref _xsm_strk);
            d += xsm_headers.headerSize3(0);
            _xsm_strk = "references";
            d += xde_string.size(ref _xsm_strk);
            d += xsm_headers.headerSize3(1);
            _xsm_strk = "ruleset";
            d += xde_string.size(ref _xsm_strk);
            // The null-to-minus-one mapping must match the one used in serialize.
            var _xsm_refruleset = ruleset != null ? ruleset.getId() : -1;
            d += xde_ref.size(ref _xsm_refruleset);

            _xsm_strk = "sub_components";
            d += xde_string.size(ref _xsm_strk);
            d += xsm_headers.headerSize3(0);
            _xsm_strk = "parameters";
            d += xde_string.size(ref _xsm_strk);
            d += xsm_headers.headerSize3(2);
            _xsm_strk = "group_id";
            d += xde_string.size(ref _xsm_strk);
            d += xde_int.size(ref p_group_id);
            _xsm_strk = "query_type";
            d += xde_string.size(ref _xsm_strk);
            d += xde_intersect_query_type.size(ref p_query_type);

            return d;
        }
        /// <summary>
        /// Returns bytes written relative to offset. The buffer must hold at least size() bytes
        /// from offset.
        /// </summary>
        public virtual int             serialize(byte[] dest, int offset)
        {
            int d = offset;
            d += xsm_headers.serializeMapHeader(dest, 5,d);
            d += xde_string.serialize(dest, "component_data",d);
            d += xde_component_data.serialize(dest, m_xsm_component_data, d);
            d += xde_string.serialize(dest, "parent",d);
            d += xsm_headers.serializeMapHeader(dest, 0,d);
            d += xde_string.serialize(dest, "references",d);
            d += xsm_headers.serializeMapHeader(dest, 1,d);
            d += xde_string.serialize(dest, "ruleset",d);
            var _xsm_refruleset = ruleset != null ? ruleset.getId() : -1;
            d += xde_ref.serialize(dest, _xsm_refruleset,d);

            d += xde_string.serialize(dest, "sub_components",d);
            d += xsm_headers.serializeMapHeader(dest, 0,d);
            d += xde_string.serialize(dest, "parameters",d);
            d += xsm_headers.serializeMapHeader(dest, 2,d);
            d += xde_string.serialize(dest, "group_id",d);
            d += xde_int.serialize(dest, p_group_id,d);
            d += xde_string.serialize(dest, "query_type",d);
            d += xde_intersect_query_type.serialize(dest, p_query_type, d);

            return d - offset;
        }
        /// <summary>
        /// Positional read that ignores keys and header counts, so the bytes must come from the
        /// matching serialize layout.
        /// </summary>
        public virtual int             deserialize(byte[] src, int offset)
        {
            int d = offset;

            int unpackedSize = 0;
            string _xsm_strk = "";
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xde_component_data.deserialize(src, ref m_xsm_component_data, d);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            string _xsm_refruleset = "";
            d += xde_string.deserialize(src, ref _xsm_refruleset, d);
            // Stores only the id. ruleset itself is refreshed later by setup_references.
            d += xde_ref.deserialize(src, ref m_ruleset_id, d);

            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            d += xde_string.deserialize(src, ref _xsm_strk, d);
            d += xsm_headers.deserializeMapHeader(src,d, ref unpackedSize);
            string _xsm_strp = "";
            d += xde_string.deserialize(src, ref _xsm_strp, d);
            d += xde_int.deserialize(src, ref p_group_id, d);
            d += xde_string.deserialize(src, ref _xsm_strp, d);
            d += xde_intersect_query_type.deserialize(src, ref p_query_type, d);

            return d - offset;
        }
        
        public virtual void setup_references()
        {
            // Resolves m_ruleset_id through the client. A returned component that is not a
            // CollisionRuleSet makes the cast throw.
            ruleset = (CollisionRuleSet) m_client.getComponent(m_ruleset_id);
        }

        /// <summary>
        /// Consumes no state bytes and returns 0.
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
        /// Brackets the awaited remote call with the start and end events, both named
        /// "setQueryType", then returns the remote result.
        /// </summary>
        public async Task<bool> call_setQueryTypeAsync(xde_types.core.intersect_query_type arg_1)
        {
            this.m_client.onOperationStarted.Invoke("setQueryType");
            bool r = await m_client.XsmClient.call_operation<bool, intersect_query_type>(op_key_setQueryType, arg_1);
            this.m_client.onOperationEnded.Invoke("setQueryType");
			return r;
        }
    }
}

namespace xde.client.core
{
    /// <summary>
    /// Creates client proxies from type strings. It also registers serializers for the collision
    /// value types.
    /// </summary>
    public class collisionModuleFactory : IModuleFactory
    {
        /// <summary>
        /// Runs once, before the first instance is created or any static member is used. Each call
        /// pairs a value type with the object that serializes it, so Registry can find it by type.
        /// </summary>
        static collisionModuleFactory()
        {
            Registry.Register<contact_normal_law>(new xde_contact_normal_law());
            Registry.Register<monitoring_type>(new xde_monitoring_type());
            Registry.Register<monitoring_mode>(new xde_monitoring_mode());
            Registry.Register<collision_mode>(new xde_collision_mode());
            Registry.Register<intersect_query_type>(new xde_intersect_query_type());
            Registry.Register<contact_friction_law>(new xde_contact_friction_law());
            Registry.Register<monitoring_filter>(new xde_monitoring_filter());
            Registry.Register<interference_event>(new xde_interference_event());
            Registry.Register<interference_list>(new xde_interference_list());
            Registry.Register<layer_interaction>(new xde_layer_interaction());
            Registry.Register<layer_interaction_list>(new xde_layer_interaction_list());
            Registry.Register<contact_point>(new xde_contact_point());
            Registry.Register<contact_bodypair>(new xde_contact_bodypair());
            Registry.Register<contact_layerpair>(new xde_contact_layerpair());
            Registry.Register<contact_events>(new xde_contact_events());
            Registry.Register<xde_types.core.distance>(new xde_distance());
            Registry.Register<monitored_elements>(new xde_monitored_elements());
            Registry.Register<advanced_contact_law>(new xde_advanced_contact_law());
            Registry.Register<contact_law_vector>(new xde_contact_law_vector());
            Registry.Register<group_interaction>(new xde_group_interaction());
            Registry.Register<contact_grouppair>(new xde_contact_grouppair());
            Registry.Register<group_contact_events>(new xde_group_contact_events());
            Registry.Register<collision_rule_data>(new xde_collision_rule_data());
            Registry.Register<group_changes>(new xde_group_changes());
        }

        /// <summary>
        /// Compares the string exactly, so case and spelling must match. Each call returns a new
        /// instance. For example, "core/IntersectQueryType2" produces an IntersectQueryType2, whose
        /// static Type is the same string.
        /// </summary>
        public IClientComponent createComponent(string type, XdeClient client, long id)
        {
            if (type == "core/Collider") {
                return new Collider(client, id);
            } else        if (type == "core/ColliderUpdater") {
                return new ColliderUpdater(client, id);
            } else        if (type == "core/CollisionRuleSet") {
                return new CollisionRuleSet(client, id);
            } else        if (type == "core/CollisionMonitor") {
                return new CollisionMonitor(client, id);
            } else        if (type == "core/ContactLawSet") {
                return new ContactLawSet(client, id);
            } else        if (type == "core/CollisionLayerMatrix") {
                return new CollisionLayerMatrix(client, id);
            } else        if (type == "core/LMDOverride") {
                return new LMDOverride(client, id);
            } else        if (type == "core/DistanceMonitor") {
                return new DistanceMonitor(client, id);
            } else        if (type == "core/IntersectQueryType") {
                return new IntersectQueryType(client, id);
            } else        if (type == "core/IntersectQueryType2") {
                return new IntersectQueryType2(client, id);
            }

            // Reached for any unrecognized string, including null, because every == comparison
            // against a null string is false. Callers must handle a null result.
            return null;
        }
    }
}
