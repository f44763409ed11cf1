/*
 * Holds the state of one contact law set component for an XdeClient. It has a single parameter,
 * contact_law_vector, which it writes and reads as a keyed binary map, and it forwards one
 * operation, setLawMode. size, serialize and deserialize walk the same five top-level entries in
 * the same order. Because parent, references and sub_components are all empty maps, there are no
 * references to resolve and no incoming state to read.
 */
using System.Collections.Generic;
using System;
using almedor;
using almedor.serialization.msgpack;
using xde_types;
using System.Threading.Tasks;
namespace xde.client.core {
    public class ContactLawSet: IClientComponent {
        protected long m_id;
        protected XdeClient m_client;
        /// <summary>
        /// Stored and returned only through setClientId and getClientId; m_id is the number used in
        /// the operation key.
        /// </summary>
        protected int m_client_id; 
        string op_key_setLawMode;
        /// <summary>
        /// Backing flag for Published, only stored and returned here.
        /// </summary>
        bool new_published;
        public long getId() {
            return m_id;
        }
        public int getClientId() {
            return m_client_id;
        }
        public void setClientId(int id) {
            m_client_id = id;
        }
        public static new string Type {
            get {
                return "core/ContactLawSet";
            }
        }
        public virtual string getType() {
            return Type;
        }
        public void FillComponentData(component_data data) {
            m_xsm_component_data = data;
        }
        /// <summary>
        /// Sole parameter, written under parameters and starting from its type's default.
        /// </summary>
        public xde_types.core.contact_law_vector p_contact_law_vector= xde_types.core.xde_contact_law_vector.default_value();
        protected component_data m_xsm_component_data = xde_component_data.default_value();
        public ContactLawSet(XdeClient client, long id) {
            m_client = client;
            m_id = id;

            // For example, id 3 gives xsm.core.ContactLawSet.3.operation.setLawMode; the key stays
            // fixed once built.
            op_key_setLawMode = "xsm.core.ContactLawSet."+getId()+".operation.setLawMode";
    }
        public virtual List<IClientComponent> getSubComponents() {
            return new List<IClientComponent>();
        }
        public virtual List<string> getSubComponentsEntities() {
            return new List<string>();
        }
        /// <summary>
        /// Gives the byte count serialize will write by adding the same items in the same order, so
        /// it must be kept in step with serialize.
        /// </summary>
        public virtual int size() {
            int outsize = 0;
            outsize += xsm_headers.headerSize3(5);
            string strbuf="component_data";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_component_data.size(ref m_xsm_component_data);
            strbuf="parent";
            outsize += xde_string.size(ref strbuf);
            outsize += xsm_headers.headerSize3(0);
            strbuf="references";
            outsize += xde_string.size(ref strbuf);
            // The references entry is empty here, unlike the rules link of CollisionMonitor.
            outsize += xsm_headers.headerSize3(0);
            strbuf="sub_components";
            outsize += xde_string.size(ref strbuf);
            outsize += xsm_headers.headerSize3(0);
            strbuf="parameters";
            outsize += xde_string.size(ref strbuf);
            outsize += xsm_headers.headerSize3(1);
            strbuf="contact_law_vector";
            outsize += xde_string.size(ref strbuf);
            outsize += xde_types.core.xde_contact_law_vector.size(ref p_contact_law_vector);

            return outsize;
        }
        /// <summary>
        /// Returns the number of bytes written from offset, not the end position; the parameters
        /// map holds one entry.
        /// </summary>
        public virtual int serialize(byte[] dest, int offset) {
            int outsize = offset;
             // Serialize header
             outsize += xsm_headers.serializeMapHeader(dest, 5, outsize);
             outsize += xde_string.serialize(dest, "component_data", outsize);
             outsize += xde_component_data.serialize(dest, m_xsm_component_data, outsize);
             outsize += xde_string.serialize(dest, "parent", outsize);
             outsize += xsm_headers.serializeMapHeader(dest, 0, outsize);
             outsize += xde_string.serialize(dest, "references", outsize);
             outsize += xsm_headers.serializeMapHeader(dest, 0, outsize);
             outsize += xde_string.serialize(dest, "sub_components", outsize);
             outsize += xsm_headers.serializeMapHeader(dest, 0, outsize);
             outsize += xde_string.serialize(dest, "parameters", outsize);
             outsize += xsm_headers.serializeMapHeader(dest, 1, outsize);
             outsize += xde_string.serialize(dest, "contact_law_vector", outsize);
            outsize += xde_types.core.xde_contact_law_vector.serialize(dest, p_contact_law_vector, outsize);

             return outsize - offset;
        }
        /// <summary>
        /// Reads the layout that serialize writes and returns the number of bytes consumed. Keys
        /// and map counts are read only to skip past them, so values are taken by position.
        /// </summary>
        public virtual int deserialize(byte[] src, int offset) {
            int outoffset = offset;
            int count = 0;
            string key = "" ;
             // Deserialize header
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xde_component_data.deserialize(src, ref m_xsm_component_data, outoffset);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
             outoffset += xde_string.deserialize(src, ref key, outoffset);
             // Parameters map header; its count is not checked before the one expected entry is
             // read.
             outoffset += xsm_headers.deserializeMapHeader(src, outoffset, ref count);
            string key2 = "" ;
             outoffset += xde_string.deserialize(src, ref key2, outoffset);
             outoffset += xde_types.core.xde_contact_law_vector.deserialize(src, ref p_contact_law_vector, outoffset);

             return outoffset - offset;
        }
        // Below this we can add custom utility functions

        public virtual void setup_references() {
        }

        /// <summary>
        /// Reads nothing and changes nothing, returning 0 bytes read, since this component keeps no
        /// incoming state.
        /// </summary>
        public virtual int update_state(byte[] buffer,int offset) {
            return 0;
        }
        /// <summary>
        /// Plain flag holder; nothing in this class reads it apart from this property.
        /// </summary>
        public bool Published {
            set {
                new_published = value;
            }
            get {
                return new_published;
            }
        }
        /// <summary>
        /// Raises onOperationStarted, awaits the setLawMode operation with the given law, raises
        /// onOperationEnded and returns the bool result.
        /// </summary>
        public async Task<bool> call_setLawModeAsync(xde_types.core.advanced_contact_law arg_1) {
            m_client.onOperationStarted.Invoke("setLawMode");
            var result = await m_client.XsmClient.call_operation<bool, xde_types.core.advanced_contact_law>(op_key_setLawMode, arg_1);
            m_client.onOperationEnded.Invoke("setLawMode");
            return result;
        }
}
}
