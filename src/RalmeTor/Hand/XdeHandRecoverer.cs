using xde_types;
using UnityEngine;
using xde;
using xde.client;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Hand;
using RalmeTor.Hand.Device;

namespace RalmeTor.Hand
{
	/// <summary>
	/// Hand Recovery.
	/// Used to get you hand back in the Sim when using a non 1-1 solution.
	/// </summary>
	[AddComponentMenu("XDE/Hand/Xde Hand Recoverer")]
	public class XdeHandRecoverer : MonoBehaviour, IXdePermissionUser
	{
		/// <summary>
		/// Threshold to detect a tearing most hand distance between phantom and used body part.
		/// </summary>
		public float startRecoveringDistanceThreshold = 0.75f;

		/// <summary>
		/// Threshold to detect when the hand has been cleared up after the teared up case.
		/// </summary>
		public float stopRecoveringDistanceThreshold = 0.1f;

		/// <summary>
		/// Start fills in whichever body parts were left unset from the device; parts set by hand
		/// are never overwritten.
		/// </summary>
		[TooltipAttribute("If the Skeleton Device is set, the Client Id, the Tracked and Physical Body Parts are automatically set.")]
		public XdeSkeletonDevice skeletonDevice;
		[TooltipAttribute("Let the Skeleton Device unset to define the Body Part.")]
		public Transform trackedBodyPart;
		[TooltipAttribute("Let the Skeleton Device unset to define the Body Part.")]
		public Transform physicalBodyPart;

		XdeCollisionGroup[] groupsBodyPart;
		XdeRigidBody mainBodyPart;
		XdeRigidBody[] allBodyParts;

		XdeScene scene;

		/// <summary>
		/// Hysteresis state: recovery starts at 0.75 m apart and ends under 0.1 m, so the hand does
		/// not toggle between the two thresholds.
		/// </summary>
		private bool recoveringInProcess;

		private XdeCollisionRuleSet ruleSet;
		/// <summary>
		/// The Client Id is deprecated, use directly the Client Config in XdeSuperBehaviour.
		/// </summary>
		[System.Obsolete][HideInInspector]
		public string clientId = "";

		IXdePermissionFilter permissionFilter;

		/// <summary>
		/// The permission filter must be cached before any Start runs, since initialization depends
		/// on it.
		/// </summary>
		void Awake()
		{
			// it must be done before any other initialization
			// since the initialization relies in the Editor on the permission
			UpdatePermission();
		}

		public bool CheckPermission ()
		{
			// With no filter component, permission is granted.
			bool res = true; // accepts any permission is default case
			if (permissionFilter != null)
				res = permissionFilter.HasPermission ();
			return res;
		}

		// Call it after you have explicitly added the filter
		public void UpdatePermission ()
		{
			// GetComponent returns null when no filter exists, which restores the default of
			// granting permission.
			permissionFilter = gameObject.GetComponent<IXdePermissionFilter> ();
		}

		// Use this for initialization
		void Start()
		{
            SetBodyPartsFromSkeleton();

			if (CheckPermission())
			{
				// find the corresponding scene if any
				scene = FindObjectOfType<XdeScene>() as XdeScene;

				// find the corresponding collision rule set if any
				ruleSet = FindObjectOfType<XdeCollisionRuleSet>() as XdeCollisionRuleSet;
			}
			else
			{
				// Clearing both parts makes Update skip this client entirely.
				trackedBodyPart = physicalBodyPart = null;
			}
		}

		public void SetBodyPartsFromSkeleton()
		{
            // For a device, the physical part is its "palm" child, if one exists.
            if (skeletonDevice != null && physicalBodyPart == null)
            {
                // The physical body should be device specific if any
                physicalBodyPart = skeletonDevice.transform.Find("palm");
            }
            if (physicalBodyPart != null)
            {
                XdeRigidBody palmBody = physicalBodyPart.GetComponent<XdeRigidBody>();
                if (palmBody != null)
                {
                    mainBodyPart = palmBody;
                    // Snapshot of the palm's groups; groups added later are not included in
                    // recovery.
                    groupsBodyPart = palmBody.collisionGroups.ToArray();
                    // retrieve all siblings
                    if (palmBody.transform.parent != null)
                    {
                        // All rigid bodies under the palm's parent, including the palm itself, are
                        // moved in and out of groups together.
                        allBodyParts = palmBody.transform.parent.GetComponentsInChildren<XdeRigidBody>();
                    }
                }
            }

			if (skeletonDevice != null && trackedBodyPart == null)
			{
				// The tracked body depends on device
				XdeTransformSkeletonDevice transformDevice = skeletonDevice as XdeTransformSkeletonDevice;
				if (transformDevice)
				{
					if (transformDevice.trackers.Count > 0)
						trackedBodyPart = transformDevice.trackers[0];
				}
				else // Leap
				{
					XdeLeapSkeletonDevice leapDevice = skeletonDevice as XdeLeapSkeletonDevice;
					if (leapDevice)
					{
						// Throws if the leap device has no parent transform.
						var leapBones = leapDevice.transform.parent.GetComponentsInChildren<LeapMotionTransform>();
						foreach (var bone in leapBones)
						{
							// With several matching palms, the last one found wins.
							if (bone.handSide == leapDevice.handSide && bone.boneId == xde_types.leap_bones.leap_palm)
								trackedBodyPart = bone.transform;
						}
					}
				}
			}
        }


		// Update is called once per frame
		void Update()
		{
			// Once recorded, test if there is a need to recovering
			if (trackedBodyPart != null && physicalBodyPart != null && scene != null
				&& scene.SimulationState == SIMULATION_STATE.ACTIVE)
			{
				// Distance is in world units between the tracked pose and the simulated palm.
				float distancePhantomToBody = Vector3.Distance(trackedBodyPart.position, physicalBodyPart.position);
				if (!recoveringInProcess && distancePhantomToBody >= startRecoveringDistanceThreshold)
				{
					// Disable Interactions
					DisableEveryInteractions();
				}
				else if (recoveringInProcess && distancePhantomToBody < stopRecoveringDistanceThreshold)
				{
					// Enable Interactions
					RestoreEveryInteractions();
				}
			}
		}

		/// <summary>
		/// Disables all the bodies interactions from the group to leave the phantom hand to catch up our body part.
		/// </summary>
		private void DisableEveryInteractions()
		{
			// remove all the body parts from all the assigned hand colision groups (anyway inherited)
			if (ruleSet != null)
			{
                // Without bodies or groups nothing is removed and recoveringInProcess stays false,
                // so this is retried every frame.
                if (allBodyParts == null || allBodyParts.Length == 0 || groupsBodyPart == null || groupsBodyPart.Length == 0)
                    return;
                int lastBody = allBodyParts.Length - 1;
                int lastGroup = groupsBodyPart.Length - 1;
                // remove all bodies for each group
                for (int i = 0; i < allBodyParts.Length; i++)
				{
					for (int j = 0; j < groupsBodyPart.Length; j++)
					{
						if (groupsBodyPart[j] != null)
						{
							// Colliders are refreshed only on the final body and group pair, so
							// the update happens once after all the removals.
							bool removeCollidersNow = (i == lastBody && j == lastGroup);
							ruleSet.RemoveBodyFromGroup(groupsBodyPart[j], allBodyParts[i], removeCollidersNow, true);
						}
					}
				}
				// Set only when a rule set exists; otherwise recovery never starts.
				recoveringInProcess = true;
			}
		}

		/// <summary>
		/// Enables all the bodies interactions to set back the phantom hand to our body part.
		/// </summary>
		private void RestoreEveryInteractions()
		{
			// add all the body parts back to all the assigned hand colision groups (anyway inherited)
			if (ruleSet != null)
			{
                if (allBodyParts == null || allBodyParts.Length == 0 || groupsBodyPart == null || groupsBodyPart.Length == 0)
                    return;
                int lastBody = allBodyParts.Length - 1;
                int lastGroup = groupsBodyPart.Length - 1;
                // add all bodies for each group
                for (int i = 0; i < allBodyParts.Length; i++)
				{
					for (int j = 0; j < groupsBodyPart.Length; j++)
					{
						if (groupsBodyPart[j] != null)
						{
							// This mirrors the removal: colliders are refreshed once, on the last
							// pair.
							bool addCollidersNow = (i == lastBody && j == lastGroup);
							ruleSet.AddBodyToGroup(groupsBodyPart[j], allBodyParts[i], addCollidersNow, true);
						}
					}
				}
				recoveringInProcess = false;
			}
		}
	}
}
