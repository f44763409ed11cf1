/*
 * Chooses, for the current application mode and requested view type, which cameras are active,
 * which one is displayed and which one has priority, using three CameraRuleEngine instances built
 * from the same rule objects. Assigning Parameters drives everything: a switch into LAUNCHER
 * resets the state. A change of view type, mode or camera list reruns the engines unless a state
 * transition is under way. Run computes the active cameras first, then the displayed and priority
 * cameras, and both of these must be among the active ones. Listeners hear of changes through the
 * activation delegate and events, each raised only when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.XR.CoreUtils.Collections;
using UnityEngine;

namespace XRTwin.AppLogic.Scene.Cameras
{
    public class CameraSelector
    {
        private readonly CameraRuleEngine m_activeCameraEngine;
        private readonly CameraRuleEngine m_displayedCameraEngine;
        private readonly CameraRuleEngine m_priorityCameraEngine;

        /// <summary>
        /// The same list object is handed to the activation delegate and to ActivatedCameraChanged
        /// listeners. It is replaced, not mutated, on each change, except in OnReset, which clears
        /// it in place so holders of the old reference see it empty.
        /// </summary>
        private List<CameraData> m_activeCameras;
        private CameraData m_displayedCamera;
        private CameraData m_priorityCamera;

        private CameraSelectorParameters m_parameters;

        private Action<IReadOnlyList<CameraData>> m_activateCamerasDelegate;

        public event Action<IReadOnlyList<CameraData>> ActivatedCameraChanged;
        public event Action<CameraData> PriorityCameraChanged;
        public event Action<CameraData> DisplayedCameraChanged;
        public event Action Reset;

        public IReadOnlyList<CameraData> ActiveCameras => m_activeCameras;

        /// <summary>
        /// The setter compares with CameraData.Equals, so assigning an equal value raises no
        /// DisplayedCameraChanged. OnReset writes the field directly and also raises none.
        /// </summary>
        public CameraData DisplayedCamera
        {
            get => m_displayedCamera;
            private set
            {
                if (!m_displayedCamera.Equals(value))
                {
                    m_displayedCamera = value;
                    OnDisplayedCameraChange(m_displayedCamera);
                }
            }
        }
        public CameraData PriorityCamera
        {
            get => m_priorityCamera;
            private set
            {
                if (!m_priorityCamera.Equals(value))
                {
                    m_priorityCamera = value;
                    OnPriorityCameraChange(m_priorityCamera);
                }
            }
        }

        public CameraSelectorParameters Parameters
        {
            get => m_parameters;
            // The first branch runs only when the mode changes into LAUNCHER; it stores the value
            // and resets without running the engines. Otherwise the value is stored only when view
            // type, mode or camera list differ. A value that differs only in IsInStateTransition
            // is not stored, so the flag set by OnStateExit stays until one of those fields
            // changes. When the stored flag is false, Run recomputes at once.
            set
            {
                if (m_parameters.ApplicationMode != value.ApplicationMode
                    && value.ApplicationMode == XRApplicationMode.LAUNCHER)
                {
                    m_parameters = value;
                    OnReset();
                }
                else if (m_parameters.RequestedViewType != value.RequestedViewType
                     || m_parameters.ApplicationMode != value.ApplicationMode
                     || !CameraData.AreListEqual(m_parameters.CameraDatas, value.CameraDatas))
                {
                    m_parameters = value;

                    if (!m_parameters.IsInStateTransition)
                    {
                        Run();
                    }
                }
            }
        }

        public CameraSelector(Action<IReadOnlyList<CameraData>> p_activateCamerasDelegate)
        {
            m_activeCameras = new List<CameraData>();
            // The initial LAUNCHER mode makes IsValid false, so nothing is computed until
            // Parameters moves to another mode.
            m_parameters = new CameraSelectorParameters(XRApplicationMode.LAUNCHER, false, ViewType.DESKTOP, new ReadOnlyList<CameraData>(new List<CameraData>()));

            ConfigureCameraRules(out List<CameraRule> activeCameraRules, out List<CameraRule> displayedCameraRules, out List<CameraRule> priorityCameraRules);

            // Only the active engine accepts several cameras. For displayed and priority the
            // single-camera flag only adds a warning, and Run keeps the first result.
            m_activeCameraEngine = new CameraRuleEngine($"Active", activeCameraRules, false);
            m_displayedCameraEngine = new CameraRuleEngine($"Displayed", displayedCameraRules, true);
            m_priorityCameraEngine = new CameraRuleEngine($"Priority", priorityCameraRules, true);

            this.m_activateCamerasDelegate = p_activateCamerasDelegate;
        }

        /// <summary>
        /// Replaces the list without raising events, so the next Run reports the active cameras as
        /// changed whenever it finds any.
        /// </summary>
        public void ResetActiveCameras()
        {
            m_activeCameras = new List<CameraData>();
        }

        private void Run()
        {
            // A failing IsValid leaves all three selections as they were.
            if (!m_parameters.IsValid())
            {
                return;
            }

            // -------------------------------
            // Evaluate Context
            XRApplicationMode currentApplicationMode = m_parameters.ApplicationMode;
            ViewType requestedViewType = m_parameters.RequestedViewType;
            // The current view type comes from the camera displayed before this run, so one run
            // changes which rules match the next. Example: in SIMULATION with DESKTOP requested
            // while a VR camera is displayed, the displayed engine picks a DESKTOP VIEWER camera.
            // The next run then matches the rule with DESKTOP current and picks a DESKTOP ACTOR
            // PLAY camera.
            ViewType? curentViewType = !m_displayedCamera.IsValid() ? null : m_displayedCamera.ViewType;

            Context context = new Context(currentApplicationMode, requestedViewType, curentViewType);

            // -------------------------------
            // Active Cameras

            SetActiveCameras(m_activeCameraEngine.Run(context, m_parameters.CameraDatas));

            // -------------------------------
            // Displayed Camera

            List<CameraData> filteredCameraDatas = m_displayedCameraEngine.Run(context, m_parameters.CameraDatas);
            // Takes the earliest camera, in CameraDatas order, that passes a filter; with none,
            // default is set and the check below is skipped.
            DisplayedCamera = filteredCameraDatas.Count <= 0 ? default : filteredCameraDatas[0];

            // The displayed camera must be active. The exception is thrown after DisplayedCamera
            // has been assigned and its event raised, and before the priority camera is computed.
            if (DisplayedCamera.IsValid())
            {
                if (!ActiveCameras.Contains(DisplayedCamera))
                {
                    throw new Exception($"{GetType().Name} : m_activeCameras does not contain m_displayedCamera. the displayed camera must be active. {DisplayedCamera.ToString()}");
                }
            }

            // -------------------------------
            // Priority Camera

            filteredCameraDatas = m_priorityCameraEngine.Run(context, m_parameters.CameraDatas);
            // The priority rules differ from the displayed ones only in SIMULATION with DESKTOP
            // requested while VR is displayed. There, priority goes to the VR ACTOR camera while
            // the display goes to the DESKTOP VIEWER one.
            PriorityCamera = filteredCameraDatas.Count <= 0 ? default : filteredCameraDatas[0];

            if (PriorityCamera.IsValid())
            {
                if (!ActiveCameras.Contains(PriorityCamera))
                {
                    throw new Exception($"{GetType().Name} : m_activeCameras does not contain m_priorityCamera. the priority camera must be active. {PriorityCamera.ToString()}");
                }
            }
        }

        private void SetActiveCameras(List<CameraData> p_activesCameras)
        {
            // AreListEqual decides whether anything changed. On a change the delegate runs before
            // ActivatedCameraChanged, and both receive the new list.
            if (!CameraData.AreListEqual(m_activeCameras, p_activesCameras))
            {
                m_activeCameras = p_activesCameras;
                m_activateCamerasDelegate?.Invoke(m_activeCameras);
                OnActivatedCameraChange(m_activeCameras);
            }
        }

        /// <summary>
        /// Mutates the stored struct's flag, so Run does nothing until a Parameters assignment
        /// stores a value with the flag false. The active list is replaced without raising events.
        /// </summary>
        public void OnStateExit()
        {
            m_parameters.IsInStateTransition = true;
            m_activeCameras = new List<CameraData>();
        }

        /// <summary>
        /// Resets fields directly, bypassing the property setters, so only Reset is raised; the
        /// activation delegate is not called.
        /// </summary>
        private void OnReset()
        {
            m_activeCameras.Clear();

            m_displayedCamera = default;
            m_priorityCamera = default;

            Reset?.Invoke();
        }

        /// <summary>
        /// Each rule object is shared by the lists that add it. The active list holds every rule of
        /// the other two lists. Because Run gives all three engines the same context and camera
        /// list, any displayed or priority camera has also passed an active filter, which keeps the
        /// containment checks in Run satisfied.
        /// </summary>
        private void ConfigureCameraRules(out List<CameraRule> p_activeCameraRules, out List<CameraRule> p_displayedCameraRules, out List<CameraRule> p_priorityCameraRules)
        {
            p_activeCameraRules = new List<CameraRule>();
            p_displayedCameraRules = new List<CameraRule>();
            p_priorityCameraRules = new List<CameraRule>();

            // RULES

            // DESIGN
            CameraRule designToDesk = new CameraRule(new ContextCondition(XRApplicationMode.DESIGN, ViewType.DESKTOP, null),
                new CameraFilter(ViewType.DESKTOP, Role.ACTOR, Mode.EDITOR));

            CameraRule designVRRequestToDesk = new CameraRule(new ContextCondition(XRApplicationMode.DESIGN, ViewType.DESKTOP, ViewType.VR),
                new CameraFilter(ViewType.DESKTOP, Role.ACTOR, Mode.EDITOR));

            CameraRule designDeskRequestToDesk = new CameraRule(new ContextCondition(XRApplicationMode.DESIGN, ViewType.DESKTOP, ViewType.DESKTOP),
                new CameraFilter(ViewType.DESKTOP, Role.ACTOR, Mode.EDITOR));
            
            // SIMU
            CameraRule simuDesktopToDesk = new CameraRule(new ContextCondition(XRApplicationMode.SIMULATION, ViewType.DESKTOP, null),
                new CameraFilter(ViewType.DESKTOP, Role.ACTOR, Mode.PLAY));

            CameraRule simuVRToVR = new CameraRule(new ContextCondition(XRApplicationMode.SIMULATION, ViewType.VR, null),
                new CameraFilter(ViewType.VR, Role.ACTOR, Mode.PLAY));

            CameraRule simuDesktopRequestToDesk = new CameraRule(new ContextCondition(XRApplicationMode.SIMULATION, ViewType.DESKTOP, ViewType.DESKTOP),
                new CameraFilter(ViewType.DESKTOP, Role.ACTOR, Mode.PLAY));

            CameraRule simuVRRequestToVR = new CameraRule(new ContextCondition(XRApplicationMode.SIMULATION, ViewType.VR, ViewType.VR),
                new CameraFilter(ViewType.VR, Role.ACTOR, Mode.PLAY));

            // In SIMULATION with DESKTOP requested while VR is displayed, this rule and the next
            // both apply, selecting a DESKTOP VIEWER and a VR ACTOR camera at once.
            CameraRule simuDesktopRequestVRToDesk = new CameraRule(new ContextCondition(XRApplicationMode.SIMULATION, ViewType.DESKTOP, ViewType.VR),
                new CameraFilter(ViewType.DESKTOP, Role.VIEWER, Mode.PLAY));
            
            CameraRule simuDesktopRequestVRToVR = new CameraRule(new ContextCondition(XRApplicationMode.SIMULATION, ViewType.DESKTOP, ViewType.VR),
                new CameraFilter(ViewType.VR, Role.ACTOR, Mode.PLAY));
            
            CameraRule simuVRRequestDesktopToVR = new CameraRule(new ContextCondition(XRApplicationMode.SIMULATION, ViewType.VR, ViewType.DESKTOP),
                new CameraFilter(ViewType.VR, Role.ACTOR, Mode.PLAY));

            // REPORTING
            CameraRule reportingDesktopToDesk = new CameraRule(new ContextCondition(XRApplicationMode.REPORTING, ViewType.DESKTOP, null),
                new CameraFilter(ViewType.DESKTOP, Role.VIEWER, Mode.EDITOR));

            CameraRule reportingDesktopRequestDesktopToDesk = new CameraRule(new ContextCondition(XRApplicationMode.REPORTING, ViewType.DESKTOP, ViewType.DESKTOP),
                new CameraFilter(ViewType.DESKTOP, Role.VIEWER, Mode.EDITOR));

            CameraRule reportingVRRequestVRToDesk = new CameraRule(new ContextCondition(XRApplicationMode.REPORTING, ViewType.VR, ViewType.VR),
                new CameraFilter(ViewType.VR, Role.VIEWER, Mode.EDITOR));

            CameraRule reportingVRRequestDesktopToDesk = new CameraRule(new ContextCondition(XRApplicationMode.REPORTING, ViewType.VR, ViewType.DESKTOP),
                new CameraFilter(ViewType.VR, Role.VIEWER, Mode.EDITOR));

            CameraRule reportingDesktopRequestVRToDesk = new CameraRule(new ContextCondition(XRApplicationMode.REPORTING, ViewType.DESKTOP, ViewType.VR),
                new CameraFilter(ViewType.DESKTOP, Role.VIEWER, Mode.EDITOR));

            p_activeCameraRules.Add(designToDesk);
            p_activeCameraRules.Add(designVRRequestToDesk);
            p_activeCameraRules.Add(simuDesktopToDesk);
            p_activeCameraRules.Add(simuVRToVR);
            p_activeCameraRules.Add(simuDesktopRequestVRToDesk);
            p_activeCameraRules.Add(simuDesktopRequestVRToVR);
            p_activeCameraRules.Add(simuVRRequestDesktopToVR);
            p_activeCameraRules.Add(reportingDesktopToDesk);
            p_activeCameraRules.Add(reportingVRRequestDesktopToDesk);
            p_activeCameraRules.Add(reportingDesktopRequestVRToDesk);
            p_activeCameraRules.Add(reportingDesktopRequestDesktopToDesk);
            p_activeCameraRules.Add(reportingVRRequestVRToDesk);
            p_activeCameraRules.Add(designDeskRequestToDesk);
            p_activeCameraRules.Add(simuDesktopRequestToDesk);
            p_activeCameraRules.Add(simuVRRequestToVR);

            p_displayedCameraRules.Add(designToDesk);
            p_displayedCameraRules.Add(designVRRequestToDesk);
            p_displayedCameraRules.Add(simuDesktopToDesk);
            p_displayedCameraRules.Add(simuVRToVR);
            p_displayedCameraRules.Add(simuDesktopRequestVRToDesk);
            p_displayedCameraRules.Add(simuVRRequestDesktopToVR);
            p_displayedCameraRules.Add(reportingDesktopToDesk);
            p_displayedCameraRules.Add(reportingVRRequestDesktopToDesk);
            p_displayedCameraRules.Add(reportingDesktopRequestVRToDesk);
            p_displayedCameraRules.Add(reportingDesktopRequestDesktopToDesk);
            p_displayedCameraRules.Add(reportingVRRequestVRToDesk);
            p_displayedCameraRules.Add(designDeskRequestToDesk);
            p_displayedCameraRules.Add(simuDesktopRequestToDesk);
            p_displayedCameraRules.Add(simuVRRequestToVR);

            p_priorityCameraRules.Add(designToDesk);
            p_priorityCameraRules.Add(designVRRequestToDesk);
            p_priorityCameraRules.Add(simuDesktopToDesk);
            p_priorityCameraRules.Add(simuVRToVR);
            p_priorityCameraRules.Add(simuDesktopRequestVRToVR);
            p_priorityCameraRules.Add(simuVRRequestDesktopToVR);
            p_priorityCameraRules.Add(reportingDesktopToDesk);
            p_priorityCameraRules.Add(reportingVRRequestDesktopToDesk);
            p_priorityCameraRules.Add(reportingDesktopRequestVRToDesk);
            p_priorityCameraRules.Add(reportingDesktopRequestDesktopToDesk);
            p_priorityCameraRules.Add(reportingVRRequestVRToDesk);
            p_priorityCameraRules.Add(designDeskRequestToDesk);
            p_priorityCameraRules.Add(simuDesktopRequestToDesk);
            p_priorityCameraRules.Add(simuVRRequestToVR);
        }

        private void OnActivatedCameraChange(IReadOnlyList<CameraData> p_cameraDatas)
        {
            Debug.Log(CameraData.ToString($"{GetType().Name} - ACTIVE CAMERA changed ", m_activeCameras));

            ActivatedCameraChanged?.Invoke(p_cameraDatas);
        }

        private void OnPriorityCameraChange(CameraData p_cameraData)
        {
            Debug.Log($"{GetType().Name} - PRIORITY CAMERA changed : {p_cameraData.ToString()}");

            PriorityCameraChanged?.Invoke(p_cameraData);
        }

        private void OnDisplayedCameraChange(CameraData p_cameraData)
        {
            Debug.Log($"{GetType().Name} - DISPLAYED CAMERA changed : {p_cameraData.ToString()}");

            DisplayedCameraChanged?.Invoke(p_cameraData);
        }

        /// <summary>
        /// A mutable struct copied by value: callers assigning Parameters pass a copy, and
        /// OnStateExit changes only the selector's stored copy.
        /// </summary>
        public struct CameraSelectorParameters
        {
            public XRApplicationMode ApplicationMode;
            public bool IsInStateTransition;
            public ViewType RequestedViewType;
            public IReadOnlyList<CameraData> CameraDatas;

            public CameraSelectorParameters(XRApplicationMode p_applicationMode, bool p_isInStateTransition, ViewType p_requestedViewType, IReadOnlyList<CameraData> p_activeCameras)
            {
                ApplicationMode = p_applicationMode;
                IsInStateTransition = p_isInStateTransition;
                RequestedViewType = p_requestedViewType;
                CameraDatas = p_activeCameras;
            }

            /// <summary>
            /// Computation is allowed only outside LAUNCHER mode and outside a state transition.
            /// </summary>
            public bool IsValid()
            {
                if (ApplicationMode != XRApplicationMode.LAUNCHER && !IsInStateTransition)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
