/*
 * Acts as the base for position devices whose data is a Displacement. Its injected
 * UCTransformDevice serves as both its Unity component and its device component. On injection it
 * registers with that component only if enabled in the hierarchy. Access can be gated by an
 * optional IXdePermissionFilter found on the same GameObject.
 */
#pragma warning disable 1591
using System;
using UnityEngine;
using RalmeTor.Core;
using Zenject;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Base class for a Xde device which can be defined by a Displacement.
    /// </summary>
    public abstract class XdeDisplacementDevice : XdePositionDevice, IXdePermissionUser
    {
        [HideInInspector]
        [Obsolete]
        public string clientId = "";
        /// <summary>
        /// A null value means no filter is present, and CheckPermission then grants permission.
        /// </summary>
        IXdePermissionFilter permissionFilter;
        [Inject]
        protected UCTransformDevice m_transform;

        public abstract Displacement DeviceData { get; }
        

        public override IUnityComponent UnityComponent
        {
            get { return m_transform; }
        }

        public override IPositionDeviceComponent DeviceComponent
        {
            get { return m_transform; }
        }

        public override Int64 DeviceId
        {
            get { return m_transform.GetDeviceId(); }
        }

        [Inject]
        void Register()
        {
            // A device that is disabled in the hierarchy at injection time is never registered,
            // and nothing here registers it later.
            if (EnabledInHierarchy(this))
                m_transform.RegisterBehaviour(this);
        }

        /// <summary>
        /// The filter is cached once; if one is added or removed afterwards, UpdatePermission must
        /// be called again.
        /// </summary>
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
            // GetComponent returns null when no filter exists, which leaves the device
            // unrestricted.
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }
    }
}
#pragma warning restore 1591
