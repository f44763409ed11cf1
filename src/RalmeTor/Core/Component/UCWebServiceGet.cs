using UnityEngine;
using xde.client;
using xde.client.core;

namespace RalmeTor.Core.Component
{
  /// <summary>
  /// Unity component for http get requests on a web service
  /// </summary>
  public class UCWebServiceGet : UnityComponent<HttpGetter, XdeWebServiceGet>
  {
    /// <summary>
    /// One CurlSingleton is shared by every getter; the counter tracks how many getters hold it.
    /// </summary>
    static CurlSingleton m_singleton = null;
    static int m_singleton_references = 0;

    /// <summary>
    /// Instanciate the corresponding client object (HttpGetter)
    /// </summary>
    public override void Create()
    {
      base.Create();
      if (m_singleton == null)
      {
        // Only the first getter created while no singleton exists asks the client to create it.
        m_singleton = (CurlSingleton)m_manager.Client.CreateComponent(CurlSingleton.Type);
      }
      ++m_singleton_references;
    }

    /// <summary>
    /// Configure the corresponding client object (HttpGetter)
    /// </summary>
    public override void Configure()
    {
      // The URL is the web service base followed by the resource, so the resource must carry any
      // separator; with no web service it is the resource alone.
      m_icc.p_url = (m_behaviour.webservice != null ? m_behaviour.webservice.url : "")
        + m_behaviour.resource;
    }

    /// <summary>
    /// Destroy the corresponding client object (HttpGetter)
    /// </summary>
    public override void Destroy()
    {
      // When the last getter goes away the static reference is dropped, so the next Create makes a
      // new singleton.
      --m_singleton_references;
      if (m_singleton_references == 0)
      {
        m_singleton = null;
      }
    }
  }
}
