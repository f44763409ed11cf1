/*
 * Connects Unity behaviours for human-tracking devices and human skeleton models to components of
 * a simulation client. Each class pairs a behaviour with a client component. Registration links
 * the behaviour and hands the wrapper to the manager, Create asks the client for the component,
 * and Configure copies behaviour fields onto the component's properties. Read, or an async client
 * call, then moves data back into the behaviour. The skeleton classes also have an editor path,
 * CreateInNoPlayModeAsync followed by ConfigureInNoPlayMode, which resolves references through
 * ComponentForResolve instead of Component. The multi-Kinect device keeps its list of reference
 * poses aligned with its enabled sub-devices.
 */
namespace RalmeTor.Human.Component
{
    using Core;
    using Core.Component;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Threading.Tasks;
    using Monitoring;
    using UnityEngine;
    using xde.client;
    using xde.client.core;
    using xde.client.human;
    using xde.unity.math;
    using xde_types.human;
    using Vector3 = UnityEngine.Vector3;

    /// <summary>
    /// Links a multi-Kinect behaviour to a MultiKinectSkeletonDevice client component and feeds
    /// that component its sub-devices, their reference poses and a fusion distance.
    /// </summary>
    public class UCMultiKinectSkeletonDevice : UCSkeletonDeviceComponent
    {
        /// <summary>
        /// Typed copy of the behaviour that is also stored in the base m_behaviour field, so the
        /// Kinect-specific fields (kinectDevices, kinectRefs, maxFusionDistance) can be read
        /// without casting.
        /// </summary>
        private XdeMultiKinectSkeletonDevice m_kinect_behaviour;

        private MultiKinectSkeletonDevice m_kinect;
        public override SkeletonDevice ClientComponent => m_kinect;

        public MultiKinectSkeletonDevice ClientKinectComponent => m_kinect;

        public override IClientComponent ICComponent
        {
            get => m_kinect;
            // Because the setter uses `as`, assigning a component of any other type leaves
            // m_kinect null instead of throwing.
            set => m_kinect = value as MultiKinectSkeletonDevice;
        }

        public override long GetDeviceId()
        {
            // Needs m_kinect to be set by Create or by ICComponent first. Before that, or after
            // Destroy, this call throws NullReferenceException.
            return m_kinect.getId();
        }

        public void RegisterBehaviour(XdeMultiKinectSkeletonDevice behaviour)
        {
            m_kinect_behaviour = behaviour;
            // Both fields refer to the same object, so base-class code that reads m_behaviour sees
            // this device's behaviour.
            m_behaviour = behaviour;
            // When no manager is set yet, this call registers nothing.
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
        {
            // The behaviour's Id is passed as the external ID. The cast throws
            // InvalidCastException if the client returns a component of another type.
            m_kinect = (MultiKinectSkeletonDevice) m_manager.Client.CreateComponentWithExternalID(MultiKinectSkeletonDevice.Type,
                this.m_behaviour.Id);
        }

        public override void Configure()
        {
            m_kinect.p_max_fusion_distance = m_kinect_behaviour.maxFusionDistance;
            // Only the positions list is cleared before it is rebuilt, so calling Configure again
            // does not pile up reference poses.
            m_kinect.p_kinect_refs.positions.Clear();
            for (int i = 0; i < m_kinect_behaviour.kinectDevices.Count; i++)
            {
                // Disabled devices are skipped for both lists, so entry k of kinect_devices and
                // entry k of positions always describe the same device. Example: devices [A,
                // B(disabled), C] with refs [rA, rB, rC] produce devices [A, C] and positions [rA,
                // rC].
                if (XdeBehaviour.EnabledInHierarchy(m_kinect_behaviour.kinectDevices[i]))
                {
                    m_kinect.kinect_devices.Add(m_kinect_behaviour.kinectDevices[i].KinectComponent.ClientKinectComponent);
                    // Refs are matched to devices by their index in the behaviour lists. A device
                    // with no ref at its index gets the identity displacement. Example: with 3
                    // devices and 2 refs, the third device gets identity.
                    if (i < m_kinect_behaviour.kinectRefs.Count)
                    {
                        m_kinect.p_kinect_refs.positions.Add(Displacement.FromTransformWorld(m_kinect_behaviour.kinectRefs[i]));
                    }
                    else
                    {
                        m_kinect.p_kinect_refs.positions.Add(Displacement.identity);
                    }
                }
            }

            // This compares the raw list sizes, disabled devices included. The warning does not
            // change the lists, and refs beyond the device count are never read by the loop above.
            if (m_kinect_behaviour.kinectRefs.Count != m_kinect_behaviour.kinectDevices.Count)
            {
                Debug.LogWarning("MultiKinect devices and refs don't have the same size.");
            }
        }

        public override void GenericConfigure()
        {
            // Applies the behaviour's generic component data to the client component. This step is
            // separate from the Kinect-specific settings in Configure.
            m_kinect.FillComponentData(m_behaviour.GetComponentData());
        }

        public override void Destroy()
        {
            // The base teardown runs while m_kinect still holds the component; the field is
            // cleared only afterwards.
            base.Destroy();
            m_kinect = null;
        }

        public async Task UpdateKinectRefs()
        {
            // When the component does not exist or the simulation is not ACTIVE, nothing is
            // rebuilt or sent, and the returned task completes at once.
            if (m_kinect!= null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                // The list is rebuilt with the same enabled-device filter and identity fallback
                // that Configure applies.
                m_kinect.p_kinect_refs.positions.Clear();
                for (int i = 0; i < m_kinect_behaviour.kinectDevices.Count; i++)
                {
                    if (!XdeBehaviour.EnabledInHierarchy(m_kinect_behaviour.kinectDevices[i]))
                    {
                        continue;
                    }
                    m_kinect.p_kinect_refs.positions.Add(i < m_kinect_behaviour.kinectRefs.Count
                        ? Displacement.FromTransformWorld(m_kinect_behaviour.kinectRefs[i])
                        : Displacement.identity);
                }
                // Sends the rebuilt reference list to the device through the client and completes
                // when that call completes.
                await m_kinect.call_setKinectRefsAsync(m_kinect.p_kinect_refs);
            }
        }
    }

    /// <summary>
    /// Points a monitor component at a multi-Kinect device and a body id, and on each Read copies
    /// the fused body and the per-sensor unfused bodies into the behaviour's lists.
    /// </summary>
    public class UCMultiKinectSkeletonDeviceMonitor :
        UnityComponent<MultiKinectSkeletonDeviceMonitor, XdeMultiKinectSkeletonDeviceMonitor>
    {
        /// <summary>
        /// This buffer is filled by reference on every Read and kept between calls rather than
        /// allocated each time. The same holds for unfused_bodies below.
        /// </summary>
        private xde_types.vector_vector3f fused_body = new xde_types.vector_vector3f();

        private xde_types.vector_vector_vector3f unfused_bodies = new xde_types.vector_vector_vector3f();

        public override void Configure()
        {
            // When the device is disabled in the hierarchy, multi_kinect keeps whatever value it
            // already had, while the body id is still set.
            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.device))
            {
                m_icc.multi_kinect = m_behaviour.device.KinectComponent.ClientKinectComponent;
            }

            m_icc.p_body_id = m_behaviour.bodyId;
        }

        public override void Read()
        {
            m_icc.read_fused_body(ref fused_body);
            // The behaviour list is cleared and then refilled, so after Read it holds exactly the
            // points from the latest read.
            m_behaviour.fused_body.Clear();
            for (int i = 0; i < fused_body.positions.Count; i++)
            {
                m_behaviour.fused_body.Add(fused_body.positions[i]);
            }

            m_icc.read_unfused_bodies(ref unfused_bodies);
            // Inner lists are emptied but never removed, so the outer count never shrinks.
            // Example: 3 bodies last frame and 2 now leave the third list present but empty.
            for (int s = 0; s < m_behaviour.unfused_bodies.Count; s++)
            {
                m_behaviour.unfused_bodies[s].Clear();
            }
            for (int i = 0; i < unfused_bodies.data.Count; i++)
            {
                // i grows by one per step and the list already holds entries for every lower
                // index, so this adds exactly one new list whenever i equals the current Count.
                if (m_behaviour.unfused_bodies.Count <= i)
                {
                    m_behaviour.unfused_bodies.Add(new List<Vector3>());
                }
                for (int j = 0; j < unfused_bodies.data[i].positions.Count; j++)
                {
                    m_behaviour.unfused_bodies[i].Add(unfused_bodies.data[i].positions[j]);
                }
            }
        }
    }

    /// <summary>
    /// Links an OpenVR behaviour to an OpenVRSkeletonDevice client component created with the
    /// behaviour's Id as its external ID.
    /// </summary>
    public class UCOpenVRSkeletonDevice : UCSkeletonDeviceComponent
    {
        private XdeOpenVRSkeletonDevice m_openvr_behaviour;

        private OpenVRSkeletonDevice m_openvr;
        public override SkeletonDevice ClientComponent => m_openvr;

        public override IClientComponent ICComponent
        {
            get => m_openvr;
            // As in the other device wrappers, a component of another type leaves m_openvr null.
            set => m_openvr = value as OpenVRSkeletonDevice;
        }

        public override long GetDeviceId()
        {
            return m_openvr.getId();
        }

        public void RegisterBehaviour(XdeOpenVRSkeletonDevice behaviour)
        {
            m_openvr_behaviour = behaviour;
            m_behaviour = behaviour;
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
        {
            m_openvr = (OpenVRSkeletonDevice) m_manager.Client.CreateComponentWithExternalID(OpenVRSkeletonDevice.Type,
                m_openvr_behaviour.Id);
        }

        public override void Configure()
        {
            // The behaviour's userId is written to the component's p_device_id property.
            m_openvr.p_device_id = m_openvr_behaviour.userId;
            m_openvr.p_use_tracker_roles = m_openvr_behaviour.useTrackerRoles;
        }
        
        public override void GenericConfigure()
        {
            m_openvr.FillComponentData(m_behaviour.GetComponentData());
        }
        
        public override void Destroy()
        {
            // Only the reference is cleared here. Afterwards GetDeviceId throws and
            // ClientComponent returns null.
            m_openvr = null;
        }
    }

    /// <summary>
    /// Links an Optitrack behaviour to an OptitrackSkeletonDevice client component created with the
    /// behaviour's Id as its external ID.
    /// </summary>
    public class UCOptitrackSkeletonDevice : UCSkeletonDeviceComponent
    {
        private XdeOptitrackSkeletonDevice m_optitrack_behaviour;

        private OptitrackSkeletonDevice m_optitrack;
        public override SkeletonDevice ClientComponent => m_optitrack;

        public override IClientComponent ICComponent
        {
            get => m_optitrack;
            set => m_optitrack = value as OptitrackSkeletonDevice;
        }

        public override long GetDeviceId()
        {
            return m_optitrack.getId();
        }

        public void RegisterBehaviour(XdeOptitrackSkeletonDevice behaviour)
        {
            m_optitrack_behaviour = behaviour;
            m_behaviour = behaviour;
            if (m_manager != null)
            {
                m_manager.RegisterComponent(this);
            }
        }

        public override void Create()
        {
            m_optitrack = (OptitrackSkeletonDevice) m_manager.Client.CreateComponentWithExternalID(OptitrackSkeletonDevice.Type,
                m_optitrack_behaviour.Id);
        }

        public override void Configure()
        {
            // Configure sets no properties on m_optitrack; it only calls the static settings
            // getter. The component's data comes from GenericConfigure.
            XdeOptitrackSettings.getOptitrackSettings();
        }
        
        public override void GenericConfigure()
        {
            m_optitrack.FillComponentData(m_behaviour.GetComponentData());
        }
        
        public override void Destroy()
        {
            m_optitrack = null;
        }
    }

    /// <summary>
    /// Wraps an ARTHumanSkeleton client component as a super component that owns sub-components,
    /// with one creation path for play mode and one for the editor.
    /// </summary>
    public class UCArtHumanSkeleton : UnityComponent<ARTHumanSkeleton, XdeArtHumanSkeleton>, IUnitySuperComponent
    {
        /// <summary>
        /// Both properties return the same m_icc object, seen once as a Skeleton and once as a
        /// Humanoid.
        /// </summary>
        public xde.client.core.Skeleton skeleton_component => m_icc;
        public xde.client.core.Humanoid humanoid_component => m_icc;
        
        /// <summary>
        /// Editor path: creates the component on the given client with no external ID, fills the
        /// sub-components for resolving, and returns an already completed task, so all the work
        /// happens synchronously.
        /// </summary>
        public Task CreateInNoPlayModeAsync(XdeClient client){
            m_icc = (ARTHumanSkeleton) client.CreateComponent(ARTHumanSkeleton.Type);
            m_behaviour.FillSubComponentsForResolve(this);
            return Task.FromResult(0);
        }

        public override void Create()
        {
            // base.Create runs first, so the sub-components are filled after the super component's
            // own creation step.
            base.Create();
            // create empty sub components
            m_behaviour.FillSubComponents(this);
        }

        public override void Configure()
        {
            // The name comes from GetSuperName, so it changes with the behaviour's instance ID.
            m_icc.p_name = GetSuperName();
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_arthuman_file = m_behaviour.hmFile;
            m_icc.p_body_mass = m_behaviour.bodyMass;
            m_icc.p_useInternalHands = m_behaviour.useInternalHands;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            // The world pose of the behaviour's transform is taken once, at Configure time. Later
            // moves of the transform are not sent unless Configure runs again.
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            // When a contact material is assigned, its Id takes precedence over the behaviour's
            // skeletonMaterial value.
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            // configure with sub components
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
        }
        /// <summary>
        /// Sets the same properties as Configure, but resolves the parent through
        /// ComponentForResolve. Each step is null-conditional, so a missing parent or an unresolved
        /// component leaves skeleton_parent null.
        /// </summary>
        public void ConfigureInNoPlayMode()
        {
            m_icc.p_name = GetSuperName();
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_arthuman_file = m_behaviour.hmFile;
            m_icc.p_body_mass = m_behaviour.bodyMass;
            m_icc.p_useInternalHands = m_behaviour.useInternalHands;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
        }

        public List<IClientComponent> GetSubComponents()
        {
            // Returns the list held by the client component, so m_icc must exist before this is
            // called.
            return m_icc.getSubComponents();
        }

        public List<string> GetSubEntities()
        {
            return m_icc.getSubComponentsEntities();
        }
        
        public string GetSuperName()
        {
            // Prefix plus the Unity instance ID, for example instance ID -1234 gives
            // "ARTHuman-1234". Each instance ID is distinct among the objects loaded at the same
            // time.
            return "ARTHuman" + m_behaviour.GetInstanceID().ToString();
        }
    }
    
    /// <summary>
    /// Same structure and calls as UCArtHumanSkeleton, but for the ARTHumanUpperSkeleton component
    /// type and with its own name prefix.
    /// </summary>
    public class UCArtHumanUpperSkeleton : UnityComponent<ARTHumanUpperSkeleton, XdeArtHumanUpperSkeleton>, IUnitySuperComponent
    {
        public xde.client.core.Skeleton skeleton_component => m_icc;
        public xde.client.core.Humanoid humanoid_component => m_icc;

        public Task CreateInNoPlayModeAsync(XdeClient client){
            m_icc = (ARTHumanUpperSkeleton) client.CreateComponent(ARTHumanUpperSkeleton.Type);
            m_behaviour.FillSubComponentsForResolve(this);
            return Task.FromResult(0);
        }

        public override void Create()
        {
            base.Create();
            // create empty sub components
            m_behaviour.FillSubComponents(this);
        }

        public override void Configure()
        {
            m_icc.p_name = GetSuperName();
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_arthuman_file = m_behaviour.hmFile;
            m_icc.p_body_mass = m_behaviour.bodyMass;
            m_icc.p_useInternalHands = m_behaviour.useInternalHands;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            // configure with sub components
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
        }
        public void ConfigureInNoPlayMode()
        {
            m_icc.p_name = GetSuperName();
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_arthuman_file = m_behaviour.hmFile;
            m_icc.p_body_mass = m_behaviour.bodyMass;
            m_icc.p_useInternalHands = m_behaviour.useInternalHands;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            // A missing parent, or one with no resolved component, leaves skeleton_parent null.
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
        }

        public List<IClientComponent> GetSubComponents()
        {
            return m_icc.getSubComponents();
        }

        public List<string> GetSubEntities()
        {
            return m_icc.getSubComponentsEntities();
        }
        
        public string GetSuperName()
        {
            // The prefix differs from the full ARTHuman skeleton, so names from the two classes
            // cannot clash for the same instance ID.
            return "ARTHumanUpper" + m_behaviour.GetInstanceID().ToString();
        }
    }
    
    /// <summary>
    /// Full-body super component. Unlike the ARTHuman classes, it takes its morphology from a
    /// linked parameters component instead of a file and a body mass.
    /// </summary>
    public class UCFullBody : UnityComponent<FullBody, XdeFullBody>, IUnitySuperComponent
    {
        public xde.client.core.Skeleton skeleton_component => m_icc;
        public xde.client.core.Humanoid humanoid_component => m_icc;

        public Task CreateInNoPlayModeAsync(XdeClient client){
            m_icc = (FullBody) client.CreateComponent(FullBody.Type);
            m_behaviour.FillSubComponentsForResolve(this);
            return Task.FromResult(0);
        }

        public override void Create()
        {
            base.Create();
            // create empty sub components
            m_behaviour.FillSubComponents(this);
        }

        public override void Configure()
        {
            m_icc.p_name = GetSuperName();
            // parameters and its Component are dereferenced without null checks, so the parameters
            // behaviour must be assigned and its component created before Configure runs.
            m_icc.morphological_parameters = m_behaviour.parameters.Component.ClientComponent;
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_useInternalHands = m_behaviour.useInternalHands;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            // configure with sub components
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
        }
        public void ConfigureInNoPlayMode()
        {
            m_icc.p_name = GetSuperName();
            // The editor path reads ComponentForResolve, so the parameters component must already
            // exist through CreateInNoPlayModeAsync.
            m_icc.morphological_parameters = m_behaviour.parameters.ComponentForResolve.ClientComponent;
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_useInternalHands = m_behaviour.useInternalHands;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
        }

        public List<IClientComponent> GetSubComponents()
        {
            return m_icc.getSubComponents();
        }

        public List<string> GetSubEntities()
        {
            return m_icc.getSubComponentsEntities();
        }
        
        public string GetSuperName()
        {
            return "FullBody" + m_behaviour.GetInstanceID().ToString();
        }
    }
    
    /// <summary>
    /// Lower-body super component. It is configured like UCFullBody but sets no useInternalHands
    /// property.
    /// </summary>
    public class UCLowerBody : UnityComponent<LowerBody, XdeLowerBody>, IUnitySuperComponent
    {
        public xde.client.core.Skeleton skeleton_component => m_icc;
        public xde.client.core.Humanoid humanoid_component => m_icc;

        public Task CreateInNoPlayModeAsync(XdeClient client){
            m_icc = (LowerBody) client.CreateComponent(LowerBody.Type);
            m_behaviour.FillSubComponentsForResolve(this);
            return Task.FromResult(0);
        }

        public override void Create()
        {
            base.Create();
            // create empty sub components
            m_behaviour.FillSubComponents(this);
        }

        public override void Configure()
        {
            m_icc.p_name = GetSuperName();
            // As in UCFullBody, this requires parameters and its component to be present.
            m_icc.morphological_parameters = m_behaviour.parameters.Component.ClientComponent;
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            // configure with sub components
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
        }
        public void ConfigureInNoPlayMode()
        {
            m_icc.p_name = GetSuperName();
            m_icc.morphological_parameters = m_behaviour.parameters.ComponentForResolve.ClientComponent;
            m_icc.p_startInNPose = m_behaviour.startInNPose;
            m_icc.p_weightEnabled = m_behaviour.weightEnabled;
            m_icc.p_skeleton_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            if (m_behaviour.contactMaterial != null)
            {
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            }
            else
            {
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
            }
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
        }

        public List<IClientComponent> GetSubComponents()
        {
            return m_icc.getSubComponents();
        }

        public List<string> GetSubEntities()
        {
            return m_icc.getSubComponentsEntities();
        }
        
        public string GetSuperName()
        {
            return "LowerBody" + m_behaviour.GetInstanceID().ToString();
        }
    }
    
    /// <summary>
    /// Wraps MorphologicalParameters, which is linked from the full-body and lower-body components.
    /// It converts internal parameters between the behaviour's Unity form and the component's form
    /// in both directions.
    /// </summary>
    public class UCMorphologicalParameters : UnityComponent<MorphologicalParameters, XdeMorphologicalParameters>, IUnityEditorComponent
    {
        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = (MorphologicalParameters) client.CreateComponent(MorphologicalParameters.Type);
            return Task.FromResult(0);
        }

        public override void Create()
        {
            // Created with plain CreateComponent, without the behaviour's Id as external ID,
            // unlike the device wrappers.
            m_icc = (MorphologicalParameters) m_manager.Client.CreateComponent(MorphologicalParameters.Type);
        }

        public override void Configure()
        {
            m_icc.p_name = "HP" + m_behaviour.GetInstanceID().ToString();
            m_icc.p_generator_mode = m_behaviour.generatorMode;
            // Mass and stature go through GetPositiveValue before they are sent. UpdateParamsAsync
            // does the same, so both paths send the same values.
            m_icc.p_mass = XdeMorphologicalParameters.GetPositiveValue(m_behaviour.mass);
            m_icc.p_stature = XdeMorphologicalParameters.GetPositiveValue(m_behaviour.stature);
            m_icc.p_xml_file = m_behaviour.xmlFile;
            m_icc.p_internal_params = m_behaviour.internalParams.FromUnityToXsmParams();
        }

        public void ConfigureInNoPlayMode()
        {
            // The editor path uses exactly the same configuration as play mode.
            Configure();
        }

        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component,
            Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // Copies values back from the component into the behaviour. Both `as` casts are
            // dereferenced, so the arguments must really be these two types; the map argument is
            // not read.
            var mParams = component as MorphologicalParameters;
            var unmParams = behaviour as XdeMorphologicalParameters;
            unmParams.internalParams.FromXsmToUnityParams(mParams.p_internal_params);
            unmParams.InternalMass = mParams.p_internal_mass;
        }

        public async Task GenerateMorphoParamsFileAsync(string xmlFile)
        {
            // When no component has been created yet, nothing is sent and the task completes at
            // once.
            if (m_icc != null)
            {
                await m_icc.call_generateXmlFileAsync(xmlFile);
            }
        }

        public async Task UpdateParamsAsync()
        {
            if (m_icc != null)
            {
                // Sends the behaviour's current settings and receives recomputed internal
                // parameters. Those are written back into the behaviour, and then the total mass
                // is fetched in a second awaited call, so InternalMass is updated only after the
                // parameters.
                var iparam = await m_icc.call_updateParamsAsync(m_behaviour.generatorMode,
                    XdeMorphologicalParameters.GetPositiveValue(m_behaviour.stature),
                    XdeMorphologicalParameters.GetPositiveValue(m_behaviour.mass), m_behaviour.xmlFile,
                    m_behaviour.internalParams.FromUnityToXsmParams());
                m_behaviour.internalParams.FromXsmToUnityParams(iparam);
                m_behaviour.InternalMass = await m_icc.call_getTotalMassAsync();
            }
        }
    }

}
