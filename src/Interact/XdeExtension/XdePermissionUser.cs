using Interact.UserManagement;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
using XdeNetwork;
using STask = System.Threading.Tasks.Task;
using Task = System.Threading.Tasks.Task;

namespace Interact.XdeExtension
{
    /// <summary>
    /// Component that can check whether it is authorised to interact with a scene or not base on a given level.
    /// </summary>
    [RequireComponent(typeof(IXdePermissionFilter))]
    public abstract class XdePermissionUser: MonoBehaviour, IXdePermissionUser
    {
        private IXdePermissionFilter m_permissionFilter;

        protected virtual void Awake()
        {
            // The filter is cached once. Call UpdatePermission again if the filter component is
            // replaced at runtime.
            UpdatePermission();
        }

        /// <inheritdoc />
        public bool CheckPermission()
        {
            // With no filter component, permission is denied by default.
            var result = false;
            
            if (m_permissionFilter != null)
            {
                result = m_permissionFilter.HasPermission();
            }

            return result;
        }

        public void UpdatePermission()
        {
            m_permissionFilter = GetComponent<IXdePermissionFilter>();
        }
    }
}
