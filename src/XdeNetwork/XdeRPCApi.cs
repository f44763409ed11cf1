/*
 * Wraps the XSM client's RPC binding and sending behind readiness checks, and adds synchronized
 * RPCs that wait for peers to report completion. Plain binds go through the injected component's
 * RegisterTopic with a factory that calls bind_rpc; plain calls log an error and drop the call
 * until the component is Ready. A synchronized topic T is paired with the done topic "T.done":
 * each receiver awaits its callback and then calls T.done, and the caller counts those calls in
 * synchronous_completion_counter until the expected count arrives or the timeout passes.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace XdeNetwork {

  using Network.Component;

  public class XdeRPCApi : MonoBehaviour {
    [Inject] private XsmClient m_client;
    [Inject] private UCRCPApi m_component;

    /// <summary>
    /// Turns on the warning logs of the synchronized RPC path; set through SyncRpcDebug.
    /// </summary>
    private bool debug_mode = false;

    //------------------------------------------------------------------

    public bool Ready {
      get {
        // False, rather than throwing, while the component has not been injected.
        return (m_component != null) && m_component.Ready;
      }
    }

    //------------------------------------------------------------------

    public async Task BindRPCAsync(string topic, System.Action cb) {
      // RegisterTopic receives a factory that performs bind_rpc for this topic and returns its
      // result; the other overloads differ only in the callback's argument count.
      await m_component.RegisterTopic(topic,
          async () => {
            return await m_client.xsmClient.bind_rpc(topic, cb);
          });
    }

    public async Task BindRPCAsync<A0>(string topic, System.Action<A0> cb) {
      await m_component.RegisterTopic(topic,
          async () => {
            return await m_client.xsmClient.bind_rpc<A0>(topic, cb);
          });
    }

    public async Task BindRPCAsync<A0,A1>(string topic, System.Action<A0,A1> cb) {
      await m_component.RegisterTopic(topic,
          async () => {
            return await m_client.xsmClient.bind_rpc<A0,A1>(topic, cb);
          });
    }

    public async Task BindRPCAsync<A0,A1,A2>(string topic, System.Action<A0,A1,A2> cb) {
      await m_component.RegisterTopic(topic,
          async () => {
            return await m_client.xsmClient.bind_rpc<A0,A1,A2>(topic, cb);
          });
    }

    public async Task BindRPCAsync<A0,A1,A2,A3>(string topic, System.Action<A0,A1,A2,A3> cb) {
      await m_component.RegisterTopic(topic,
          async () => {
            return await m_client.xsmClient.bind_rpc<A0,A1,A2,A3>(topic, cb);
          });
    }

    public async Task BindRPCAsync<A0,A1,A2,A3,A4>(string topic, System.Action<A0,A1,A2,A3,A4> cb) {
      await m_component.RegisterTopic(topic,
          async () => {
            return await m_client.xsmClient.bind_rpc<A0,A1,A2,A3,A4>(topic, cb);
          });
    }

    public async Task BindRPCAsync<A0,A1,A2,A3,A4,A5>(string topic, System.Action<A0,A1,A2,A3,A4,A5> cb) {
      await m_component.RegisterTopic(topic,
          async () => {
            return await m_client.xsmClient.bind_rpc<A0,A1,A2,A3,A4,A5>(topic, cb);
          });
    }

    public async Task UnbindRPCAsync(string topic) {
      // Unbinding is left to the component that registered the topic.
      await m_component.UnbindRPCAsync(topic);
    }

    //------------------------------------------------------------------

    public void CallRPC(string topic, bool self) {
      // Checks m_component.Ready directly; an unready client drops the call after logging, with no
      // retry or queue.
      if(!m_component.Ready) {
        Debug.LogError("Cannot call RPC yet, client not ready");
        return;
      }
      // self is forwarded to send_rpc; CallSynchronizedRPCAsync also uses it to add one to the
      // expected response count.
      m_client.xsmClient.send_rpc(topic, self);
    }

    public void CallRPC<A0>(string topic, bool self, A0 arg0) {
      if(!m_component.Ready) {
        Debug.LogError("Cannot call RPC yet, client not ready");
        return;
      }
      m_client.xsmClient.send_rpc<A0>(topic, self, arg0);
    }

    public void CallRPC<A0, A1>(string topic, bool self, A0 arg0, A1 arg1) {
      if(!m_component.Ready) {
        Debug.LogError("Cannot call RPC yet, client not ready");
        return;
      }
      m_client.xsmClient.send_rpc<A0, A1>(topic, self, arg0, arg1);
    }

    public void CallRPC<A0, A1, A2>(string topic, bool self, A0 arg0, A1 arg1, A2 arg2) {
      if(!m_component.Ready) {
        Debug.LogError("Cannot call RPC yet, client not ready");
        return;
      }
      m_client.xsmClient.send_rpc<A0, A1, A2>(topic, self, arg0, arg1, arg2);
    }

    public void CallRPC<A0, A1, A2, A3>(string topic, bool self, A0 arg0, A1 arg1, A2 arg2, A3 arg3) {
      if(!m_component.Ready) {
        Debug.LogError("Cannot call RPC yet, client not ready");
        return;
      }
      m_client.xsmClient.send_rpc<A0, A1, A2, A3>(topic, self, arg0, arg1, arg2, arg3);
    }

    public void CallRPC<A0, A1, A2, A3, A4>(string topic, bool self,
                                            A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4) {
      if(!m_component.Ready) {
        Debug.LogError("Cannot call RPC yet, client not ready");
        return;
      }
      m_client.xsmClient.send_rpc<A0, A1, A2, A3, A4>(topic, self, arg0, arg1, arg2, arg3, arg4);
    }

    public void CallRPC<A0, A1, A2, A3, A4, A5>(string topic, bool self,
                                                A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5) {
      if(!m_component.Ready) {
        Debug.LogError("Cannot call RPC yet, client not ready");
        return;
      }
      m_client.xsmClient.send_rpc<A0, A1, A2, A3, A4, A5>(topic, self, arg0, arg1, arg2, arg3, arg4, arg5);
    }

    //------------------------------------------------------------------
    // synchronized rpc

    [Tooltip("Timeout for synchronized rpc calls in case of peer failure (s)")]
    public int synchronizedRPCTimeout = 30;

    /// <summary>
    /// Keyed by done topic, e.g. "reset.done"; counts the done calls received since the last reset
    /// by BindDoneTopicAsync or CallSynchronizedRPCAsync.
    /// </summary>
    Dictionary<string, int> synchronous_completion_counter = new Dictionary<string, int>();

    // --------

    public bool SyncRpcDebug {
      // Write-only switch for debug_mode.
      set { debug_mode = value; }
    }

    // --------

    string DoneTopic(string topic) => topic + ".done";

    async Task BindDoneTopicAsync(string topic) {
      var dt = DoneTopic(topic);
      // Creates the counter key before binding, so the handler's += always finds it.
      synchronous_completion_counter[dt] = 0;
      await BindRPCAsync(dt, ()=>
      {
        // Each received done call adds one; this handler is the only place the count rises.
        synchronous_completion_counter[dt] += 1;
        if(debug_mode) Debug.LogWarning(dt+" called");
      });
    }

    /// <summary>
    /// Announces that this side finished the topic's callback.
    /// </summary>
    void PostCall(string topic) {
      if(debug_mode) Debug.LogWarning("Job "+topic+" done, calling "+DoneTopic(topic));
      CallRPC(DoneTopic(topic), true);
    }

    // --------

    public async Task BindSynchronizedRPCAsync(string topic, System.Func<Task> cb) {
      // The done topic is bound first, so this side can also count completions when it calls the
      // topic itself.
      await BindDoneTopicAsync(topic);
      // The async lambda becomes an Action; if cb throws, PostCall is skipped, no done call is
      // sent, and a synchronized caller waits until the timeout.
      await BindRPCAsync(topic, async ()=>{ await cb(); PostCall(topic); });
    }

    public async Task BindSynchronizedRPCAsync<A0>(string topic, System.Func<A0, Task> cb) {
      await BindDoneTopicAsync(topic);
      await BindRPCAsync<A0>(topic, async(arg1)=>{ await cb(arg1); PostCall(topic); });
    }

    public async Task BindSynchronizedRPCAsync<A0, A1>(string topic, System.Func<A0, A1, Task> cb) {
      await BindDoneTopicAsync(topic);
      await BindRPCAsync<A0, A1>(topic, async(arg1, arg2)=>{ await cb(arg1, arg2); PostCall(topic); });
    }

    public async Task BindSynchronizedRPCAsync<A0, A1, A2>(string topic, System.Func<A0, A1, A2, Task> cb) {
      await BindDoneTopicAsync(topic);
      await BindRPCAsync<A0, A1, A2>(topic, async(arg1, arg2, arg3)=>{ await cb(arg1, arg2, arg3); PostCall(topic); });
    }

    public async Task BindSynchronizedRPCAsync<A0, A1, A2, A3>(string topic, System.Func<A0, A1, A2, A3, Task> cb) {
      await BindDoneTopicAsync(topic);
      await BindRPCAsync<A0, A1, A2, A3>(topic, async(arg1, arg2, arg3, arg4)=>{ await cb(arg1, arg2, arg3, arg4); PostCall(topic); });
    }

    public async Task BindSynchronizedRPCAsync<A0, A1, A2, A3, A4>(string topic, System.Func<A0, A1, A2, A3, A4, Task> cb) {
      await BindDoneTopicAsync(topic);
      await BindRPCAsync<A0, A1, A2, A3, A4>(topic, async(arg1, arg2, arg3, arg4, arg5)=>{ await cb(arg1, arg2, arg3, arg4, arg5); PostCall(topic); });
    }

    public async Task BindSynchronizedRPCAsync<A0, A1, A2, A3, A4, A5>(string topic, System.Func<A0, A1, A2, A3, A4, A5, Task> cb) {
      await BindDoneTopicAsync(topic);
      await BindRPCAsync<A0, A1, A2, A3, A4, A5>(topic, async(arg1, arg2, arg3, arg4, arg5, arg6)=>{ await cb(arg1, arg2, arg3, arg4, arg5, arg6); PostCall(topic); });
    }

    // --------

    public async Task UnbindSynchronizedRPCAsync(string topic) {
      // Removes both the topic and its done topic; the counter entry stays in the dictionary.
      await UnbindRPCAsync(topic);
      await UnbindRPCAsync(DoneTopic(topic));
    }

    // --------

    async Task CallSynchronizedRPCAsync(string topic, bool self, System.Action call) {
      var peers = m_client.xsmClient.getPeerData();
      // Expected responses: one per listed client, plus one when self is set; e.g. 3 clients with
      // self true expects 4 done calls.
      var peers_count = peers.clients.Count;
      if(self) peers_count++;

      var doneTopic = DoneTopic(topic);
      // Reset just before sending, discarding counts left over from earlier rounds.
      synchronous_completion_counter[doneTopic] = 0;

      call();

      var start = System.DateTime.Now;

      // Loops until the count equals the expected value, yielding between checks so incoming done
      // handlers can run.
      while(synchronous_completion_counter[doneTopic] != peers_count)
      {
        if(debug_mode)
          Debug.LogWarning(synchronous_completion_counter[doneTopic]+" responses, "+peers_count+" expected");
        await Task.Yield();
        var elapsed = System.DateTime.Now - start;
        // After synchronizedRPCTimeout seconds (30 by default) this logs an error and returns
        // normally, so callers get no exception and cannot tell a timeout from success.
        if(elapsed.TotalSeconds > synchronizedRPCTimeout)
        {
          Debug.LogError("Synchronized RPC timeout reached, topic="+topic);
          return;
        }
      }
      if(debug_mode)
        Debug.LogWarning("call "+topic+" done.");
    }

    // --------

    public async Task CallSynchronizedRPCAsync(string topic, bool self) {
      // Each public overload passes a closure that performs the matching CallRPC, so the send
      // happens inside the shared helper after the peer count and counter reset.
      await CallSynchronizedRPCAsync(topic, self, ()=>
          { CallRPC(topic, self); });
    }

    public async Task CallSynchronizedRPCAsync<A0>(string topic, bool self, A0 arg0) {
      await CallSynchronizedRPCAsync(topic, self, ()=>
          { CallRPC<A0>(topic, self, arg0); });
    }

    public async Task CallSynchronizedRPCAsync<A0, A1>(string topic, bool self, A0 arg0, A1 arg1) {
      await CallSynchronizedRPCAsync(topic, self, ()=>
          { CallRPC<A0, A1>(topic, self, arg0, arg1); });
    }

    public async Task CallSynchronizedRPCAsync<A0, A1, A2>(string topic, bool self, A0 arg0, A1 arg1, A2 arg2) {
      await CallSynchronizedRPCAsync(topic, self, ()=>
          { CallRPC<A0, A1, A2>(topic, self, arg0, arg1, arg2); });
    }

    public async Task CallSynchronizedRPCAsync<A0, A1, A2, A3>(string topic, bool self,
                                                               A0 arg0, A1 arg1, A2 arg2, A3 arg3) {
      await CallSynchronizedRPCAsync(topic, self, ()=>
          { CallRPC<A0, A1, A2, A3>(topic, self, arg0, arg1, arg2, arg3); });
    }

    public async Task CallSynchronizedRPCAsync<A0, A1, A2, A3, A4>(string topic, bool self,
                                                                   A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4) {
      await CallSynchronizedRPCAsync(topic, self, ()=>
          { CallRPC<A0, A1, A2, A3, A4>(topic, self, arg0, arg1, arg2, arg3, arg4); });
    }

    public async Task CallSynchronizedRPCAsync<A0, A1, A2, A3, A4, A5>(string topic, bool self,
                                                                       A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5) {
      await CallSynchronizedRPCAsync(topic, self, ()=>
          { CallRPC<A0, A1, A2, A3, A4, A5>(topic, self, arg0, arg1, arg2, arg3, arg4, arg5); });
    }

  }
}
