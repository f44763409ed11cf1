/*
 * Mirrors a server component that holds a source and a target component, the names of the source's
 * publish and the target's subscribe, and a startup connection flag. deserialize reads the state
 * by position and keeps only the two reference ids. setup_references later turns those ids into
 * objects through the client, and size and serialize write the live objects' ids back out. No
 * runtime state is published, so update_state consumes nothing. Three async methods run the
 * connected, disconnect and connect server operations under keys built from this component's id,
 * raising the client's started and ended callbacks around each call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using almedor.serialization.msgpack;
using UnityEngine;
using xde_types;

namespace xde.client.core
{
	/// <summary>
	/// Links one component's published data to another's subscribed input on the server; the link
	/// itself is made by the connect and disconnect operations.
	/// </summary>
	public class ServerSideConnect : IClientComponent
	{
		/// <summary>
		/// Id given at construction; it is part of all three operation keys, and no method here
		/// reassigns it.
		/// </summary>
		protected long m_id;
		/// <summary>
		/// Owning client: it supplies the component table used by setup_references, the XsmClient
		/// that runs operations, and the started and ended callbacks.
		/// </summary>
		protected XdeClient m_client;
		/// <summary>
		/// A separate client-side number set through setClientId; it is not serialized and is not
		/// tied to m_id.
		/// </summary>
		protected int m_client_id;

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
			this.m_client_id = id;
		}

		/// <summary>
		/// Live objects for the two references; both are null until setup_references runs, and size
		/// and serialize then write -1 for each.
		/// </summary>
		public IClientComponent source;
		public IClientComponent target;

		/// <summary>
		/// The three parameters are written and read in the order source_publish, target_subscribe,
		/// connected_at_startup, and deserialize fills them in that same order.
		/// </summary>
		public string p_source_publish = xde_string.default_value();
		public string p_target_subscribe = xde_string.default_value();
		public bool p_connected_at_startup = xde_bool.default_value();

		/// <summary>
		/// This string is exactly what sceneModuleFactory compares against to construct this class,
		/// so changing it here alone stops the factory from creating the component.
		/// </summary>
		public static string Type
		{
			get
			{
				return "core/ServerSideConnect";
			}
		}

		public virtual string getType()
		{
			return ServerSideConnect.Type;
		}

		/// <summary>
		/// Replaces the component_data block that size and serialize emit first; the struct is
		/// stored as given.
		/// </summary>
		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}

		/// <summary>
		/// Ids read by deserialize; -1 means no reference. They are only turned into objects by
		/// setup_references.
		/// </summary>
		public long m_source_id = (long)-1;
		public long m_target_id = (long)-1;

		/// <summary>
		/// Holds the default value until deserialize or FillComponentData replaces it.
		/// </summary>
		protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();

		private string op_key_connected;
		private string op_key_disconnect;
		private string op_key_connect;

		/// <summary>
		/// Because source and target start null, serializing before setup_references writes -1 for
		/// both references.
		/// </summary>
		public ServerSideConnect(XdeClient client, long id)
		{
			this.m_client = client;
			this.m_id = id;
			source = null;
			target = null;

			// Operation keys embed this component's id so calls reach only this instance on the
			// server.
			op_key_connected = "xsm.core.ServerSideConnect." + this.getId().ToString() + ".operation.connected";
			op_key_disconnect = "xsm.core.ServerSideConnect." + this.getId().ToString() + ".operation.disconnect";
			op_key_connect = "xsm.core.ServerSideConnect." + this.getId().ToString() + ".operation.connect";
		}

		/// <summary>
		/// A new empty list is returned on each call, so a caller can change it without affecting
		/// this component.
		/// </summary>
		public virtual List<IClientComponent> getSubComponents()
		{
			List<IClientComponent> list = new List<IClientComponent>();
			return list;
		}

		public virtual List<string> getSubComponentsEntities()
		{
			List<string> list = new List<string>();
			return list;
		}

		/// <summary>
		/// The size is taken from the same live references and parameter values that serialize
		/// uses, so nothing may change between the size call and serialize, or the byte count will
		/// not match what is written.
		/// </summary>
		public virtual int size()
		{
			int size = 0;
			string key = "component_data";
            // The outer map always has five entries in the fixed order component_data, parent,
            // references, sub_components, parameters. Both serialize and deserialize rely on that
            // order.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
			size += xde_string.size(ref key);
			size += xde_component_data.size(ref m_xsm_component_data);
			key = "parent";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "references";
			size += xde_string.size(ref key);
			// The references map holds two entries, source and target; a null link is sized and
			// written as id -1.
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
			key = "source";
			size += xde_string.size(ref key);
			long source_id = (source != null) ? source.getId() : -1;
			size += xde_ref.size(ref source_id);
			key = "target";
			size += xde_string.size(ref key);
			long target_id = (target != null) ? target.getId() : -1;
			size += xde_ref.size(ref target_id);
			key = "sub_components";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "parameters";
			size += xde_string.size(ref key);
			// Strings are sized by their content, so longer publish or subscribe names raise the
			// total, and the buffer must be sized again after they change.
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
			key = "source_publish";
			size += xde_string.size(ref key);
			size += xde_string.size(ref p_source_publish);
			key = "target_subscribe";
			size += xde_string.size(ref key);
			size += xde_string.size(ref p_target_subscribe);
			key = "connected_at_startup";
			size += xde_string.size(ref key);
			size += xde_bool.size(ref p_connected_at_startup);
			return size;
		}

		/// <summary>
		/// Writes from offset and returns the number of bytes written. dest needs at least size()
		/// bytes free after offset, because nothing here checks its length.
		/// </summary>
		public virtual int serialize(byte[] dest, int offset)
		{
			int index_buffer = offset;
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, index_buffer);
			index_buffer += xde_string.serialize(dest, "component_data", index_buffer);
			index_buffer += xde_component_data.serialize(dest, m_xsm_component_data, index_buffer);
			index_buffer += xde_string.serialize(dest, "parent", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, index_buffer);
			index_buffer += xde_string.serialize(dest, "references", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, index_buffer);
			index_buffer += xde_string.serialize(dest, "source", index_buffer);
			// The id is taken from the live object, not from m_source_id, so a component that was
			// deserialized but never had setup_references run writes -1.
			long source_id = (source != null) ? source.getId() : -1;
			index_buffer += xde_ref.serialize(dest, source_id, index_buffer);
			index_buffer += xde_string.serialize(dest, "target", index_buffer);
			long target_id = (target != null) ? target.getId() : -1;
			index_buffer += xde_ref.serialize(dest, target_id, index_buffer);
			index_buffer += xde_string.serialize(dest, "sub_components", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, index_buffer);
			index_buffer += xde_string.serialize(dest, "parameters", index_buffer);
			// The count 3 must equal the number of key and value pairs written below it. A
			// parameter added to the list also needs this count and the header in size changed.
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 3, index_buffer);
			index_buffer += xde_string.serialize(dest, "source_publish", index_buffer);
			index_buffer += xde_string.serialize(dest, p_source_publish, index_buffer);
			index_buffer += xde_string.serialize(dest, "target_subscribe", index_buffer);
			index_buffer += xde_string.serialize(dest, p_target_subscribe, index_buffer);
			index_buffer += xde_string.serialize(dest, "connected_at_startup", index_buffer);
			index_buffer += xde_bool.serialize(dest, p_connected_at_startup, index_buffer);
			return index_buffer - offset;
		}

		/// <summary>
		/// Field order must match serialize; key strings are consumed without being compared.
		/// </summary>
		public virtual int deserialize(byte[] src, int offset)
		{
			int index_buffer = offset;
			int map_header_size = 0;
			string map_header_string = "";
			// Each header read overwrites map_header_size and nothing compares it, so the fixed
			// layout alone decides where each field starts.
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += xde_component_data.deserialize(src, ref m_xsm_component_data, index_buffer);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			// Both reference keys are read into this string and then discarded; m_source_id and
			// m_target_id are filled by position alone.
			string map_header_string_references_source = "";
			index_buffer += xde_string.deserialize(src, ref map_header_string_references_source, index_buffer);
			// Only the ids are stored here; source and target stay as they were until
			// setup_references runs.
			index_buffer += xde_ref.deserialize(src, ref m_source_id, index_buffer);
			index_buffer += xde_string.deserialize(src, ref map_header_string_references_source, index_buffer);
			index_buffer += xde_ref.deserialize(src, ref m_target_id, index_buffer);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			// parameter_name receives each parameter key in turn and is never used, so a different
			// key order would put values into the wrong fields.
			string parameter_name = "";
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_string.deserialize(src, ref p_source_publish, index_buffer);
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_string.deserialize(src, ref p_target_subscribe, index_buffer);
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_bool.deserialize(src, ref p_connected_at_startup, index_buffer);
			return index_buffer - offset;
		}

		/// <summary>
		/// Call only after every component has been deserialized, since it looks the ids up in the
		/// client's component table.
		/// </summary>
		public virtual void setup_references()
		{
			// Both lookups use the ids from the most recent deserialize; if no deserialize has
			// happened, both are still -1.
			source = m_client.getComponent(m_source_id);
			target = m_client.getComponent(m_target_id);
		}

		/// <summary>
		/// This component publishes no state, so nothing is consumed and zero bytes are reported.
		/// </summary>
		public virtual int update_state(byte[] buffer, int offset)
		{
			// Returns zero, so a caller that advances its offset by the returned count leaves the
			// offset unchanged past this component.
			int index_buffer = 0;
			return index_buffer;
		}

		bool new_published = false;

		public bool Published
		{
			get
			{
				return new_published;
			}
			set
			{
				new_published = value;
			}
		}

		/// <summary>
		/// The started and ended callbacks bracket the server call; if the await throws, the ended
		/// callback is not raised.
		/// </summary>
		public async Task<bool> call_connectedAsync()
		{
			// The started callback fires before the server call is made; the name passed to it
			// matches the last part of the operation key.
			m_client.onOperationStarted.Invoke("connected");
			// No arguments are sent; the bool comes back from the server unchanged and is returned
			// to the caller.
			bool result = await m_client.XsmClient.call_operation<bool>(this.op_key_connected);
			m_client.onOperationEnded.Invoke("connected");
			return result;
		}
		/// <summary>
		/// Same pattern as call_connectedAsync, using the disconnect key and the name disconnect.
		/// </summary>
		public async Task<bool> call_disconnectAsync()
		{
			m_client.onOperationStarted.Invoke("disconnect");
			bool result = await m_client.XsmClient.call_operation<bool>(this.op_key_disconnect);
			m_client.onOperationEnded.Invoke("disconnect");
			return result;
		}
		/// <summary>
		/// Same pattern using the connect key; if the awaited call throws, the exception reaches
		/// the caller without the ended callback being raised.
		/// </summary>
		public async Task<bool> call_connectAsync()
		{
			m_client.onOperationStarted.Invoke("connect");
			bool result = await m_client.XsmClient.call_operation<bool>(this.op_key_connect);
			m_client.onOperationEnded.Invoke("connect");
			return result;
		}
	}
}
