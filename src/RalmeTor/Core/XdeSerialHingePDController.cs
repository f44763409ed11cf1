/*
 * Holds per-hinge PD control settings for a serial hinge joint and passes enable and disable
 * changes to an injected component while the simulation is active. The per-hinge lists are indexed
 * by hinge id and sized by ResetParameters from the target joint's hinge count. A hinge's control
 * is enabled only when both the whole-control flag and its own flag are true; in every other case
 * DisableControl is sent. Outside an active simulation the setters only store the flags, and
 * nothing is sent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Serial Hinge PD Controller")]
    public class XdeSerialHingePDController : XdeBehaviour
    {
        [Inject]
        XsmSceneManager m_sceneManager;
        [Inject]
        UCSerialHingePDController m_component;

        [HideInInspector]
        public XdeSerialHinge targetJoint;
        [HideInInspector]
        public xde_types.core.coupling_mode mode;

        [HideInInspector]
        public List<double> desiredPosition = new List<double>();
        [HideInInspector]
        public List<double> desiredVelocity = new List<double>();
        [HideInInspector]
        public List<double> proportionalGain = new List<double>();
        [HideInInspector]
        public List<double> derivedGain = new List<double>();
        [HideInInspector]
        public List<double> initialDesiredPosition = new List<double>();
        [HideInInspector]
        [SerializeField]
        private List<bool> controlEnabled = new List<bool>();

        [HideInInspector]
        [SerializeField]
        private bool wholeControlEnabled = false;

        public override IUnityComponent UnityComponent => m_component;

        [Inject]
        private void Register()
        {
            // Only a behaviour enabled in the hierarchy is registered with the component, so a
            // disabled one gets no server-side counterpart.
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so the hinge on
        /// the same object becomes the target and the lists are sized to it.
        /// </summary>
        private void Reset()
        {
            targetJoint = GetComponent<XdeSerialHinge>();
            ResetParameters();
        }

        public List<bool> ControlEnabled => controlEnabled;

        public bool IsControlEnabled(int jointId)
        {
            // Negative or too-large ids read as disabled instead of throwing.
            if (jointId < 0 || jointId >= controlEnabled.Count)
                return false;
            return controlEnabled[jointId];
        }

        public async void SetControlEnabled(int jointId, bool value)
        {
            await SetControlEnabledAsync(jointId, value);
        }

        public async Task SetControlEnabledAsync(int jointId, bool value)
        {
            // An out-of-range id is ignored: nothing is stored and nothing is sent.
            if (jointId < 0 || jointId >= controlEnabled.Count)
                return;
            controlEnabled[jointId] = value;
            if (m_sceneManager != null && m_sceneManager.SimulationState == SIMULATION_STATE.ACTIVE
                && m_component != null)
            {
                // The per-hinge value counts only under the whole-control switch, so with
                // wholeControlEnabled false, passing true still sends DisableControl.
                if (wholeControlEnabled && value)
                    await m_component.EnableControl(jointId);
                else
                    await m_component.DisableControl(jointId);
            }
        }

        public bool IsWholeControlEnabled()
        {
            return wholeControlEnabled;
        }

        public async void SetWholeControlEnabled(bool value)
        {
            await SetWholeControlEnabledAsync(value);
        }

        public async Task SetWholeControlEnabledAsync(bool value)
        {
            wholeControlEnabled = value;
            if (m_sceneManager != null && m_sceneManager.SimulationState == SIMULATION_STATE.ACTIVE
                && m_component != null)
            {
                // Every hinge's state is sent again, so turning whole control back on re-enables
                // only the hinges whose own flag is still true.
                for (int i = 0; i < controlEnabled.Count; i++)
                {
                    if (wholeControlEnabled && controlEnabled[i])
                        await m_component.EnableControl(i);
                    else
                        await m_component.DisableControl(i);
                }
            }
        }

        public void Write()
        {
            if (m_component != null)
                m_component.Write();
        }

        public void ResetParameters()
        {
            if (targetJoint != null)
            {
                desiredPosition.Clear();
                desiredVelocity.Clear();
                proportionalGain.Clear();
                derivedGain.Clear();
                initialDesiredPosition.Clear();
                controlEnabled.Clear();
                // Each hinge gets position 0, velocity 0, proportional gain 100, derived gain 10
                // and control enabled; with a null targetJoint all lists stay as they were.
                for (int i = 0; i < targetJoint.GetNumHinge(); i++)
                {
                    desiredPosition.Add(0);
                    desiredVelocity.Add(0);
                    proportionalGain.Add(100);
                    derivedGain.Add(10);
                    initialDesiredPosition.Add(0);
                    controlEnabled.Add(true);
                }
            }
        }
    }
}
