/*
 * Tells, for each tracked hand, whether it is open or closed, and raises Unity events when that
 * changes. Awake collects each hand's palm and four intermediate finger bones from child
 * LeapMotionTransform nodes and activates them. Each frame, Update scores each hand as the mean
 * angle between the palm and finger forward axes and compares that score with the threshold and
 * with the previous frame's score. After a hand closes, its closed event repeats every frame for
 * echoDuration seconds. Update only runs while the optional permission filter on the same
 * GameObject allows it.
 */
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core;
using RalmeTor.Hand.Device;
using xde_types;

namespace RalmeTor.Assembly
{
	[AddComponentMenu("XDE/Assembly/Xde Asb Leap Motion Hand Grasping")]
	public class XdeAsbLeapMotionHandGrasping : MonoBehaviour, IXdePermissionUser
	{
		/// <summary>
		/// Mean palm-to-finger angle, in degrees, at or above which a hand counts as closed.
		/// </summary>
		[Range(0, 180)]
		public int handGraspingThreshold = 110;

		public UnityEvent onRightHandOpened;
		public UnityEvent onRightHandClosed;
		public UnityEvent onLeftHandOpened;
		public UnityEvent onLeftHandClosed;
		public float echoDuration = 0.5f;
		/// <summary>
		/// Time.time at which the current closed echo began; zero or less means no echo is running.
		/// </summary>
		private float echoStartRight = -1f;
		private float echoStartLeft = -1f;

		/// <summary>
		/// Previous frame's score, used to detect the threshold being crossed in either direction.
		/// </summary>
		private float graspingLeft = 0f;
		private float graspingRight = 0f;

		[HideInInspector]
		[System.Obsolete]
		public string clientId="";

		private Transform palmRight;
		private Transform[] fingersRight;
		private Transform palmLeft;
		private Transform[] fingersLeft;

		IXdePermissionFilter permissionFilter;

		/// <summary>
		/// With no filter component, permission is granted.
		/// </summary>
		public bool CheckPermission()
		{
			bool ret = true;
			if (permissionFilter != null)
			{
				ret = permissionFilter.HasPermission();
			}
			return ret;
		}
		public void UpdatePermission()
		{
			permissionFilter = GetComponent<IXdePermissionFilter>();
		}

		private void Awake()
		{
			UpdatePermission();

			this.fingersRight = new Transform[4];
			this.fingersLeft = new Transform[4];

			// Inactive children are included because CreateLeapMotionNodesIfNeeded leaves
			// generated nodes inactive. Slots 0 to 3 hold the index, middle, annular and little
			// fingers, and any node not on the right hand counts as left.
			LeapMotionTransform[] leapMotionNodes = base.transform.GetComponentsInChildren<LeapMotionTransform>(true);
			foreach (LeapMotionTransform node in leapMotionNodes)
			{
				if (node.handSide == leap_hands.leap_righthand)
				{
					if (node.boneId == leap_bones.leap_palm)
					{
						this.palmRight = node.transform;
					}
					else if (node.boneId == leap_bones.leap_index_intermediate)
					{
						this.fingersRight[0] = node.transform;
					}
					else if (node.boneId == leap_bones.leap_middle_intermediate)
					{
						this.fingersRight[1] = node.transform;
					}
					else if (node.boneId == leap_bones.leap_annular_intermediate)
					{
						this.fingersRight[2] = node.transform;
					}
					else if (node.boneId == leap_bones.leap_little_intermediate)
					{
						this.fingersRight[3] = node.transform;
					}
				}
				else
				{
					if (node.boneId == leap_bones.leap_palm)
					{
						this.palmLeft = node.transform;
					}
					else if (node.boneId == leap_bones.leap_index_intermediate)
					{
						this.fingersLeft[0] = node.transform;
					}
					else if (node.boneId == leap_bones.leap_middle_intermediate)
					{
						this.fingersLeft[1] = node.transform;
					}
					else if (node.boneId == leap_bones.leap_annular_intermediate)
					{
						this.fingersLeft[2] = node.transform;
					}
					else if (node.boneId == leap_bones.leap_little_intermediate)
					{
						this.fingersLeft[3] = node.transform;
					}
				}
			}
			if (this.palmLeft != null)
			{
				this.palmLeft.gameObject.SetActive(true);
			}
			if (this.palmRight != null)
			{
				this.palmRight.gameObject.SetActive(true);
			}
			for (int j = 0; j < this.fingersRight.Length; j++)
			{
				if (this.fingersRight[j] != null)
				{
					this.fingersRight[j].gameObject.SetActive(true);
				}
				if (this.fingersLeft[j] != null)
				{
					this.fingersLeft[j].gameObject.SetActive(true);
				}
			}
		}

		private void Start()
		{
		}

		private void Update()
		{
			// Scoring reads all ten transforms without null checks, so both palms and all eight
			// fingers must have been found in Awake.
			if (!CheckPermission())
				return;

			float rightScore = 0f;
			for (int i = 0; i < this.fingersRight.Length; i++)
			{
				rightScore += Vector3.Angle(this.palmRight.forward, this.fingersRight[i].forward);
			}
			// Averages the four angles: 100, 120, 130 and 110 degrees sum to 460, giving 115,
			// which is closed at the default threshold of 110.
			rightScore *= 0.25f;
			if (rightScore >= this.handGraspingThreshold && this.graspingRight < this.handGraspingThreshold)
			{
				echoStartRight = Time.time;
				// With echoDuration zero or less the window check below never passes, so the
				// closed event is raised once here instead.
				if (echoDuration <= 0f && this.onRightHandClosed != null)
				{
					this.onRightHandClosed.Invoke();
				}
			}
			else if (rightScore < this.handGraspingThreshold && this.graspingRight >= this.handGraspingThreshold)
			{
				if (this.onRightHandOpened != null)
				{
					this.onRightHandOpened.Invoke();
				}
				echoStartRight = 0f;
			}

			// Inside the window the closed event fires on every frame; with 0.5 it repeats for
			// half a second after closing. Opening sets the start to zero and ends the echo.
			if(echoStartRight > 0f && Time.time-echoStartRight < echoDuration)
            {
				if (this.onRightHandClosed != null)
				{
					this.onRightHandClosed.Invoke();
				}
			}
			else { echoStartRight = 0f; }

			graspingRight = rightScore;

			float leftScore = 0f;
			for (int i = 0; i < this.fingersRight.Length; i++)
			{
				leftScore += Vector3.Angle(this.palmLeft.forward, this.fingersLeft[i].forward);
			}
			leftScore *= 0.25f;
			if (leftScore >= this.handGraspingThreshold && this.graspingLeft < this.handGraspingThreshold)
			{
				echoStartLeft = Time.time;
				if (echoDuration <= 0f && this.onLeftHandClosed != null)
				{
					this.onLeftHandClosed.Invoke();
				}
			}
			else if (leftScore < this.handGraspingThreshold && this.graspingLeft >= this.handGraspingThreshold)
			{
				if (this.onLeftHandOpened != null)
				{
					this.onLeftHandOpened.Invoke();
				}
				echoStartLeft = 0f;
			}
			if (echoStartLeft > 0f && Time.time - echoStartLeft < echoDuration)
			{
				if (this.onLeftHandClosed != null)
				{
					this.onLeftHandClosed.Invoke();
				}
			}
			else { echoStartLeft = 0f; }

			graspingLeft = leftScore;
		}

		public float getRightGraspingScore()
		{
			return graspingRight;
		}

		public float getLeftGraspingScore()
		{
			return graspingLeft;
		}

		public void DisableMeshRenderers()
		{
			// Only active renderers are found, and their whole GameObjects are deactivated.
			MeshRenderer[] meshRenderers = base.transform.GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < meshRenderers.Length; i++)
			{
				meshRenderers[i].gameObject.SetActive(false);
			}
		}

		public void CreateLeapMotionNodesIfNeeded()
		{
			// Nodes are generated only when none exist and are left inactive; Awake reactivates
			// the ones it maps.
			if (base.transform.GetComponentsInChildren<LeapMotionTransform>(true).Length == 0)
			{
				LeapMotionTransforms leapMotionTransforms = base.GetComponent<LeapMotionTransforms>();
				if (leapMotionTransforms)
				{
					leapMotionTransforms.GenerateLeapMotionNodes();
					LeapMotionTransform[] leapMotionNodes = base.transform.GetComponentsInChildren<LeapMotionTransform>(true);
					for (int i = 0; i < leapMotionNodes.Length; i++)
					{
						leapMotionNodes[i].gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
