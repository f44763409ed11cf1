/*
 * Drives a cut joint between two XDE rigid bodies through an injected UCCutJoint. Zenject calls
 * Register on injection, which registers the behaviour and sets the starting cut state. Each
 * public setter has an async Task form and an async void wrapper. When no client component exists
 * yet, the setters only change the serialized fields; otherwise the fields change only after the
 * component call.
 */
using System;
using System.Linq;

using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;
using RalmeTor.Core;
using xde_types.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// XdeBehaviour Class to Control a XDE CutJoint object, If you want low level access to the XDE API for
    /// a cut joint, use the class RalmeTor.Core.Component.UCCutJoint. You access to this component from a XdeBehaviour object using
    /// its XdeBehaviour.UnityComponent property
    /// </summary>
    [AddComponentMenu("")] //Deprecated됬으므로
    [System.Obsolete("XdeCutJoint is now obsolete and will removed in the next release")]
    public class XdeCutJoint : XdeBehaviour
    {
        [SerializeField]
        [HideInInspector]
        public bool enableOnStart = true;

        [Inject]
        private UCCutJoint m_component;

         
        public XdeRigidBody body1;
        public XdeRigidBody body2;

        private bool cutEnabled;


        public override IUnityComponent UnityComponent { 
            get { 
                return m_component; 
            } 
        }

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
            }
            
            // The cut starts enabled only when enableOnStart is true and both bodies are active in
            // the hierarchy.
            cutEnabled = enableOnStart && EnabledInHierarchy(body1) && EnabledInHierarchy(body2);
        }

        /// <summary>
        /// Called by Unity on Reset; it defaults body1 to an XdeRigidBody on the same GameObject
        /// and leaves body2 unchanged.
        /// </summary>
        void Reset()
        {
            body1 = base.GetComponent<XdeRigidBody>();
        }

        public bool CutEnabled { get { return cutEnabled; } }
        /// <summary>
        /// The async void wrapper lets callers fire the request without awaiting it.
        /// </summary>
        public async void EnableCut(bool value)
        {
            await EnableCutAsync(value);
        }
        public async Task EnableCutAsync(bool value)
        {
            // With no client component, the request is only kept in enableOnStart.
            if (!HasComponent)
            {
                enableOnStart = value;
                return;
            }

            // Enabling stores whatever EnableCut returns, so a failed enable leaves cutEnabled
            // false.
            if (value)
                cutEnabled = await m_component.EnableCut();
            else
            {
                await m_component.DisableCut();
                cutEnabled = false;
            }
        }
        public async void SetBody1(XdeRigidBody target)
        {
            await SetBody1Async(target);
        }
        public async Task SetBody1Async(XdeRigidBody target)
        {
            // A false result from SetBody1 keeps the previous body1.
            if (!HasComponent || (await m_component.SetBody1(target)))
                this.body1 = target;
        }
        public async void SetBody2(XdeRigidBody target)
        {
            await SetBody2Async(target);
        }
        public async Task SetBody2Async(XdeRigidBody target)
        {

            if (!HasComponent || (await m_component.SetBody2(target)))
                this.body2 = target;
        }

        /// <summary>
        /// Both the injected component and its ClientComponent must be non-null.
        /// </summary>
        private bool HasComponent { get { return m_component != null && m_component.ClientComponent != null; } }

    }

}
