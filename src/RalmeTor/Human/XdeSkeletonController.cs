/*
 * Unity component that drives skeleton targets through an injected UCSkeletonController. It holds
 * 14 target slots, each with an enable flag, a controller mode, a weight and a Transform, plus
 * file names and scale ratios for loading and saving targets. Every public operation has an async
 * void wrapper and an awaitable Async form, and each Async form does nothing when the component
 * was not injected. LateUpdate asks the component to write every frame, and an optional
 * IXdePermissionFilter on the same object decides what CheckPermission returns.
 */
using System;
using UnityEngine;
using Zenject;
using xde;
using xde_types.human;
using RalmeTor.Human.Component;

using xde.client.core;
using System.Threading.Tasks;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human
{
    [AddComponentMenu ("XDE/Human/Xde Skeleton Controller")]
    public class XdeSkeletonController : Core.XdeBehaviour, IXdePermissionUser
    {
        /// <summary>
        /// Per-target settings. Clear resets the flag, mode and weight but leaves the Transform in
        /// place, so cleared targets keep their scene objects.
        /// </summary>
        [Serializable]
        public class TargetParameters
        {
            public bool enabled;
            public controller_mode mode = controller_mode.disp;
            public double weight = 1.0;
            public Transform position;

            public void Clear()
            {
                enabled = false;
                // Mode is reset to the enum value 0, which need not be disp, the field's starting
                // value.
                mode = (controller_mode)0;
                // The float literal widens to the double 1.0, matching the field initializer.
                weight = 1.0f;
            }
        }

        //  Parameters
        [HideInInspector]
        public TargetParameters[] targets = new TargetParameters[14];
        /// <summary>
        /// File name and scale ratio handed to LoadTargetsAsync; the save pair below is handed to
        /// SaveTargetsAsync.
        /// </summary>
        [HideInInspector]
        public string loadFileName = "";
        [HideInInspector]
        public double loadScaleRatio = 1.0;
        [HideInInspector]
        public string saveFileName = "";
        [HideInInspector]
        public double saveScaleRatio = 1.0;

        //  Resouce
        [Inject] private UCSkeletonController m_component;
        /// <summary>
        /// Humanoid found on the same object by Reset; it is not read anywhere else in this file.
        /// </summary>
        public Core.XdeHumanoid humanoid;
        public Transform baseFrame;
        /// <summary>
        /// Cached by UpdatePermission; null means no filter, and CheckPermission then returns true.
        /// </summary>
        private IXdePermissionFilter permissionFilter = null;

        [Obsolete]
        [HideInInspector]
        public string clientId = "";

        /// <summary>
        /// Zenject calls this after injecting m_component; a behaviour disabled in the hierarchy is
        /// never registered.
        /// </summary>
        [Inject]
        private void Register ()
        {
            if (Core.XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override Core.Component.IUnityComponent UnityComponent { get { return m_component; } }
        public UCSkeletonController Component { get { return m_component; } }

        void Reset ()
        {
            humanoid = GetComponent<Core.XdeHumanoid>();
            // The array initializer makes only 14 null slots. Reset fills each slot with a new
            // TargetParameters whose Transform is a new child object named Target_0 to Target_13.
            // ClearTargets relies on this, since it calls Clear on every slot.
            targets = new TargetParameters[14];
            for (int i = 0 ; i < targets.Length ; ++i)
            {
                targets[i] = new TargetParameters();
                targets[i].position = new GameObject("Target_" + i).transform;
                targets[i].position.parent = this.transform;
            }
        }

        /// <summary>
        /// The filter is looked up once here, so a filter component added later is seen only after
        /// UpdatePermission runs again.
        /// </summary>
        void Awake()
        {
            UpdatePermission();
        }
        
        public bool CheckPermission()
        {
            bool res = true;

            if (permissionFilter != null)
            {
                res = permissionFilter.HasPermission();
            }

            return res;
        }

        public void UpdatePermission()
        {
            permissionFilter = GetComponent<IXdePermissionFilter>();
        }

        /// <summary>
        /// Unity calls LateUpdate after all Update calls of the frame, so Write runs after scripts
        /// have moved objects in that frame. Nothing is written when injection did not happen.
        /// </summary>
        void LateUpdate()
        {
            if (m_component != null)
                m_component.Write();
        }

        public void ClearTargets()
        {
            for (int i = 0 ; i < targets.Length ; ++i)
            {
                targets[i].Clear();
            }
        }

        public async void LoadTargets()
        {
            await LoadTargetsAsync();
        }

        public async Task LoadTargetsAsync () 
        {
            if (m_component != null) 
            {
                await m_component.LoadTargetsAsync( loadFileName, loadScaleRatio );
            }
        }

        public async void SaveTargets()
        {
            await SaveTargetsAsync();
        }

        public async Task SaveTargetsAsync ()
        {
            if (m_component != null)
            {
                await m_component.SaveTargetsAsync( saveFileName, saveScaleRatio );
            }
        }

        /// <summary>
        /// boneId is passed through unchecked; its meaning and range are left to the component.
        /// </summary>
        public async void SetTargetMode (int boneId, controller_mode mode) {
            
            await SetTargetModeAsync(boneId, mode);
        }

        public async Task SetTargetModeAsync (int boneId, controller_mode mode)
        {
            if (m_component != null) 
            {
                await m_component.SetTargetModeAsync(boneId, mode);
            }
        }

        /// <summary>
        /// The parameterless forms pass no bone id and leave the choice of affected targets to the
        /// component.
        /// </summary>
        public async void SetTargetModes ()
        {
            await SetTargetModesAsync();
        }

        public async Task SetTargetModesAsync ()
        {
            if (m_component != null)
            {
                await m_component.SetTargetModesAsync();
            }
        }

        public async void SetTargetWeight (int boneId, double weight) {
            await SetTargetWeightAsync(boneId, weight);
        }

        public async Task SetTargetWeightAsync (int boneId, double weight)
        {
            if (m_component != null) 
            {
                await m_component.SetTargetWeightAsync(boneId, weight);
            }
        }

        public async void SetTargetWeights ()
        {
            await SetTargetWeightsAsync();
        }

        public async Task SetTargetWeightsAsync ()
        {
            if (m_component != null)
            {
                await m_component.SetTargetWeightsAsync();
            }
        }

        public async void EnableTarget (int boneId) {
            await EnableTargetAsync(boneId);
        }

        public async Task EnableTargetAsync (int boneId)
        {
            if (m_component != null) 
            {
                await m_component.EnableTargetAsync(boneId);
            }
        }

        public async void EnableTargetAtSkeletonPos (int boneId) {
            await EnableTargetAtSkeletonPosAsync(boneId);
        }

        public async Task EnableTargetAtSkeletonPosAsync (int boneId)
        {
            if (m_component != null) 
            {
                await m_component.EnableTargetAtSkeletonPosAsync(boneId);
            }
        }

        public async void DisableTarget (int boneId) {
            await DisableTargetAsync(boneId);
        }

        public async Task DisableTargetAsync (int boneId)
        {
            if (m_component != null) 
            {
                await m_component.DisableTargetAsync(boneId);
            }
        }

        public async void SetTargetPosAtSkeletonPos (int boneId) {
            await SetTargetPosAtSkeletonPosAsync(boneId);
        }

        public async Task SetTargetPosAtSkeletonPosAsync (int boneId)
        {
            if (m_component != null) 
            {
                await m_component.SetTargetPosAtSkeletonPosAsync(boneId);
            }
        }

        public async void SetTargetPosAtSkeletonPos ()
        {
            await SetTargetPosAtSkeletonPosAsync();
        }

        public async Task SetTargetPosAtSkeletonPosAsync ()
        {
            if (m_component != null)
            {
                await m_component.SetTargetPosAtSkeletonPosAsync();
            }
        }

        public async void SetSkeletonPosAsTargets ()
        {
            await SetSkeletonPosAsTargetsAsync();
        }

        public async Task SetSkeletonPosAsTargetsAsync ()
        {
            if (m_component != null)
            {
                await m_component.SetSkeletonPosAsTargetsAsync();
            }
        }
    }
}
