/*
 * Abstract base for components that hold one rigid body and report attach and detach changes.
 * Subclasses do the attaching itself, while this class keeps the attached body and raises the
 * events. RefreshAttachedRigidBody is the entry point. It sends RPCRefreshAttachedRigidBody to all
 * clients through XdeIdentity when the object has one, and otherwise runs it only locally. The RPC
 * resolves the body id with GetBodyFromId, updates attachedBody, and fires the events both on this
 * manipulator and on the body.
 */
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using xde.client;
using xde_types.core;
using XdeNetwork;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("")]
    public abstract class XdeManipulator : XdeBehaviour
    {
        [Inject]
        XsmSceneManager xsmManager = null;

        protected XdeRigidBody attachedBody;

        public abstract bool AutoAttach { get; set; }
        public abstract Task<bool> IsAttachedAsync();
        public abstract Task<bool> AttachRigidBodyAsync(XdeRigidBody rb);
        public abstract Task<bool> AttachAsync();
        public abstract Task<bool> DetachAsync();

        public delegate void AttachedHandler(XdeRigidBody body);
        public delegate void DetachedHandler(XdeRigidBody body);

        public event AttachedHandler AttachedEvent;
        public event DetachedHandler DetachedEvent;

        public XdeRigidBody AttachedRigidBody { get { return attachedBody; } }
        public abstract XdeRigidBody TargetRigidBody { get; }
        public abstract void SetTargetRigidBody(XdeRigidBody value);


        /// <summary>
        /// On attach, an id that resolves to no body returns false and notifies no one. On detach,
        /// the id is not checked, so the refresh always goes out. It returns true once the refresh
        /// has been dispatched.
        /// </summary>
        public bool RefreshAttachedRigidBody(bool attach, long bodyId)
        {
            if (attach && GetBodyFromId(bodyId) == null)
                return false;

            XdeIdentity identity = GetComponent<XdeIdentity>();
            if (identity == null)
            {
                Debug.LogWarning("You should add a XdeIdentity on " + name + " to access XdeManipulator events on all clients.");
                // Without an identity the refresh runs only on this client, so other clients get
                // no events.
                RPCRefreshAttachedRigidBody(attach, bodyId);
            }
            else
                identity.CallRPC<bool, long>(RPCRefreshAttachedRigidBody, XdeRPCMode.All, null, attach, bodyId);

            return true;
        }

        /// <summary>
        /// On attach, attachedBody is replaced by the lookup result. If the lookup gives null on
        /// this client, attachedBody becomes null and no event fires. On detach, events fire only
        /// if a body was attached, and the field is then cleared.
        /// </summary>
        protected virtual void RPCRefreshAttachedRigidBody(bool attach, long bodyId)
        {

            if (attach)
            {
                attachedBody = GetBodyFromId(bodyId);
                if (attachedBody != null)
                {
                    AttachedEvent?.Invoke(attachedBody);
                    attachedBody.CallAttachedEvent(this);
                }
            }
            else
            {
                if (attachedBody != null)
                {
                    DetachedEvent?.Invoke(attachedBody);
                    attachedBody.CallDetachedEvent(this);
                }
                attachedBody = null;
            }
        }

        /// <summary>
        /// Retrieve the body using its id
        /// </summary>
        /// <param name="bodyId">Id provided by body client component</param>
        /// <returns>null if the body was not found</returns>
        public XdeRigidBody GetBodyFromId(long bodyId)
        {
            // get the attached body
            if (xsmManager == null || !xsmManager.ComponentMap.ContainsKey(bodyId))
                return null;

            // The `as` cast gives null when the mapped component is not a UCRigidBody, so the
            // method returns null instead of throwing.
            var comp = xsmManager.ComponentMap[bodyId] as UCRigidBody;
            return comp?.RigidBody;
        }
    }
}
