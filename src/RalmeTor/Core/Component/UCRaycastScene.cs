/*
 * Names the raycast scene's client component after its game object, so "Lidar" gives
 * "Lidar_sensor_scene".
 */
using UnityEngine;

namespace RalmeTor.Core.Component
{
    public class UCRaycastScene : UnityComponent<xde.client.core.RaycastScene, XdeRaycastScene>
    {
        #region Overriden Methods
        public override void Configure()
        {
            m_icc.p_name = m_behaviour.gameObject.name + "_sensor_scene";
        }
        #endregion
    }
}
