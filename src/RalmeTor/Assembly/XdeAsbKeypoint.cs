/*
 * Marks a target pose for an assembly part and decides when a part counts as placed there. With a
 * Collision or Interference validation target, the keypoint builds contact or interference
 * monitors between its monitored rigid bodies and the parts of its assigned placing. Their
 * callbacks check force, direction and tolerance, then call the placing's SetAtKeypointAsync or
 * UncompletePart. The keypoint also builds a ghost copy of the placing's first interest-point
 * part. The ghost sits at the keypoint pose, or for JointState at the pose the part's joint would
 * reach at jointPositionTarget. It is shown or hidden through simulation-state events subscribed
 * in Start, using a scene reference that Awake caches once for all keypoints.
 */
using UnityEngine;

namespace RalmeTor.Assembly
{
	[System.Serializable]
	[AddComponentMenu("XDE/Assembly/Xde Asb Keypoint")]
	/// <summary>
	/// The _XDE Assembly Keypoint_ (XdeAsbKeypoint) is a __3D component__ that allows specifying a relative posture that a given part must be set to in order for it to be considered placed during an Assembly task.<br />
	/// In order for a placement to be registered upon its creation, a __XDE Assembly Placing__ (XdeAsbPlacing) must be assigned first to the Key Points list available in that same component.<br />
	/// See [XDE Assembly Task](Sbc-XDEAssemblyTask.md) component page to know more about the related component configuration.
	/// </summary>
	public class XdeAsbKeypoint : MonoBehaviour
	{
		/// <summary>
		/// Selects the validation path: JointState previews through GetJointTarget, Collision and
		/// Interference drive the monitor setup and callbacks, and any other value takes the plain
		/// pose preview.
		/// </summary>
		public enum ValidationTarget {
			KeypointTransform,
			JointState,
			Collision,
			Interference
		}
		/// <summary>
		/// ConvertAlignment sets this to None when the legacy alignment was NoWelding; no other
		/// code here writes it.
		/// </summary>
		public enum Welding{
			Weld,
			Unweld,
			None
		}
		/// <summary>
		/// Filled from the legacy alignment by ConvertAlignment, which maps every legacy value that
		/// involves position to XYZ.
		/// </summary>
		public enum PositionAlignment {
			XYZ,
			XY,
			YZ,
			XZ,
			X,
			Y,
			Z,
			None
		}
		public enum OrientationAlignment{
			AllAxes,
			Axis1,
			Axis2,
			None
		}
		/// <summary>
		/// Legacy single-field alignment. NoWelding and Converted are markers rather than
		/// alignments: Converted means the value has already been split into positionAlignment and
		/// orientationAlignment.
		/// </summary>
		public enum Alignment {
			PositionAndRotation,
			Position,
			PositionAndAxis1,
			PositionAndAxis2,
			Rotation,
			Axis1,
			Axis2,
			None,
			NoWelding,
			Converted
		}
		public enum ComparisonOperator{
			Equal,
			GreaterThan,
			LessThan,
			NotEqual
		}
		public enum JointEvaluatedMetric{
			Position,
			Velocity,
			PositionAndVelocity
		}
		/// <summary>
		/// An utility structure that gives a direction and an up which are computed from the MainAxis value and the Key Point main parameters orientationAlignment.<br />
		/// This structure is used by the XDE Assembly Task to evaluate placement based on a keypoint orientation.
		/// </summary>/// 
		public enum MainAxis{
			UpAndRight,
			ForwardAndUp,
			RightAndForward
		}


		/// <summary>
		/// Equals (1/1000)/360, about 2.78e-6. It turns a helical joint's lead times an angle in
		/// degrees into metres of travel. For example, a lead of 2 over 90 degrees gives 2 * 90 *
		/// 2.78e-6 = 0.0005 m.
		/// </summary>
		public const float MillimeterPerRotation2MeterPerDegree = (1.0f/1000.0f)/360.0f;

		/// <summary>
		/// See <a href="file://./Enm-XdeAsbValidationTarget.md">XdeAsbKeypoint.ValidationTarget</a>
		/// </summary>/// 
		public ValidationTarget validationTarget;
		public ComparisonOperator comparisonOperator;
		public JointEvaluatedMetric jointEvaluatedMetric;

		/// <summary>
		/// The Rigid Body  to which this Key Point is connected to.
		/// Can be a <a href="file://./_Editor_CompHelp-XDERigidBody.md">XdeRigidBody</a> or a direct child of a Part component.
		/// Defaults value to  <a href="file://./_Editor_CompHelp-XDERigidBody.md">XdeRigidBody</a> or Part in parents
		/// if not set explicitly
		/// </summary>/// 
		public Transform parent = null;
		public MainAxis mainAxis = MainAxis.ForwardAndUp;   ///<summary>See <a href="file://./Enm-XdeAsbMainAxis.md">XdeAsbKeypoint.MainAxis</a> for details</summary>
        public bool symmetryToleranceAxis1 = false;         ///<summary>this setting uses the Part main axis in evaluation</summary>
        public bool symmetryToleranceAxis2 = false;         ///<summary>this setting uses the Part Upwards axis in evaluation</summary>
		///<summary>True if the key point was used and cannot be reused again, hidden from the inspector</summary>
		///https://stackoverflow.com/questions/37613053/hide-in-inspector-does-not-work-with-inheritance
		///the hide in inspecter doesnt really work for inherited items,
		///so NonSerializedProperty should be used instead which works.
		[System.NonSerialized]
		public bool isUsed = false;
		/// <summary>
		/// Set by the parameterless DisplayPartPreview for JointState keypoints and read back by
		/// UpdatePartPreview to re-pose the ghost.
		/// </summary>
		[System.NonSerialized]
		public XdeAsbInterestPoint assignedInterestPoint = null;
		/// <summary>
		/// Name of the preview container, so RemovePartPreview can still find and destroy it when
		/// the preview field no longer refers to it.
		/// </summary>
		protected const string PreviewName ="[Preview]";
		/// <summary>
		/// Kept behind the AssignedPlacing property so that changing it also rebuilds the monitors.
		/// </summary>
		protected XdeAsbPlacing assignedPlacing = null;
		public XdeAsbPlacing AssignedPlacing
		{
			get{
				return assignedPlacing;
			}
			// The monitors are rebuilt only when the placing actually changes; assigning the same
			// placing again does nothing.
			set{
				if(assignedPlacing!=value){
					assignedPlacing=value;
					UpdateContactsMonitor();
				}
			}
		}
		public bool HasPreview{
			get{
				return preview !=null;
			}
		}
		/// <summary>
		/// Bodies whose contacts or interferences with the placing's parts are evaluated.
		/// SetCollisionGroupsMonitor copies them into the group monitor. UpdateContactsMonitor and
		/// CheckCollisionRules iterate them, so the array must be assigned before those run for a
		/// Collision or Interference target.
		/// </summary>
		public RalmeTor.Core.XdeRigidBody[] monitoredRigidBodies;
		/// <summary>
		/// Shared source of monitoring for every contact or interference monitor this keypoint
		/// creates. It is located or added on this GameObject.
		/// </summary>
		[SerializeField]
		protected RalmeTor.Core.Collision.Monitoring.XdeCollisionGroupsMonitor collisionGroupsMonitor = null;

		/// <summary>
		/// When true, OnBodyCollision ignores contact reports whose impactsHappened flag is false.
		/// </summary>
		public bool collisionImpactHappened = false;
		/// <summary>
		/// When true, a contact normal pointing opposite to the expected direction also counts, by
		/// testing 180 minus the measured angle.
		/// </summary>
		public bool collisionSymmetryToleranceNormalForce = false;
		public float distanceTolerance = 0.05f;
		public float angleToleranceAxis1 = 15;
		public float angleToleranceAxis2 = 15;
		public float jointPositionTarget = 0;
		public float jointPositionTolerance = 0.1f;
		public float jointVelocityTarget =0f;
		public float jointVelocityTolerance = 1;
		/// <summary>
		/// Threshold compared in OnBodyCollision against the sum of the normal forces of all
		/// contact points in one report.
		/// </summary>
		public float collisionNormalForceMagnitude = 1;
		/// <summary>
		/// Expected contact normal in the keypoint's local frame; it is rotated by the keypoint's
		/// world rotation before comparison.
		/// </summary>
		public Vector3 collisionNormalForce = Vector3.up;
		/// <summary>
		/// Maximum angle in degrees between the averaged contact normal and the expected direction.
		/// </summary>
		public float collisionAngleToleranceNormalForce = 25;

		[System.Obsolete("Use positionAlignment and  orientationAlignment instead")]
		public Alignment alignment;
		public PositionAlignment positionAlignment;
        public OrientationAlignment orientationAlignment;
        public OrientationAlignment symmetryAlignment = OrientationAlignment.None;
        public Welding welding;


		/// <summary>
		/// Holds the ghost. The parameterless DisplayPartPreview stores a container object here,
		/// while the overload taking a placing stores the copied part root directly.
		/// </summary>
		protected GameObject preview=null;

		/// <summary>
		/// Static, so every keypoint shares one scene reference, found by the first Awake that sees
		/// it null.
		/// </summary>
		private static RalmeTor.Core.XdeScene scene = null; /*!< XdeScene instance in the scene the KeyPoint is used in.*/

        /// <summary>
        /// A collision groups monitor already on this GameObject is picked up only when none was
        /// serialized into the field.
        /// </summary>
        private void Awake()
		{
			if(validationTarget == ValidationTarget.Collision || validationTarget == ValidationTarget.Interference)
			{
				if(collisionGroupsMonitor==null){
					collisionGroupsMonitor = GetComponent<RalmeTor.Core.Collision.Monitoring.XdeCollisionGroupsMonitor>();
				}
			}
			if(scene==null) scene = GameObject.FindObjectOfType<RalmeTor.Core.XdeScene>();
		}
		/// <summary>
		/// Order matters here. Alignment is converted first so the split alignment fields are
		/// valid, the parent is resolved next, and any ghost built before Start is destroyed so it
		/// can be rebuilt against the current scene.
		/// </summary>
		void Start ()
		{
			ConvertAlignment();
			if(setParentFromHierarchy){
				SetParentFromHierarchy();
			}
			if(preview!=null){
				Destroy(preview);
			}
			if(scene!=null){
				// With autoStart the preview stays hidden at start, and OnSimulationStateChange
				// shows it once the simulation is stopped.
				if(!scene.autoStart){
					ApplyShowPreview();
				}
				scene.SimulationStateChangedEvent += OnSimulationStateChange;
			}
		}
		///<summary>Sets the <a href="file://./Prop-XdeAsbKeypointPreview.md">XdeAsbKeypoint.showPreview</a> parameter and refreshes the preview</summary>
		public void SetShowPreview(bool show)
		{
			showPreview = show;
			ApplyShowPreview();
		}
		///<summary>Without parameter, refreshes the display of the preview</summary>
		public void ApplyShowPreview()
		{
			// In play mode with the scene stopped, the call deliberately does nothing and the
			// preview follows simulation state events instead. With no scene, the null-conditional
			// comparison is false, so showPreview decides.
			if(Application.isPlaying && (scene?.SimulationState==RalmeTor.Core.SIMULATION_STATE.STOPPED));
			else if(showPreview){
				DisplayPartPreview();
			}
			else{
				RemovePartPreview();
			}
		}
		/// <summary>
		/// ACTIVE always hides the ghost, and STOPPED shows it only if showPreview is set; any
		/// other state leaves it unchanged.
		/// </summary>
		private void OnSimulationStateChange(RalmeTor.Core.SIMULATION_STATE state)
		{
			if(state==RalmeTor.Core.SIMULATION_STATE.ACTIVE){
				RemovePartPreview();
			}
			else if(state==RalmeTor.Core.SIMULATION_STATE.STOPPED && showPreview){
				DisplayPartPreview();
			}
		}
		/// <summary>
		/// Unsubscribing keeps the static scene from invoking a handler on a destroyed keypoint.
		/// </summary>
		private void OnDestroy()
		{
			if(scene!=null)
			{				
				scene.SimulationStateChangedEvent-=OnSimulationStateChange;
			}
			RemovePartPreview();
		}
		/// <summary>
		/// Search the XdeRigidBody or Part component that make use of this Key Point in the Scene<br />
		/// It is Automatically triggered by default unless <a href="file://./Prop-XdeAsbKeypointSetParentFromHierarchy.md">XdeAsbKeypoint.setParentFromHierarchy</a> parameter is set to <b>true ()</b>.<br />
		/// Also set the values of the <a href="file://./Prop-XdeAsbKeypointParent.md">XdeAsbKeypoint.parent</a>
		/// </summary>
		public void SetParentFromHierarchy()
		{
			var rigidBody = GetComponentInParent<RalmeTor.Core.XdeRigidBody>();
			if(rigidBody!=null) parent = rigidBody.transform;
			else {
				var asbPart = GetComponentInParent<XdeAsbPart>();
				if(asbPart!=null) parent = asbPart.transform;
				else parent = null;
			}
		}

		///<summary>Creates the instance of the Preview object that overlays the placed object under the keypoints list of the <a href="Cpt-XDEAssemblyTask.md">XDE Assembly Task</a></summary>
		public virtual void DisplayPartPreview()
		{
			if(preview==null){
				preview=new GameObject(PreviewName);
				// The ghost material is loaded from Resources and shared by all copied renderers.
				var mat =  Resources.Load<Material>("Ghost");
                var assemblies = GameObject.FindObjectsOfType<XdeAsbPlacing>();

			// The container gets an identity local transform, so ghosts placed inside it can be
			// sized purely against the keypoint's own scale.
			preview.transform.SetParent(transform);
			preview.transform.localPosition = Vector3.zero;
			preview.transform.localRotation = Quaternion.identity;
			preview.transform.localScale = Vector3.one;
			preview.hideFlags = HideFlags.DontSave;

			foreach ( var assyPlac in assemblies )
			{
				// Only the first interest point is considered, and its part must be active in the
				// hierarchy.
				if(assyPlac.keypoints!=null&& assyPlac.keypoints.Contains(this) && assyPlac.interestPoints!=null&& assyPlac.interestPoints.Count>0 && assyPlac.interestPoints[0]!=null && assyPlac.interestPoints[0].Part!=null &&  assyPlac.interestPoints[0].Part.gameObject.activeInHierarchy)
				{
					// The copy is posed by the joint solution rather than by the keypoint pose. If
					// no joint or monitor is found, the copy is destroyed, using DestroyImmediate
					// outside play mode because Destroy is not allowed there.
					if(validationTarget == ValidationTarget.JointState)
					{
						var part = assyPlac.interestPoints[0].Part;
						assignedInterestPoint = assyPlac.interestPoints[0];
						var nPreviewObject = CopyMeshRecursive(part.transform,preview.transform,mat);

						if(GetJointTarget(part, nPreviewObject.transform, jointPositionTarget)){
							var partScale = part.transform.lossyScale;
							var kpScale = transform.lossyScale;
							// Dividing the part's world scale by the keypoint's world scale gives
							// a local scale that restores the part's world size under the
							// keypoint. For example, a part of scale 2 under a keypoint of scale
							// 0.5 gets local scale 4.
							nPreviewObject.transform.localScale = (new Vector3 ( partScale.x / kpScale.x,partScale.y/ kpScale.y,partScale.z / kpScale.z));
						}
						else{
							if(Application.isPlaying){
								Destroy(nPreviewObject);
							}else{
								DestroyImmediate(nPreviewObject);
							}
						}
					}
					else{
						var nPreviewObject = CopyMeshRecursive(assyPlac.interestPoints[0].Part.transform, preview.transform, mat);
						// Composes the keypoint's world pose with the inverse of the interest
						// point's pose and the part's pose. This places the ghost so that its
						// interest point lands on the keypoint: an interest point 0.1 above the
						// part origin puts the ghost origin 0.1 below the keypoint, along the
						// aligned axis.
						var moveToKeyPoint = xde.unity.math.Displacement.FromTransformWorld(transform) * xde.unity.math.Displacement.FromTransformWorld(assyPlac.interestPoints[0].transform).inverse * xde.unity.math.Displacement.FromTransformWorld(assyPlac.interestPoints[0].Part.transform);
						moveToKeyPoint.ToTransformWorld(nPreviewObject.transform);
						var nPreviewObjectScale = assyPlac.interestPoints[0].Part.transform.lossyScale;
						var kpScale = this.transform.lossyScale;
						nPreviewObject.transform.localScale = (new Vector3 ( nPreviewObjectScale.x / kpScale.x,nPreviewObjectScale.y/ kpScale.y,nPreviewObjectScale.z / kpScale.z));
					}
				}
			}
			}
		}
		///<summary>Computes the positions of the target and its children denpending on the values of the <a href="file://./Enqnr-XdeAsbJointTarget.md">XdeAsbKeypoint.jointPositionTarget</a> parameter</summary>
		public bool GetJointTarget(XdeAsbPart part, Transform target, float positionToReach)
		{
			if(validationTarget == ValidationTarget.JointState){
				RalmeTor.Core.Monitoring.XdeUnitJointMonitor jointMonitor = part.XdeJointMonitor;
                if(scene?.SimulationState!= RalmeTor.Core.SIMULATION_STATE.ACTIVE){
                    jointMonitor = part.GetComponent<RalmeTor.Core.Monitoring.XdeUnitJointMonitor>();
                }else
                {
                    jointMonitor = part.XdeJointMonitor;
                }
				if(jointMonitor!=null){
					RalmeTor.Core.XdeHingeJoint hinge = null;
					RalmeTor.Core.XdePrismaticJoint prismatic = null;
					RalmeTor.Core.XdeHelicalJoint helical = null;
                    if (scene?.SimulationState != RalmeTor.Core.SIMULATION_STATE.ACTIVE){
						hinge = part.GetComponent<RalmeTor.Core.XdeHingeJoint>();
						prismatic = part.GetComponent<RalmeTor.Core.XdePrismaticJoint>();
						helical = part.GetComponent<RalmeTor.Core.XdeHelicalJoint>();
                    }else
                    {
                        hinge = part.XdeHingeJoint;
                        prismatic = part.XdePrismaticJoint;
                        helical = part.XdeHelicalJoint;
                    }
					if(hinge!=null)
					{
                        // The move is a delta from the current joint value. A target of 90 with a
                        // reference angle of 30 rotates the copy by 60 degrees, since AngleAxis
                        // takes degrees.
                        float angle = positionToReach;
                        if (scene?.SimulationState != RalmeTor.Core.SIMULATION_STATE.ACTIVE){
							angle-= (float)hinge.referenceAngle;
						}else{
							angle-= (float)jointMonitor.currentPosition;
						}
						Vector3 axisPosition;
						Vector3 worldAxis = hinge.axis;
						// The axis and centre are expressed in the configuration transform if set,
						// otherwise in the parent body's frame; without either, they are used as
						// world values.
						if(hinge.configurationTransform!=null){
							worldAxis=hinge.configurationTransform.TransformDirection(worldAxis);
							axisPosition = hinge.configurationTransform.TransformPoint(hinge.center);
						}else if(hinge.parentBody!=null){
							worldAxis=hinge.parentBody.transform.TransformDirection(worldAxis);
							axisPosition = hinge.parentBody.transform.TransformPoint(hinge.center);
						}else{
							axisPosition = hinge.center;
						}

						var rotation = Quaternion.AngleAxis(angle,worldAxis);
						// Rotates the part's position about the axis point, giving c + R(p - c),
						// and applies the same rotation to its orientation.
						target.transform.position = axisPosition + rotation * (part.transform.position - axisPosition);
						target.transform.rotation = rotation * part.transform.rotation;
						return true;
					}
					if(prismatic!=null){
                        float dist = positionToReach;
                        if (scene?.SimulationState != RalmeTor.Core.SIMULATION_STATE.ACTIVE){
							dist-= (float)prismatic.referencePosition;
						}else{
							dist-= (float)jointMonitor.currentPosition;
						}
						Vector3 axisPosition = Vector3.zero;
						Vector3 worldAxis = prismatic.axis;
						if(prismatic.configurationTransform!=null){
							worldAxis=prismatic.configurationTransform.TransformDirection(worldAxis);
						}else if(prismatic.parentBody!=null){
							worldAxis=prismatic.parentBody.transform.TransformDirection(worldAxis);
						}
						
						// The prismatic move slides the copy along the unit axis by the delta. A
						// target of 0.05 with a reference of 0.01 moves it 0.04 without rotating
						// it.
						worldAxis=worldAxis.normalized;
						worldAxis *= dist;
						target.transform.position = part.transform.position + worldAxis;
						target.transform.rotation = part.transform.rotation;
						return true;
					}
					if(helical!=null){
						float angle = positionToReach;
						if (scene?.SimulationState != RalmeTor.Core.SIMULATION_STATE.ACTIVE){
							angle-= (float)helical.referenceAngle;
						}else{
							angle-= (float)jointMonitor.currentPosition;
						}
						Vector3 axisPosition;
						Vector3 direction = helical.axis;
						if(helical.configurationTransform!=null){
							direction = helical.configurationTransform.TransformDirection(direction);
							axisPosition = helical.configurationTransform.TransformPoint(helical.center);
						}else if(helical.parentBody!=null){
							direction = helical.parentBody.transform.TransformDirection(direction);
							axisPosition = helical.parentBody.transform.TransformPoint(helical.center);
						}else{
							axisPosition = helical.center;
						}

						// A helical joint combines the hinge rotation with an advance along its
						// axis of angle times lead times MillimeterPerRotation2MeterPerDegree.
						var rotation = Quaternion.AngleAxis(angle, direction);
						direction = direction.normalized * angle * (float)helical.lead * MillimeterPerRotation2MeterPerDegree;
						target.transform.position = axisPosition + rotation * (part.transform.position - axisPosition) + direction;
						target.transform.rotation = rotation * part.transform.rotation;
						return true;
					}
				}else
					Debug.LogWarning("Position of XdeAsbPart  " + part.name +" cannot be evaluated for XdeAsbKeypoint " +name+ " because XdeUnitJointMonitor component is missing on " + part.name +".",this);
			}
            return false;
		}
        /// <summary>
        /// Re-poses the first ghost inside the container from jointPositionTarget. This is meant
        /// for JointState keypoints whose ghost was built by the parameterless DisplayPartPreview,
        /// which sets assignedInterestPoint.
        /// </summary>
        public virtual void UpdatePartPreview()
		{
			if(validationTarget == ValidationTarget.JointState && preview!=null && preview.transform.childCount>0 && assignedInterestPoint != null)
			{
				var nPreviewObject = preview.transform.GetChild(0);
				var part = assignedInterestPoint.Part;
				if(nPreviewObject!=null && part!=null){
					GetJointTarget(part, nPreviewObject.transform, jointPositionTarget);
				}
			}
		}

		/// <summary>
		/// For each part, each monitored body and each pair of layer references that share a
		/// matrix, this adds an XdeContactMonitor between the two bodies and turns on monitoring
		/// for that layer pair in the matrix.
		/// </summary>
		[System.Obsolete("UpdateContactMonitor is deprecated, please use UpdateContactsMonitor instead.")]
        public void UpdateContactMonitor()
        {
            if(assignedPlacing!=null && validationTarget == ValidationTarget.Collision)
            {
                var parts = assignedPlacing.Parts;
                var scene = GameObject.FindObjectOfType<RalmeTor.Core.XdeScene>();
                for(int i =0;i<parts.Count;i++)
                {
                    for ( int j =0; j<monitoredRigidBodies.Length;j++)
                    {
                        foreach(var pLayerRef in parts[i].RigidBody.layers.refs)
                        {
                            foreach(var bLayerRef in monitoredRigidBodies[j].layers.refs)
                            {
                                if(pLayerRef.matrix==bLayerRef.matrix)
                                {
                                    var monitor = gameObject.AddComponent<RalmeTor.Core.Monitoring.XdeContactMonitor>();

                                    monitor.layers = bLayerRef.matrix;
                                    monitor.mode = RalmeTor.Core.Monitoring.XdeContactMonitor.MonitorMode.Body;
                                    monitor.bodyA = monitoredRigidBodies[j];
                                    monitor.bodyB = parts[i].RigidBody;
                                    monitor.OnBodyCollision += OnBodyCollision;

                                    if(!bLayerRef.matrix.GetLayerInteraction(bLayerRef.layer,pLayerRef.layer).monitoring)
                                    {
                                        bLayerRef.matrix.SetLayerMonitoring(bLayerRef.layer,pLayerRef.layer,true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

		///<summary>Add the component Monitors (<a href="file://./Cpt-XDEContactMonitor.md">XdeContactMonitor</a> or <a href="file://./Cpt-XDEInterferencesMonitor.md">XdeInterferencesMonitor</a>) for key point with <a href="file://./Prop-XdeAsbKVTColl.md">XdeAsbKeypoint.Collision</a> or <a href="file://./Prop-XdeAsbKVTInterf.md">XdeAsbKeypoint.Interference</a> Key Point validation type </summary>
        public void UpdateContactsMonitor()
		{
			if(assignedPlacing != null && collisionGroupsMonitor!=null)
			{
				if(validationTarget == ValidationTarget.Collision)
				{
					var parts = assignedPlacing.Parts;
                    collisionGroupsMonitor.UpdateMonitorings();
					// Existing monitors are gathered once so that matching monitors from earlier
					// calls are reused instead of duplicated.
					var contactMonitors = gameObject.GetComponents<RalmeTor.Core.Collision.Monitoring.XdeContactsMonitor>();
					for(int i =0;i<parts.Count;i++)
					{
						for ( int j =0; j<monitoredRigidBodies.Length;j++)
						{
							RalmeTor.Core.Collision.Monitoring.XdeContactsMonitor contactMonitor = null;
							foreach (var monitor in contactMonitors)
							{
								if(monitor.mode == RalmeTor.Core.Collision.Monitoring.XdeContactsMonitor.MonitorMode.Body 
									&& monitor.monitor==collisionGroupsMonitor 
									&& monitor.bodyA==monitoredRigidBodies[j] 
									&& monitor.bodyB == parts[i].RigidBody
									)
								{
									contactMonitor = monitor;
									break;
								}
							}
							if(contactMonitor == null)
							{
								contactMonitor = gameObject.AddComponent<RalmeTor.Core.Collision.Monitoring.XdeContactsMonitor>();
								contactMonitor.mode = RalmeTor.Core.Collision.Monitoring.XdeContactsMonitor.MonitorMode.Body;
								contactMonitor.monitor = collisionGroupsMonitor;
								contactMonitor.bodyA = monitoredRigidBodies[j];
								contactMonitor.bodyB = parts[i].RigidBody;
						}
							// Removing the handler before adding it keeps exactly one
							// subscription, however often this method runs.
							contactMonitor.OnBodyCollision -= OnBodyCollision;
							contactMonitor.OnBodyCollision += OnBodyCollision;
						}
					}
				}
				else if(validationTarget == ValidationTarget.Interference)
				{
					var parts = assignedPlacing.Parts;
                    collisionGroupsMonitor.UpdateMonitorings();
					var interferenceMonitors = gameObject.GetComponents<RalmeTor.Core.Collision.Monitoring.XdeInterferencesMonitor>();
					for ( int j =0; j<monitoredRigidBodies.Length;j++)
					{
						RalmeTor.Core.Collision.Monitoring.XdeInterferencesMonitor interferenceMonitor = null;
						foreach (var monitor in interferenceMonitors)
						{
							if(monitor.mode == RalmeTor.Core.Collision.Monitoring.XdeInterferencesMonitor.MonitorMode.Body 
								&& monitor.monitor==collisionGroupsMonitor 
								&& monitor.bodyA==monitoredRigidBodies[j] 
								)
							{
								interferenceMonitor = monitor;
								break;
							}
						}
						if(interferenceMonitor == null)
						{
							interferenceMonitor = gameObject.AddComponent<RalmeTor.Core.Collision.Monitoring.XdeInterferencesMonitor>();
							interferenceMonitor.mode = RalmeTor.Core.Collision.Monitoring.XdeInterferencesMonitor.MonitorMode.Body;
							interferenceMonitor.monitor = collisionGroupsMonitor;
							interferenceMonitor.bodyA = monitoredRigidBodies[j];
						}
						interferenceMonitor.OnBodyInterferenceStart -= OnBodyInterferenceStart;
						interferenceMonitor.OnBodyInterferenceStart += OnBodyInterferenceStart;
						interferenceMonitor.OnBodyInterferenceEnd -= OnBodyInterferenceEnd;
						interferenceMonitor.OnBodyInterferenceEnd += OnBodyInterferenceEnd;
					}
				}
			}
		}

		/// <summary>
		/// Runs per contact report. A keypoint reacts when unused, or when used but the placing is
		/// repeatable, and optionally only to reports carrying an impact. The part is placed when
		/// the summed force reaches the threshold along the expected normal; otherwise a
		/// repeatable, used keypoint releases a placed part.
		/// </summary>
		private async void OnBodyCollision(xde_types.core.contact_bodypair p)
		{
			if(assignedPlacing != null)
			{
				if(!isUsed || (isUsed && assignedPlacing.repeatable))
				{
					if((collisionImpactHappened && p.impactsHappened) || !collisionImpactHappened)
					{
						float averageNormalForce = 0;
						Vector3 averageNormal = Vector3.zero;
						foreach(var point in p.points)
						{
							averageNormalForce+=point.n_force;
							averageNormal+= point.n_i;
						}
						// Turns the summed normals into their mean before the angle test.
						averageNormal/= p.points.Count;

						Vector3 collisionNormalForce = transform.rotation * this.collisionNormalForce;
						float angle = Vector3.Angle(averageNormal,collisionNormalForce);
						bool normalForce =false;
						if(Mathf.Abs(angle) < collisionAngleToleranceNormalForce )
						{
							normalForce = true;
						}else if (collisionSymmetryToleranceNormalForce)
						{
							// With symmetry tolerance, a measured angle of 160 becomes 20, which
							// passes a tolerance of 25, so a normal pointing the opposite way is
							// accepted.
							angle= 180 - angle;
							if(Mathf.Abs(angle) < collisionAngleToleranceNormalForce )
							{
								normalForce = true;
							}
						}
						// Maps the contact's body identifiers to client bodies and then to Unity
						// rigid bodies through the scene manager; with no scene these stay null.
						var bodyA = scene?.Manager?.Client.getComponent(p.body_i) as xde.client.core.Body;
						var bodyB = scene?.Manager?.Client.getComponent(p.body_j) as xde.client.core.Body;
						var rigidBodyA = (RalmeTor.Core.XdeRigidBody)scene?.Manager?.GetBody(bodyA);
						var rigidBodyB = (RalmeTor.Core.XdeRigidBody)scene?.Manager?.GetBody(bodyB);

						RalmeTor.Core.XdeRigidBody keyPointRb = null;
						// The side of the pair that is not a monitored body is taken as the
						// candidate part. If neither side is monitored, no part is found and
						// nothing happens.
						foreach(var body in monitoredRigidBodies)
						{
							if(body == rigidBodyA){
								keyPointRb = rigidBodyB;
								break;
							}
							else if (body == rigidBodyB){
								keyPointRb = rigidBodyA;
								break;
							}
						}
						var part = keyPointRb?.GetComponent<XdeAsbPart>();
						if(averageNormalForce >= collisionNormalForceMagnitude & normalForce){
							// The part must belong to the placing and lie within this keypoint's
							// tolerance, and may replace an already placed part only when the
							// placing allows stealing.
							if(part!=null && assignedPlacing.Parts.Contains(part) && assignedPlacing.IsPartWithinKeyTolerance(part,this) && (!part.isPlaced || assignedPlacing.stealUsedPart))
							{
								await assignedPlacing.SetAtKeypointAsync(part,this,false);
							}
						}else if(isUsed && assignedPlacing.repeatable && part!=null && assignedPlacing.Parts.Contains(part) && part.isPlaced){
							assignedPlacing.UncompletePart(part);
						}
					}
				}
			}
		}
		/// <summary>
		/// Only an unused keypoint accepts a part here, whether or not the placing is repeatable.
		/// The part must belong to the placing and lie within tolerance.
		/// </summary>
		private async void OnBodyInterferenceStart(RalmeTor.Core.XdeBody body)
		{
			if(!isUsed && assignedPlacing != null )
			{
				var part = body?.GetComponent<XdeAsbPart>();
				if(part!=null && assignedPlacing.Parts.Contains(part) && assignedPlacing.IsPartWithinKeyTolerance(part,this))
				{
					if(!part.isPlaced || assignedPlacing.stealUsedPart)
					{
						await assignedPlacing.SetAtKeypointAsync(part,this,false);
					}
				}
			}
		}
		/// <summary>
		/// Releasing happens only for a used keypoint of a repeatable placing, once the placed part
		/// stops interfering.
		/// </summary>
		private void OnBodyInterferenceEnd(RalmeTor.Core.XdeBody body)
		{
			if(isUsed && assignedPlacing != null && assignedPlacing.repeatable)
			{
				var part = body?.GetComponent<XdeAsbPart>();
				if(part!=null && assignedPlacing.Parts.Contains(part) && part.isPlaced)
				{
					assignedPlacing.UncompletePart(part);
				}
			}
		}


		///<summary>Updates the preview visual when parameter changes</summary>
		public virtual void DisplayPartPreview(XdeAsbPlacing placing)
		{
			if(preview==null && placing!=null){
				var mat =  Resources.Load<Material>("Ghost");
				
				if(placing.keypoints!=null&& placing.keypoints.Contains(this) && placing.interestPoints!=null&& placing.interestPoints.Count>0 && placing.interestPoints[0]!=null && placing.interestPoints[0].Part!=null && placing.interestPoints[0].Part.gameObject.activeInHierarchy)
				{
					RemovePartPreview();
					var part = placing.interestPoints[0].Part;
					preview = CopyMeshRecursive(part.transform,this.transform,mat);

					// JointState poses the copy from the joint solution, and the copy is destroyed
					// when GetJointTarget fails. Other targets use the same displacement chain and
					// scale ratio as the parameterless version.
					if(validationTarget == ValidationTarget.JointState)
					{
						if(GetJointTarget(part, preview.transform, jointPositionTarget)){
							var partScale = part.transform.lossyScale;
							var kpScale = this.transform.lossyScale;
							preview.transform.localScale = (new Vector3 ( partScale.x / kpScale.x,partScale.y/ kpScale.y,partScale.z / kpScale.z));
						}else{
							if(Application.isPlaying){
								Destroy(preview);
							}else{
								DestroyImmediate(preview);
							}
						}
					}
					else{
						var moveToKeyPoint = xde.unity.math.Displacement.FromTransformWorld(transform) * xde.unity.math.Displacement.FromTransformWorld(placing.interestPoints[0].transform).inverse * xde.unity.math.Displacement.FromTransformWorld(placing.interestPoints[0].Part.transform);
						moveToKeyPoint.ToTransformWorld(preview.transform);
						var partScale = placing.interestPoints[0].Part.transform.lossyScale;
						var kpScale = this.transform.lossyScale;
						preview.transform.localScale = (new Vector3 ( partScale.x / kpScale.x,partScale.y/ kpScale.y,partScale.z / kpScale.z));
					}
				}
			}
		}
		///<summary>Attempts to create a copy of a mesh. Used in <a href="file://./Mthd-XdeAsbKVTDisplayPartPre.md">XdeAsbKeypoint.DisplayPartPreview</a></summary>
		public static GameObject CopyMeshRecursive(Transform parent, Transform ghostParent, Material material)
		{
			if(parent.gameObject.activeInHierarchy && parent.GetComponent<XdeAsbKeypoint>()==null)
			{
				var child =CopyMesh(parent, material);

				child.transform.SetParent(ghostParent);
				child.transform.localPosition = parent.transform.localPosition;
				child.transform.localRotation = parent.transform.localRotation;
				child.transform.localScale = parent.transform.localScale;
				for(int i =0; i<parent.childCount;i++)
				{
					var child_parent = parent.GetChild(i);
					if(child_parent.gameObject.activeInHierarchy){
						CopyMeshRecursive(child_parent, child.transform, material);
					}
				}
				return child;
			}

			return null;
		}
		///<summary>Attempts to create a copy of a mesh. Used in <a href="file://./Mthd-XdeAsbKVTDisplayPartPre.md">XdeAsbKeypoint.DisplayPartPreview</a></summary>
		public static GameObject CopyMesh(Transform reference,Material material){
			var mesh_copy = new GameObject(reference.name+ " (ghost preview)");
			mesh_copy.hideFlags = HideFlags.DontSave;

			var mesh_target_renderer = reference.GetComponent<MeshRenderer>();
			if(mesh_target_renderer!=null && mesh_target_renderer.enabled)
			{
				var mesh_copy_filter = mesh_copy.AddComponent<MeshFilter>();
				var mesh_copy_renderer = mesh_copy.AddComponent<MeshRenderer>();
				mesh_copy_filter.sharedMesh = reference.GetComponent<MeshFilter>().sharedMesh;
				mesh_copy_renderer.sharedMaterial = material;
				// The tint is written to the shared material itself, so every ghost using it shows
				// the same colour.
				mesh_copy_renderer.sharedMaterial.color = XdeAsbVisualGuide.defaultVisualGuideColor;
				var materials = mesh_target_renderer.sharedMaterials;
				// A renderer with several materials gets one slot per source slot, all holding the
				// ghost material, so every submesh is drawn.
				if(materials.Length >1)
				{
					var materialsCopy = new Material[materials.Length];
					for(int i = 0; i < materialsCopy.Length;i++){
						materialsCopy[i] = material;
						materialsCopy[i].color = XdeAsbVisualGuide.defaultVisualGuideColor;
					}
					mesh_copy.GetComponent<MeshRenderer>().sharedMaterials = materialsCopy;
				}
			}
			return mesh_copy;
		}

		/// <summary>Removes the preview object</summary>
		public virtual void RemovePartPreview(bool seachForChildPreview=true)
		{
			if(preview!=null){
				if(Application.isPlaying){
					Destroy(preview);
				}else{
					DestroyImmediate(preview);
				}
			}
			else if(seachForChildPreview && transform!=null)
			{
				var child = transform.Find(PreviewName);
				if(child!=null){
					if(Application.isPlaying){
						Destroy(child.gameObject);
					}else{
						DestroyImmediate(child.gameObject);
					}
				}
			}
		}
		[System.Obsolete("Use ConvertAlignment instead")]
		public void ConvertAlignement()
		{
			ConvertAlignment();
		}
		/// <summary>
		/// A one-time migration: once alignment is Converted, later calls leave user-edited
		/// positionAlignment and orientationAlignment untouched. For example, PositionAndAxis2
		/// becomes XYZ with Axis2, and NoWelding becomes None for both alignments and for welding.
		/// </summary>
		public void ConvertAlignment()
		{
			if(alignment!=Alignment.Converted)
			{
				if(alignment ==Alignment.NoWelding){
					alignment=Alignment.None;
					welding = Welding.None;
				}
				switch(alignment)
				{
				case(Alignment.PositionAndRotation):
					positionAlignment=PositionAlignment.XYZ;
					orientationAlignment=OrientationAlignment.AllAxes;
				break;
				case(Alignment.PositionAndAxis1):
					positionAlignment=PositionAlignment.XYZ;
					orientationAlignment=OrientationAlignment.Axis1;
				break;
				case(Alignment.PositionAndAxis2):
					positionAlignment=PositionAlignment.XYZ;
					orientationAlignment=OrientationAlignment.Axis2;
				break;
				case(Alignment.Position):
					positionAlignment=PositionAlignment.XYZ;
					orientationAlignment = OrientationAlignment.None;
				break;
				case(Alignment.Rotation):
					positionAlignment=PositionAlignment.None;
					orientationAlignment = OrientationAlignment.AllAxes;
				break;
				case(Alignment.Axis1):
					positionAlignment=PositionAlignment.None;
					orientationAlignment = OrientationAlignment.Axis1;
				break;
				case(Alignment.Axis2):
					positionAlignment=PositionAlignment.None;
					orientationAlignment = OrientationAlignment.Axis2;
				break;
				case(Alignment.None):
					positionAlignment=PositionAlignment.None;
					orientationAlignment = OrientationAlignment.None;
				break;
				}
				alignment=Alignment.Converted;
			}
		}
		/// <summary>
		/// When true, Start overwrites parent with the rigid body or part found above this
		/// keypoint.
		/// </summary>
		public bool setParentFromHierarchy = true;
		public bool showPreview = true;///<summary>Set to True to display the virtual object represting the placing state</summary>/// #ld-is-read-only

		/// <summary>
		/// Applies only to Collision and Interference targets. With monitored bodies, it ensures a
		/// group monitor exists on this GameObject, sets its type to match the target, filters by
		/// body, and copies the bodies into a fresh array. With none, it removes the monitor. This
		/// should run before UpdateContactsMonitor, which needs the monitor.
		/// </summary>
		public void SetCollisionGroupsMonitor()
		{
			if(validationTarget == ValidationTarget.Collision || validationTarget == ValidationTarget.Interference)
			{
				if(monitoredRigidBodies!=null && monitoredRigidBodies.Length>0){

					if(collisionGroupsMonitor==null){
						collisionGroupsMonitor = GetComponent<RalmeTor.Core.Collision.Monitoring.XdeCollisionGroupsMonitor>();
					}
					if(collisionGroupsMonitor==null){
						collisionGroupsMonitor = gameObject.AddComponent<RalmeTor.Core.Collision.Monitoring.XdeCollisionGroupsMonitor>();
					}

					if(validationTarget == ValidationTarget.Collision){ 
						collisionGroupsMonitor.type = xde_types.core.monitoring_type.MONITORING_CONTACT; 
					} else { 
						collisionGroupsMonitor.type = xde_types.core.monitoring_type.MONITORING_INTERFERENCE;
					}

                    collisionGroupsMonitor.filter = xde_types.core.monitoring_filter.MONITORING_BODY;
					collisionGroupsMonitor.bodies = new RalmeTor.Core. XdeBody[monitoredRigidBodies.Length];
					for(int i=0;i<collisionGroupsMonitor.bodies.Length;i++)
					{
						collisionGroupsMonitor.bodies[i] = monitoredRigidBodies[i];
					}
				}
				else{
					RemoveCollisionGroupsMonitor();
				}
			}
		}
		/// <summary>
		/// Destroys the group monitor component, using DestroyImmediate outside play mode.
		/// </summary>
		public void RemoveCollisionGroupsMonitor()
		{
			if(collisionGroupsMonitor!=null)
			{
				if(Application.isPlaying){
					Destroy(collisionGroupsMonitor);
				}else{
					DestroyImmediate(collisionGroupsMonitor);
				}
			}
		}

		/// <summary>
		/// Only diagnoses and changes no rules. For each placing using this keypoint, it pairs
		/// every interest-point part's rigid body with every monitored body. It compares the rule
		/// mode between their first collision groups with the mode the target needs, and bodies
		/// without a first group are skipped.
		/// </summary>
		public void CheckCollisionRules()
		{
			var rules = GameObject.FindObjectOfType<RalmeTor.Core.Collision.XdeCollisionRuleSet>();
			if(rules!=null)
			{
				var placings = GameObject.FindObjectsOfType<XdeAsbPlacing>();
                if(validationTarget == ValidationTarget.Collision || validationTarget == ValidationTarget.Interference ){

					// The rule set's configuration is loaded before any mode lookup so that
					// GetMode reflects the current rules.
					rules.LoadConfiguration();
					foreach(var placing in placings)
					{
						if(placing.keypoints!=null&& placing.keypoints.Contains(this) )
						{
							foreach(var item in placing.interestPoints ){
								var bodyA =	item.Part?.GetComponent<RalmeTor.Core.XdeRigidBody>();
								if(bodyA!=null)
								{
									foreach(var bodyB in monitoredRigidBodies){
										if(bodyA.collisionGroups.Count>0 && bodyA.collisionGroups[0]!=null && bodyB.collisionGroups.Count>0 &&  bodyB.collisionGroups[0] !=null)
										{
											var mode = rules.GetMode(bodyA.collisionGroups[0],bodyB.collisionGroups[0]);
											if(validationTarget == ValidationTarget.Collision && mode!=xde_types.core.collision_mode.CONTACT )
											{
												Debug.LogWarning("XdeAsbKeypoint \""+ this.name +"\" needs that collision rules between groups \"" +bodyA.collisionGroups[0].name+"\" and \"" + bodyB.collisionGroups[0].name + "\"  be set on Collision in order to work.",this);
											}
											else if(validationTarget == ValidationTarget.Interference && mode!=xde_types.core.collision_mode.INTERFERENCE )
											{
												Debug.LogWarning("XdeAsbKeypoint \""+ this.name +"\" needs that collision rules between groups \"" +bodyA.collisionGroups[0].name+"\" and \"" + bodyB.collisionGroups[0].name + "\"  be set on Interference in order to work.",this);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
