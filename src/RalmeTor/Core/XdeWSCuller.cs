/*
 * Sends a cull request through an injected UCWSCuller. The web service getter, the list of WS
 * components and the filter settings are kept here as inspector fields; this class never reads
 * them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Webservice/Xde WS Culler")]
    public class XdeWSCuller : XdeBehaviour
    {
        [Inject]
        private UCWSCuller m_component = null;
        
        public XdeWebServiceGet webserviceGetter = null;
        public List<XdeWSComponent> wsComponents = new List<XdeWSComponent>();
        public int filterId = 0;
        public int filterOffset = 0;
        public string filterPointer = "";
        public int filterScale = 1;

        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent { get { return m_component; } }
        public UCWSCuller Component { get { return m_component; } }

        public void Reset()
        {
            // Unity editor reset. It picks the XdeWebServiceGet on the same GameObject, or null if
            // there is none.
            webserviceGetter = GetComponent<XdeWebServiceGet>();
        }

        /// <summary>
        /// Fire-and-forget wrapper. Use CullAsync to get the result.
        /// </summary>
        public async void Cull(bool cull)
        {
            await CullAsync(cull);
        }

        public async Task<bool> CullAsync(bool cull)
        {
            // The || short-circuits: with no component it returns true without calling anything.
            // Otherwise it returns the component's own result.
            return (m_component == null) || (await m_component.Cull(cull));
        }
    }

}
