/*
 * Configure copies the endpoint, refresh period, verbose flag and debug-server settings from
 * m_behaviour onto m_icc. ConnectAsync forwards an endpoint to m_icc.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.client;
using xde.client.core;
using xde.client.opc;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Opc;

namespace RalmeTor.Opc.Component {
public class UCOPCClient : UnityComponent<OpcClient, XdeOPCClient> {

  public override void Configure() {
    m_icc.p_endpoint       = m_behaviour.endpoint;
    m_icc.p_period         = m_behaviour.period;
    m_icc.p_verbose        = m_behaviour.verbose;
    m_icc.p_enable_server  = m_behaviour.enableServer;
    m_icc.p_server_port    = m_behaviour.serverPort;
  }

  public async Task<bool> ConnectAsync(String endpoint) {
    // When m_icc is null this returns false without calling or awaiting anything.
    return m_icc != null && await m_icc.call_connectAsync(endpoint);
  }
}
} // namespace RalmeTor.Opc.Component
