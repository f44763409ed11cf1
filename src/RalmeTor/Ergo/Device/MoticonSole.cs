/*
 * Holds the centre of pressure and total normal force for one insole side. The injected manager
 * writes these values on each tick while the sole is registered.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core;

namespace RalmeTor.Ergo.Device
{
    [AddComponentMenu("XDE/Moticon/Moticon Sole")]
    public class MoticonSole : MonoBehaviour
    {
        public enum MoticonSoleSide { LEFT_SOLE, RIGHT_SOLE };
        public MoticonSoleSide soleSide;
        
        [Inject]
        private MoticonManager m_manager;

        [Inject]
        void PostInject()
        {
            // Only soles that are enabled in the hierarchy when injected get registered. OnDestroy
            // unregisters whenever a manager was injected.
            if(XdeBehaviour.EnabledInHierarchy(this))
                m_manager.Register(this);
        }

        private void OnDestroy()
        {
            if (m_manager != null)
                m_manager.Unregister(this);
        }
        
        public Vector2 cop; // Center Of Pressure

        public float force; // Total Normal Force 

    }
}
