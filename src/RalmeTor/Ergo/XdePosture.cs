using UnityEngine;
using Zenject;

using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Ergo.Component;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Posture of a humanoid: the 46 body angles and heights (indexed by
    /// xde_types.ergo.posture_parameters) that the server's posture component computes, read back
    /// each frame by UCPosture.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Posture")]
    public class XdePosture : XdeBehaviour
    {
        [Inject]
        UCPosture m_component;
        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }
        public UCPosture Component { get { return m_component; } }
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }

        public XdeHumanoid humanoid = null;

        /// <summary>
        /// Holds 46 zeros until the server publishes the first values.
        /// </summary>
        [System.NonSerialized]
        public XSMList<double> parameters = new XSMList<double>(46) { Count = 46 };

        public void Reset()
        {
            humanoid = GetComponentInParent<XdeHumanoid>();
        }
    }
}
