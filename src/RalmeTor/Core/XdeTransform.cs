/*
 * Publishes this object's world pose as a displacement device, asking the inherited m_transform to
 * write it each frame.
 */
using UnityEngine;

using xde.unity.math; 

using Zenject;

using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Device/Xde Transform")]
    public class XdeTransform : XdeDisplacementDevice
    {
        #region device

        public override Displacement DeviceData { get { return Displacement.FromTransformWorld(transform); } }

        #endregion

        /// <summary>
        /// LateUpdate follows every Update, so this frame's movement is included.
        /// </summary>
        private void LateUpdate()
        {
            if (m_transform != null)
                m_transform.Write();
        }

    }
}
