using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.unity.math;
using xde_types.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// A skeleton controller.
    /// </summary>
    [AddComponentMenu("")]
    public abstract class XdeSkeletonTracker : XdeBehaviour, IXdePermissionUser
    {
        /// <summary>
        /// Drives targetSkeleton from a tracking device through the injected component.
        /// </summary>
        [Inject]
        UCSkeletonTracker m_component;

        [HideInInspector]
        [Obsolete]
        public string clientId = "";

        public XdeSkeleton targetSkeleton;

        /// <summary>
        /// The tracking device.
        /// </summary>
        public XdeSkeletonDevice device;
        /// <summary>
        /// The frame of the external devices. If null, the world frame will be considered.
        /// </summary>
        public Transform baseFrame;
        /// <summary>
        /// Base frame that was set the previous update loop.
        /// </summary>
        Transform oldBaseFrame;
        private IXdePermissionFilter permissionFilter;

        /// <summary>
        /// The mapping between skeleton and device bone indices.
        /// </summary>
        [SerializeField]
        public List<PairIntString> boneMapping = new List<PairIntString>();

        /// <summary>
        /// The offset between the skeleton root and the tracking device.
        /// </summary>
        [HideInInspector]
        public Displacement targetOffset = Displacement.identity;

        [SerializeField]
        [HideInInspector]
        public List<PairIntDisplacement> customTargetOffsets = new List<PairIntDisplacement>();

        /// <summary>
        /// The tracker use colocation value.
        /// </summary>
        [HideInInspector]
        public bool useColocation = false;

        /// <summary>
        /// The tracker use taus value.
        /// </summary>
        [HideInInspector]
        public bool useTaus = false;

        /// <summary>
        /// The tracker use saturation value.
        /// </summary>
        [HideInInspector]
        public bool useSaturation = false;

        /// <summary>
        /// The translation tau of the tracker.
        /// </summary>
        [HideInInspector]
        public double transTau = 0.01;
        /// <summary>
        /// The rotation tau of the tracker.
        /// </summary>
        [HideInInspector]
        public double rotTau = 0.01;
        /// <summary>
        /// The translational saturation value of the tracker.
        /// </summary>
        [HideInInspector]
        public double transSaturation = 0.03;
        /// <summary>
        /// The rotational saturation value of the tracker.
        /// </summary>
        [HideInInspector]
        public double rotSaturation = 0.3;

        /// <summary>
        /// The calibration transform.
        /// </summary>
        [HideInInspector]
        public Transform calibBaseFrame;

        /// <summary>
        /// Whether to reset the skeleton pose when the tracking is removed.
        /// </summary>
        [HideInInspector]
        public bool resetOnDetach = true;

        [HideInInspector]
        public bool usePredefinedUntrackedBoneGains = true;

        [HideInInspector]
        public double defaultUntrackedBoneGain = 5.0;

        [SerializeField]
        [HideInInspector]
        public List<PairStringDouble> customUntrackedBoneGains = new List<PairStringDouble>();

        [HideInInspector]
        public bool autoAttach;

        public override IUnityComponent UnityComponent => m_component;

        public abstract void UpdateBoneMapping(XdeSkeletonDevice.SkeletonDeviceType deviceType);

        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// Unregisters the component's events so it holds no callbacks into a destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            if (m_component != null)
                m_component.UnregisterEvents();
        }

        /// <summary>
        /// The UCSkeletonTracker component presentation at Unity side.
        /// </summary>
        public UCSkeletonTracker Component => m_component;

        #region XdeBehaviour functions

        private void Reset()
        {
            targetSkeleton = GetComponent<XdeSkeleton>();
            device = GetComponent<XdeSkeletonDevice>();
        }

        void Awake()
        {
            // The permission filter is looked up once; call UpdatePermission again if the filter
            // component is added or removed later.
            UpdatePermission();
        }

        public bool CheckPermission()
        {
            // With no filter present permission is always granted.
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

        public async void OnSimulationStarted()
        {
            // Without permission neither the device is set nor auto-attach happens.
            if(CheckPermission())
            {
                // The device must be set before attaching, so this await comes first.
                await m_component.SetDevice();

                if (autoAttach)
                {
                    await AttachAsync();
                }
            }
        }

        public void OnSimulationEnded()
        {

        }

        /// <summary>
        /// Attach the XdeSkeletonTracker to the device.
        /// </summary>
        public async void Attach()
        {
            await AttachAsync();
        }

        /// <summary>
        /// Attach the XdeSkeletonTracker to the device.
        /// </summary>
        public async Task<bool> AttachAsync()
        {
            // Returns false when there is no component as well as when the attach fails.
            bool success = m_component != null;
            if (success)
                success = await m_component.Attach();
            return success;
        }

        /// <summary>
        /// Detach the XdeSkeletonTracker from the device.
        /// </summary>
        public async void Detach()
        {
            await DetachAsync();
        }

        /// <summary>
        /// Detach the XdeSkeletonTracker from the device.
        /// </summary>
        public async Task<bool> DetachAsync()
        {
            bool success = m_component != null;
            if (success)
                success = await m_component.Detach();
            return success;
        }

        public async void UpdateColocation()
        {
            await UpdateColocationAsync();
        }

        public async Task UpdateColocationAsync()
        {
            if (m_component != null)
                await m_component.UpdateColocation();
        }

        public async void UpdateTaus()
        {
            await UpdateTausAsync();
        }

        public async Task UpdateTausAsync()
        {
            if (m_component != null)
                await m_component.UpdateTaus();
        }

        public async void UpdateSaturation()
        {
            await UpdateSaturationAsync();
        }

        public async Task UpdateSaturationAsync()
        {
            if (m_component != null)
                await m_component.UpdateSaturation();
        }

        public async void UpdateUntrackedBoneGains()
        {
            await UpdateUntrackedBoneGainsAsync();
        }

        public async Task UpdateUntrackedBoneGainsAsync()
        {
            if (m_component != null)
                await m_component.UpdateUntrackedBoneGains();
        }

        public async void CalibrateRotationOffsets()
        {
            await CalibrateRotationOffsetsAsync();
        }

        public async Task CalibrateRotationOffsetsAsync()
        {
            if (m_component != null)
                await m_component.CalibrateRotationOffsets();
        }

        public async void ClearRotationOffsets()
        {
            await ClearRotationOffsetsAsync();
        }

        public async Task ClearRotationOffsetsAsync()
        {
            if (m_component != null)
                await m_component.ClearRotationOffsets();
        }

        void LateUpdate()
        {
            if (m_component != null)
            {
                // Writes while a base frame is set and once more on the frame it is cleared, so
                // the reset to world frame is sent.
                if (baseFrame != null || oldBaseFrame != null)
                    m_component.Write();
            }
            // Saved after the check so the next frame can detect that the base frame was removed.
            oldBaseFrame = baseFrame;
        }

        public async Task<bool> IsAttachedAsync()
        {
            bool attached = m_component != null;
            if (attached)
                attached = await m_component.IsAttached();
            return attached;
        }

        #endregion

        #region Pair struct

        [Serializable]
        public class PairIntString
        {
            public int index;
            public string name;
            public bool enable;

            public PairIntString(int i, string b)
            {
                index = i;
                name = b;
                enable = true;
            }
        }

        [Serializable]
        public class PairStringDouble
        {
            public string name;
            public double gain;

            public PairStringDouble(string b, double g)
            {
                name = b;
                gain = g;
            }
        }

        [Serializable]
        public class PairIntDisplacement
        {
            public int index;
            public Displacement disp;

            public PairIntDisplacement(int i, Displacement d)
            {
                index = i;
                disp = d;
            }
        }
        #endregion
    }
}
