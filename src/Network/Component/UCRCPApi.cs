/*
 * Registers RPC topics with the XSM client and queues them until a session connects. The injected
 * client's session event triggers OnConnectionAsync, which runs each queued registration in turn
 * and stores the resulting Id per topic. It then clears the queue and sets Ready, and topics added
 * after that point register at once. UnbindRPCAsync undoes one registration by its stored Id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using XdeNetwork;
using almedor.wamp;

namespace Network.Component
{
    /// <summary>
    /// Keeps track of RPC topics, registering them once the session is connected
    /// </summary>
    public class UCRCPApi
    {
        [Inject]
        XsmClient m_client;

        bool ready;
        bool connected;

        public Dictionary<string, Id> registered_rpc_topics = new Dictionary<string, Id>();
        /// <summary>
        /// Topics waiting for the first connection, keyed by topic so a name can be queued only
        /// once; emptied once OnConnectionAsync has gone through every entry.
        /// </summary>
        public Dictionary<string, Func<Task<Id>>> topic_registration_list = new Dictionary<string, Func<Task<Id>>>();

        public bool Ready
        {
            get { return ready; }
        }

        [Inject]
        void RegisterConnection()
        {
            m_client.OnSessionConnection += OnConnectionAsync;
        }

        /// <summary>
        /// Setting connected first means a RegisterTopic call made while this method awaits
        /// registers directly, instead of adding to the dictionary being enumerated here.
        /// </summary>
        public async Task OnConnectionAsync(ulong sessionId)
        {
            connected = true;
            foreach (KeyValuePair<string, Func<Task<Id>>> entry in topic_registration_list)
            {
                string topic = entry.Key;
                Func<Task<Id>> register = entry.Value;
                try
                {
                    Task<Id> registration = register();
                    // Polls the pending registration, calling the client's Update and yielding
                    // between checks, rather than awaiting the task directly.
                    while (!registration.IsCompleted)
                    {
                        m_client.xsmClient.Update();
                        await Task.Yield();
                    }
                    // A faulted task makes Result throw; the catch logs it and the loop moves on
                    // to the next topic.
                    registered_rpc_topics[topic] = registration.Result;
                }
                catch (Exception e)
                {
                    Debug.LogError("Could not register " + topic + " " + e);
                }
            }
            Debug.Log("XdeRPCApi ready");
            topic_registration_list.Clear();
            ready = true;
        }

        public async Task RegisterTopic(string topic, Func<Task<Id>> register)
        {
            // A topic starting with xsm is refused and nothing is stored. A duplicate name is
            // logged and keeps its first entry, whether that entry is queued or registered.
            if (topic.StartsWith("xsm"))
            {
                Debug.LogError("RPC topics starting with 'xsm' are reserved by the framework.");
                return;
            }

            if (connected)
            {
                if (!registered_rpc_topics.ContainsKey(topic))
                {
                    registered_rpc_topics[topic] = await register();
                }
                else
                {
                    Debug.LogError("RPC : topic '" + topic + "' already registered");
                }
            }
            else if (!topic_registration_list.ContainsKey(topic))
            {
                topic_registration_list[topic] = register;
            }
            else
            {
                Debug.LogError("RPC : topic '" + topic + "' already registered");
            }
        }

        public async Task UnbindRPCAsync(string topic)
        {
            // Unknown topics are ignored, and the entry is removed only after unbind_rpc
            // completes.
            if (registered_rpc_topics.ContainsKey(topic))
            {
                Id id = registered_rpc_topics[topic];
                await m_client.xsmClient.unbind_rpc(id);
                registered_rpc_topics.Remove(topic);
            }
        }
    }
}
