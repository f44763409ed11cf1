/*
 * Holds settings for an injected UCWSExtract. These are the web service getter to read from and a
 * list of pointer strings, with extracted data shown read-only in the inspector. Registration
 * happens at injection time, only when enabled in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.client.core;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Webservice/Xde WS Extract")]
    public class XdeWSExtract : XdeBehaviour
    {
        [Inject]
        private UCWSExtract m_component = null;

        public XdeWebServiceGet webserviceGetter = null; 
        public List<string> pointers;
        /// <summary>
        /// Read-only in the inspector. This class never writes it.
        /// </summary>
        [ReadOnly] public List<string> extractedData;

        [Inject]
        private void Register() {
	        if (XdeBehaviour.EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        public override IUnityComponent UnityComponent { get { return m_component; } }

        public UCWSExtract Component { get { return m_component; } }

        public void Reset()
        {
            // Unity editor reset. It picks the XdeWebServiceGet on the same GameObject.
            webserviceGetter = GetComponent<XdeWebServiceGet>();
        }
    }

}
