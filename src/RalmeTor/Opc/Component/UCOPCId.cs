/*
 * Configure copies an XdeOPCId behaviour's namespace, id type and numeric or string id onto m_icc,
 * and uses the game object's name as the display name. It then links m_icc to the referenced
 * client's ClientComponent and to the attached variable's ICComponent.
 */
using UnityEngine;
using UnityEngine.Serialization;
using RalmeTor.Opc;
using xde.client;
using xde.client.core;
using xde.client.opc;
using xde_types.opc;
using RalmeTor.Core.Component;
using static RalmeTor.Core.XdeBehaviour;
using csharp=System;

namespace RalmeTor.Opc.Component {
public class UCOPCId : UnityComponent<OPCVariableId, XdeOPCId> {
  public override void Configure() {
    m_icc.p_ns_idx       = m_behaviour.nsIdx;
    m_icc.p_ns_uri       = m_behaviour.nsUri;
    m_icc.p_type         = m_behaviour.type;
    m_icc.p_numeric_id   = m_behaviour.numericId;
    m_icc.p_string_id    = m_behaviour.stringId;
    m_icc.p_display_name = m_behaviour.gameObject.name;

    // A null or inactive client only logs an error and leaves opc_client unassigned, and
    // configuration carries on to the variable.
    if (EnabledInHierarchy(m_behaviour.opcClient))
      m_icc.opc_client = m_behaviour.opcClient.Component.ClientComponent;
    else
      Debug.LogError($"[{m_behaviour}] Null or inactive Opc Client", m_behaviour);

    // Same rule for the variable. The as cast also leaves variable null, with nothing logged, when
    // the ICComponent is not a Variable.
    if(EnabledInHierarchy(m_behaviour.variable))
      m_icc.variable = m_behaviour.variable.UnityComponent.ICComponent as Variable;
    else
      Debug.LogError($"[{m_behaviour}] Null or inactive Xde variable", m_behaviour);
  }
}
} // namespace RalmeTor.Opc.Component
