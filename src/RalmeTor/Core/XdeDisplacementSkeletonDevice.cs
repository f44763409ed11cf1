#pragma warning disable 1591
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Base class for a Xde skeleton device which can be defined by Displacements.
    /// </summary>
    public abstract class XdeDisplacementSkeletonDevice : XdeSkeletonDevice, IXdePermissionUser
    {
        [HideInInspector]
        [Obsolete]
        public string clientId = "";
        /// <summary>
        /// Same rule as the position device: no filter component means permission is granted.
        /// </summary>
        IXdePermissionFilter permissionFilter;
        [Inject]
        protected UCTransformSkeletonDevice m_transform;

        //Each element is the local displacement of its link. The first element is the effector.
        public abstract List<Displacement> DeviceData { get; }

        /// <summary>
        /// Unlike m_component, registration happens only when enabled in the hierarchy at injection
        /// time.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_transform.RegisterBehaviour(this);
            // m_component is set even when the device is not registered, so the base-class
            // properties still work.
            m_component = m_transform;
        }

        void Awake()
        {
            UpdatePermission();
        }

        public bool CheckPermission()
        {
            bool hasPermission = true;
            if (permissionFilter != null)
            {
                hasPermission = permissionFilter.HasPermission();
            }
            return hasPermission;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }
    }
}
#pragma warning restore 1591
