/*
 * Wires a web-service extraction client to its HTTP getter and pointer list, then copies each
 * extracted string back into the behaviour on every read. Configure must run before Read, since it
 * builds the list that Read writes into.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.client.core;
using almedor;

namespace RalmeTor.Core.Component
{
  /// <summary>
  /// Unity component for the retrieval of data from a web service.
  /// </summary>
  public class UCWSExtract : UnityComponent<WsExtract, XdeWSExtract>
  {
    /// <summary>
    /// Configure the corresponding client object (WsExtract)
    /// </summary>
    public override void Configure()
    {
      m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;

      m_icc.p_pointers = new xde_types.vector_string();
      m_icc.p_pointers.data = new XSMList<string>();
      m_behaviour.extractedData = new List<string>();

      for (int k = 0; k < m_behaviour.pointers.Count; k++)
      {
        m_icc.p_pointers.data.Add(m_behaviour.pointers[k]);
        // An empty placeholder per pointer keeps extractedData as long as pointers, so Read can
        // assign by index rather than append.
        m_behaviour.extractedData.Add("");
      }
    }

    /// <summary>
    /// Reused buffer that read_extracted_data refills on each Read.
    /// </summary>
    xde_types.vector_string extracted_data = new xde_types.vector_string();

    public override void Read()
    {
      m_icc.read_extracted_data(ref extracted_data);
      for (int k = 0; k < extracted_data.data.Count; k++)
      {
        m_behaviour.extractedData[k] = extracted_data.data[k];
      }
    }
  }
}
