/*
 * Connects a raycast collider to its target body and raycast scene client components. It needs
 * both the rigidBody and raycastScene references to be set.
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
    public class UCRaycastCollider : UnityComponent<xde.client.core.RaycastCollider, XdeRaycastCollider>
    {
        #region Overriden Methods
        public override void Configure()
        {
            m_icc.target_body = m_behaviour.rigidBody.Component;
            m_icc.raycast_scene = m_behaviour.raycastScene.Component.ClientComponent;
        }
        #endregion
    }
}
