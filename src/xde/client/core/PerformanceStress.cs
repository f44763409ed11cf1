/*
 * Client-side mirror of a component whose type string is "core/PerformanceStress". It writes its
 * state as a map with five keys (component_data, parent, references, sub_components, parameters)
 * and reads the same layout back. It also takes a published binary blob from update_state and
 * pushes two float values to subscription keys built from its id. size() must produce the same
 * byte count as serialize(), and deserialize() reads fields strictly in serialize's order. The two
 * write methods do nothing until the owning client reports components registered, and they skip
 * values equal to the last one sent.
 */
using System;
using System.Collections.Generic;
using almedor.serialization.msgpack;
using UnityEngine;
using xde_types;

namespace xde.client.core
{
	public class PerformanceStress : IClientComponent
	{
		protected long m_id;
		protected XdeClient m_client;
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
		/// Sent as the two entries of the "parameters" map; deserialize overwrites both.
		/// </summary>
		public float p_added_bandwidth = xde_float.default_value();
		public float p_added_cpu_time = xde_float.default_value();

		public static string Type
		{
			get
			{
				return "core/PerformanceStress";
			}
		}

		public virtual string getType()
		{
			return PerformanceStress.Type;
		}

		public void FillComponentData(xde_types.component_data data)
		{
			this.m_xsm_component_data = data;
		}

		protected xde_types.component_data m_xsm_component_data = xde_component_data.default_value();

		/// <summary>
		/// Replaced on every update_state call; read_dummy_data hands out this same array
		/// reference, not a copy.
		/// </summary>
		private byte[] m_published_dummy_data = xde_bin.default_value();

		private string subscription_key_bandwidth;
		private string subscription_key_extra_time;

		/// <summary>
		/// Makes the first accepted write send even when the value equals the default held in
		/// previous_value_bandwidth.
		/// </summary>
		bool bandwidth_first_write = true;
		
		float previous_value_bandwidth = xde_float.default_value();
		
		/// <summary>
		/// Scratch buffer for round-tripping the value through its encoding; starts at 255 bytes
		/// and grows only if a float needs more.
		/// </summary>
		byte[] clone_bandwidth = new byte[255];

		bool extra_time_first_write = true;
		
		float previous_value_extra_time = xde_float.default_value();
		
		byte[] clone_extra_time = new byte[255];

		public PerformanceStress(XdeClient client, long id)
		{
			this.m_client = client;
			this.m_id = id;

			// Keys are built once from the id; for id 42 the first is
			// "xsm.core.PerformanceStress.42.subscribe.bandwidth".
			subscription_key_bandwidth = "xsm.core.PerformanceStress." + this.m_id.ToString() + ".subscribe.bandwidth";
			subscription_key_extra_time = "xsm.core.PerformanceStress." + this.m_id.ToString() + ".subscribe.extra_time";
		}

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
		/// Mirrors serialize() term for term: a five-entry map header, each key string, the
		/// component data, three empty map headers, and a two-entry parameters map holding two
		/// key/float pairs. Any field added to one method must be added to the other, or the byte
		/// counts diverge.
		/// </summary>
		public virtual int size()
		{
			int size = 0;
			string key = "component_data";
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
			size += xde_string.size(ref key);
			size += xde_component_data.size(ref m_xsm_component_data);
			key = "parent";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "references";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "sub_components";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(0);
			key = "parameters";
			size += xde_string.size(ref key);
			size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
			key = "added_bandwidth";
			size += xde_string.size(ref key);
			size += xde_float.size(ref p_added_bandwidth);
			key = "added_cpu_time";
			size += xde_string.size(ref key);
			size += xde_float.size(ref p_added_cpu_time);
			return size;
		}

		public virtual int serialize(byte[] dest, int offset)
		{
			int index_buffer = offset;
			// Returns the number of bytes written, not the end position, so a caller adds the
			// result to its own offset.
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 5, index_buffer);
			index_buffer += xde_string.serialize(dest, "component_data", index_buffer);
			index_buffer += xde_component_data.serialize(dest, m_xsm_component_data, index_buffer);
			index_buffer += xde_string.serialize(dest, "parent", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, index_buffer);
			index_buffer += xde_string.serialize(dest, "references", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, index_buffer);
			index_buffer += xde_string.serialize(dest, "sub_components", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 0, index_buffer);
			index_buffer += xde_string.serialize(dest, "parameters", index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.serializeMapHeader(dest, 2, index_buffer);
			index_buffer += xde_string.serialize(dest, "added_bandwidth", index_buffer);
			index_buffer += xde_float.serialize(dest, p_added_bandwidth, index_buffer);
			index_buffer += xde_string.serialize(dest, "added_cpu_time", index_buffer);
			index_buffer += xde_float.serialize(dest, p_added_cpu_time, index_buffer);
			return index_buffer - offset;
		}

		public virtual int deserialize(byte[] src, int offset)
		{
			int index_buffer = offset;
			int map_header_size = 0;
			string map_header_string = "";
			// Parsing is positional. Key strings land in a throwaway variable and are never
			// compared, and map counts are read but not used to drive a loop. Input must therefore
			// list the keys in serialize's order, with parent, references and sub_components as
			// maps holding no entries.
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += xde_component_data.deserialize(src, ref m_xsm_component_data, index_buffer);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			index_buffer += xde_string.deserialize(src, ref map_header_string, index_buffer);
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeMapHeader(src, index_buffer, ref map_header_size);
			// Names are read but not checked, so the first float always goes to bandwidth and the
			// second to cpu time.
			string parameter_name = "";
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_float.deserialize(src, ref p_added_bandwidth, index_buffer);
			index_buffer += xde_string.deserialize(src, ref parameter_name, index_buffer);
			index_buffer += xde_float.deserialize(src, ref p_added_cpu_time, index_buffer);
			return index_buffer - offset;
		}

		public virtual void setup_references()
		{
		}

		public virtual int update_state(byte[] buffer, int offset)
		{
			// index_buffer starts at zero and offset is added at each read, so the return value is
			// the byte count consumed. The array header's count is not checked, and only one
			// binary element is read.
			int index_buffer = 0;
			int array_header_size = 0;
			index_buffer += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(buffer, offset + index_buffer, ref array_header_size);
			index_buffer += xde_bin.deserialize(buffer, ref m_published_dummy_data, offset + index_buffer);
			return index_buffer;
		}

		/// <summary>
		/// Only stored and returned here; nothing in this class sets it.
		/// </summary>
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

		public void read_dummy_data(ref byte[] value)
		{
			value = m_published_dummy_data;
		}

		public void write_bandwidth(float value, bool force = false)
		{
			// An early return leaves the first-write flag set, so the first write after
			// registration still sends.
			if(!m_client.ComponentsRegistered)
			{
				return;
			}
			// For NaN, the inequality is true on every call, so NaN is sent each time.
			if (force || value != previous_value_bandwidth || bandwidth_first_write)
			{
				bandwidth_first_write = false;
				int length = xde_float.size(ref value);
				if (clone_bandwidth.Length < length)
				{
					clone_bandwidth = new byte[length];
				}
				
				// The value is kept as it reads back from its own encoding, so the next comparison
				// is made against the encoded form.
				xde_float.serialize(clone_bandwidth, value, 0);
				xde_float.deserialize(clone_bandwidth, ref previous_value_bandwidth, 0);
				
				m_client.XsmClient.send_subscribe<float>(subscription_key_bandwidth, value);
			}
		}

		public void write_extra_time(float value, bool force = false)
		{
			if(!m_client.ComponentsRegistered)
			{
				return;
			}
			// Same guard as write_bandwidth: force, a changed value, or the first accepted call
			// triggers a send.
			if (force || value != previous_value_extra_time || extra_time_first_write)
			{
				extra_time_first_write = false;
				int length = xde_float.size(ref value);
				if (clone_extra_time.Length < length)
				{
					clone_extra_time = new byte[length];
				}
				
				xde_float.serialize(clone_extra_time, value, 0);
				xde_float.deserialize(clone_extra_time, ref previous_value_extra_time, 0);
				
				// Publishes on the extra_time key, while serialize() stores this quantity under
				// added_cpu_time.
				m_client.XsmClient.send_subscribe<float>(subscription_key_extra_time, value);
			}
		}
	}
}
