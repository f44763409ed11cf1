/*
 * Builds a roller conveyor out of generated GameObjects that carry physics components. It makes a
 * motor body with a velocity-controlled hinge, a row of roller bodies whose hinges are mapped to
 * that motor, and optional side rails. CreateConveyor checks the keypoints for the selected path
 * type, reuses or creates the motor, and then ComputePath fills two parallel lists of roller
 * positions and rotations. Both the roller builder and the curved-rail builder read those lists,
 * so the rails must be built after the path. Straight paths step along each segment with a
 * carried-over offset; quadratic, cubic and circular paths sample a Bézier curve, and the circle
 * is approximated by one cubic arc. DestroyConveyor removes the generated children by name, and
 * UpdateDesiredVelocity changes the speed of an existing motor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Collision;

namespace RalmeTor.Core.Utils
{
	public class XdeConveyorCreator : MonoBehaviour
	{
		/// <summary>
		/// Selects which keypoint set and which path builder ComputePath uses. LINEAR is a polyline
		/// through any number of keypoints, QUADRATIC and CUBIC are single Bézier curves, and
		/// CIRCLE is an arc turned into a cubic Bézier.
		/// </summary>
		public enum ConveyorType
		{
			LINEAR,
			QUADRATIC,
			CUBIC,
			CIRCLE
		}

		/// <summary>
		/// Parent of every generated child. Each lookup and each creation falls back to this
		/// component's own transform when root is unset, using Unity's implicit bool check.
		/// </summary>
		public GameObject root;

		/// <summary>
		/// Parent body for the motor hinge, for each roller's mapped joint and for the guides'
		/// fixed joint.
		/// </summary>
		public XdeRigidBody xdeRoot;

		public XdeContactMaterial conveyorContactMaterial;

		[Obsolete("Use conveyorCollisionGroup instead.")]
		public XdeLayerRef conveyorLayer;

		/// <summary>
		/// Added to the collision groups of every roller body.
		/// </summary>
		public XdeCollisionGroup conveyorCollisionGroup = null;

		public bool createGuides;

		public XdeContactMaterial guidesContactMaterial;

		[Obsolete("Use guidesCollisionGroup instead.")]
		public XdeLayerRef guidesLayer;

		public XdeCollisionGroup guidesCollisionGroup = null;

		/// <summary>
		/// Linear surface speed of the rollers. The motor receives it as an angular velocity of
		/// speed divided by roller radius, expressed in degrees.
		/// </summary>
		[TooltipAttribute("Desired velocity in m/s")]
		public float desiredVelocity = 0.5f;

		/// <summary>
		/// Roller diameter. It also sets the rails' diameter, their height above the roller axes
		/// (twice this value) and the dilation radius of every line collider.
		/// </summary>
		public float cylinderDiameter = 0.05f;

		/// <summary>
		/// Target spacing between roller centres. Straight paths keep it exactly, while curved
		/// paths use it only to choose the number of curve steps.
		/// </summary>
		public float cylinderDistance = 0.1f;

		/// <summary>
		/// Roller length along its own axis. The rails sit half of (width + diameter) to each side
		/// of the path.
		/// </summary>
		public float cylinderWidth = 0.5f;

		[Obsolete("Use conveyorContactMaterial instead.")]
		public string conveyorMaterial = "";

		[Obsolete("Use guidesContactMaterial instead.")]
		public string guidesMaterial = "";

		[HideInInspector]
		public XdeConveyorCreator.ConveyorType conveyorType;

		public Transform[] linearKeypoints;

		/// <summary>
		/// ComputePath indexes elements 0 to 2 here and elements 0 to 3 in cubicKeypoints, so these
		/// arrays need at least that many entries.
		/// </summary>
		public Transform[] quadraticKeypoints = new Transform[3];

		public Transform[] cubicKeypoints = new Transform[4];

		/// <summary>
		/// Parallel to cylinderRot: index i is the world position of roller i. ComputePath clears
		/// and refills both lists, and CreatePath and CreateBezierGuides read them.
		/// </summary>
		private List<Vector3> cylinderPos = new List<Vector3>();

		private List<Quaternion> cylinderRot = new List<Quaternion>();

		public Transform circleP0;

		/// <summary>
		/// Sweep of the arc in degrees. The turn itself uses its absolute value, while the Bézier
		/// handle length uses the value as given.
		/// </summary>
		public float circleAngle = 90f;

		public float circleRadius = 1f;

		/// <summary>
		/// Chooses the side of the start point where the circle's centre lies and the direction of
		/// the yaw turn.
		/// </summary>
		public bool circleClockwise;

		/// <summary>
		/// Only acts when a motor already exists under the parent. When there is none, the call
		/// does nothing.
		/// </summary>
		public void UpdateDesiredVelocity()
		{
			XdeUnitJointPDController motorController = ((!root) ? base.transform : root.transform).Find("ConveyorMotor")?.GetComponent<XdeUnitJointPDController>();
			if (motorController != null)
			{
				// Example: 0.5 m/s on a 0.05 m roller gives 0.5 / 0.025 = 20 rad/s, which is about
				// 1145.9 degrees per second.
				motorController.WriteDesiredVelocity(Mathf.Rad2Deg * desiredVelocity / ((double)cylinderDiameter / 2.0));
			}
		}

		/// <summary>
		/// Validates the keypoints for the current type, then builds the motor (unless one exists),
		/// the rollers and, if requested, the guides.
		/// </summary>
		public void CreateConveyor()
		{
			bool allKeypointsSet = true;
			if (conveyorType == XdeConveyorCreator.ConveyorType.LINEAR)
			{
				for (int i = 0; i < linearKeypoints.Length; i++)
				{
					allKeypointsSet = allKeypointsSet && linearKeypoints[i] != null;
				}
			}
			else if (conveyorType == XdeConveyorCreator.ConveyorType.QUADRATIC)
			{
				for (int j = 0; j < quadraticKeypoints.Length; j++)
				{
					allKeypointsSet = allKeypointsSet && quadraticKeypoints[j] != null;
				}
			}
			else if (conveyorType == XdeConveyorCreator.ConveyorType.CUBIC)
			{
				for (int k = 0; k < cubicKeypoints.Length; k++)
				{
					allKeypointsSet = allKeypointsSet && cubicKeypoints[k] != null;
				}
			}
			else if (conveyorType == XdeConveyorCreator.ConveyorType.CIRCLE)
			{
				// For a circle only the start transform is required, because the other
				// construction points are derived.
				allKeypointsSet = circleP0 != null;
			}
			// If any required keypoint is null, it returns without building anything and without
			// reporting it.
			if (!allKeypointsSet)
			{
				return;
			}
			// An existing motor is reused so that new rollers map onto the same hinge.
			XdeHingeJoint xdeHingeJoint = ((!root) ? base.transform : root.transform).Find("ConveyorMotor")?.GetComponent<XdeHingeJoint>();
			if (xdeHingeJoint == null)
			{
				xdeHingeJoint = CreateMotor();
			}
			// The path must be computed before the guides, because CreateBezierGuides reads the
			// cylinderPos and cylinderRot lists that this call fills.
			CreatePath(xdeHingeJoint);
			if (createGuides)
			{
				CreateGuides();
			}
		}

		/// <summary>
		/// Find returns the first child with each name, so a single call removes one motor, one
		/// path and one guides object.
		/// </summary>
		public void DestroyConveyor()
		{
			GameObject motor = ((!root) ? base.transform : root.transform).Find("ConveyorMotor")?.gameObject;
			if (motor != null)
			{
				UnityEngine.Object.DestroyImmediate(motor);
			}
			GameObject path = ((!root) ? base.transform : root.transform).Find("ConveyorPath")?.gameObject;
			if (path != null)
			{
				UnityEngine.Object.DestroyImmediate(path);
			}
			GameObject guides = ((!root) ? base.transform : root.transform).Find("ConveyorGuides")?.gameObject;
			if (guides != null)
			{
				UnityEngine.Object.DestroyImmediate(guides);
			}
		}

		/// <summary>
		/// The motor is a unit-mass body hinged to xdeRoot about its local X axis and driven by a
		/// velocity-mode PD controller. The rollers follow its angle through mapped joints.
		/// </summary>
		private XdeHingeJoint CreateMotor()
		{
			GameObject motor = new GameObject("ConveyorMotor");
			motor.transform.SetParent((!root) ? base.transform : root.transform);
			motor.transform.localPosition = new Vector3(0f, 0f, 0f);
			motor.transform.localRotation = Quaternion.identity;
			motor.transform.localScale = new Vector3(1f, 1f, 1f);
			XdeRigidBody xdeRigidBody = motor.AddComponent<XdeRigidBody>();
			xdeRigidBody.contactMaterial = conveyorContactMaterial;
			xdeRigidBody.mass = 1.0;
			xdeRigidBody.overwriteCOG = true;
			xdeRigidBody.centerOfGravity = new Vector3(0f, 0f, 0f);
			xdeRigidBody.customMomentsOfInertia = true;
			xdeRigidBody.defineFullInertiaMatrix = true;
			XdeHingeJoint xdeHingeJoint = motor.AddComponent<XdeHingeJoint>();
			xdeHingeJoint.parentBody = xdeRoot;
			xdeHingeJoint.configurationTransform = motor.transform;
			xdeHingeJoint.axis = new Vector3(1f, 0f, 0f);
			XdeUnitJointPDController xdeUnitJointPDController = motor.AddComponent<XdeUnitJointPDController>();
			xdeUnitJointPDController.targetJoint = xdeHingeJoint;
			xdeUnitJointPDController.mode = xde_types.core.coupling_mode.VELOCITY;
			// Same conversion as UpdateDesiredVelocity, so a rebuilt motor starts at the current
			// speed setting.
			xdeUnitJointPDController.desiredVelocity = Mathf.Rad2Deg * desiredVelocity / ((double)cylinderDiameter / 2.0);
			xdeUnitJointPDController.derivedGain = 1000.0;
			xdeUnitJointPDController.enableOnStart = true;
			return xdeHingeJoint;
		}

		/// <summary>
		/// Creates one roller per computed position. Each roller takes the rotation at the same
		/// index, so both lists must have equal length, and ComputePath keeps them equal.
		/// </summary>
		private void CreatePath(XdeHingeJoint motorJoint)
		{
			GameObject path = new GameObject("ConveyorPath");
			path.transform.parent = ((!root) ? base.transform : root.transform);
			path.transform.localPosition = new Vector3(0f, 0f, 0f);
			path.transform.localRotation = Quaternion.identity;
			path.transform.localScale = new Vector3(1f, 1f, 1f);
			ComputePath();
			for (int i = 0; i < cylinderPos.Count; i++)
			{
				CreateCylinder(cylinderPos[i], cylinderRot[i], path, "Cylinder" + i, motorJoint);
			}
		}

		private void ComputePath()
		{
			cylinderPos.Clear();
			cylinderRot.Clear();
			if (conveyorType == XdeConveyorCreator.ConveyorType.LINEAR)
			{
				float offset = 0f;
				for (int i = 0; i < linearKeypoints.Length - 1; i++)
				{
					offset = ComputeStraightLine(linearKeypoints[i], linearKeypoints[i + 1], offset);
				}
			}
			else if (conveyorType == XdeConveyorCreator.ConveyorType.QUADRATIC)
			{
				ComputeQuadraticLine(quadraticKeypoints[0], quadraticKeypoints[1], quadraticKeypoints[2]);
			}
			else if (conveyorType == XdeConveyorCreator.ConveyorType.CUBIC)
			{
				ComputeCubicLine(cubicKeypoints[0], cubicKeypoints[1], cubicKeypoints[2], cubicKeypoints[3]);
			}
			else if (conveyorType == XdeConveyorCreator.ConveyorType.CIRCLE)
			{
				ComputeCircleLine();
			}
		}

		/// <summary>
		/// Places rollers every cylinderDistance along one segment, starting offset metres from t1,
		/// and returns the offset for the next segment. This keeps the spacing even across corners.
		/// All rollers on the segment share one rotation.
		/// </summary>
		private float ComputeStraightLine(Transform t1, Transform t2, float offset)
		{
			Vector3 normalized = (t2.position - t1.position).normalized;
			Vector3 v = new Vector3(normalized.x, 0f, normalized.z);
			float x = 0f;
			// Yaw is t1's yaw plus the signed horizontal angle from t1's right axis to the segment
			// direction. The sign comes from the up component of their cross product.
			float y = t1.rotation.eulerAngles.y + Mathf.Sign(Vector3.Dot(Vector3.up, Vector3.Cross(t1.transform.right, v))) * Vector3.Angle(t1.transform.right, v);
			// Pitch is stored in Z as the segment's slope angle: vertical rise over horizontal
			// run.
			float z = Mathf.Rad2Deg * Mathf.Atan(normalized.y / Mathf.Sqrt(normalized.x * normalized.x + normalized.z * normalized.z));
			Quaternion item = Quaternion.Euler(x, y, z);
			// A zero offset starts exactly at t1. MoveTowards clamps at t2 if the offset is longer
			// than the segment.
			Vector3 position = ((offset != 0f) ? Vector3.MoveTowards(t1.position, t2.position, offset) : t1.position);
			cylinderPos.Add(position);
			cylinderRot.Add(item);
			Vector3 remaining = t2.position - position;
			while (remaining.magnitude >= cylinderDistance)
			{
				position = Vector3.MoveTowards(position, t2.position, cylinderDistance);
				cylinderPos.Add(position);
				cylinderRot.Add(item);
				remaining = t2.position - position;
			}
			// Example: distance 0.1 on a 0.25 m segment puts rollers at 0, 0.1 and 0.2, leaving
			// 0.05 and returning 0.05. On a 0.2 m segment the remainder is 0, so it returns 0.1
			// and the shared corner point gets only one roller.
			return cylinderDistance - remaining.magnitude;
		}

		/// <summary>
		/// Samples the cubic Bézier at evenly spaced parameter values, then gives each roller a
		/// rotation based on the direction between its neighbours. An empty result comes from a
		/// zero-length curve.
		/// </summary>
		private void ComputeCubicLine(Transform p0, Transform p1, Transform p2, Transform p3)
		{
			float length = ComputeCubicLength(p0.position, p1.position, p2.position, p3.position);
			if (length != 0f)
			{
				// Example: a 1.03 m curve with 0.1 m spacing gives 11 steps and 12 rollers.
				int stepCount = (int)Mathf.Ceil(length / cylinderDistance);
				// The loop runs stepCount + 1 times so both end points, t = 0 and t = 1, get a roller.
				for (int i = 0; i < stepCount + 1; i++)
				{
					// Steps are even in t, not in arc length, so actual roller gaps vary along the
					// curve and average length / stepCount.
					float t = 1f / stepCount * i;
					cylinderPos.Add(ComputeCubicPoint(t, p0.position, p1.position, p2.position, p3.position));
				}
				Vector3 oldDir = p0.right;
				// The first roller has no predecessor, so a virtual point is placed
				// cylinderDistance behind p0 along its yaw-rotated X axis, (cos yaw, 0, -sin yaw).
				cylinderRot.Add(ComputeSplineRotation(p0.position - new Vector3(Mathf.Cos(p0.rotation.eulerAngles.y * Mathf.Deg2Rad) * cylinderDistance, 0f, (float)(0.0 - Mathf.Sin(p0.rotation.eulerAngles.y * Mathf.Deg2Rad) * (double)cylinderDistance)), cylinderPos[1], p0.rotation, ref oldDir));
				for (int j = 1; j < cylinderPos.Count - 1; j++)
				{
					// Central difference: the direction runs from roller j-1 to roller j+1, and
					// the yaw accumulates from the previous roller's rotation.
					cylinderRot.Add(ComputeSplineRotation(cylinderPos[j - 1], cylinderPos[j + 1], cylinderRot[j - 1], ref oldDir));
				}
				// The last roller uses a virtual point cylinderDistance ahead of p3 along its
				// yaw-rotated X axis.
				cylinderRot.Add(ComputeSplineRotation(cylinderPos[cylinderPos.Count - 2], p3.position + new Vector3(Mathf.Cos(p3.rotation.eulerAngles.y * Mathf.Deg2Rad) * cylinderDistance, 0f, (float)(0.0 - Mathf.Sin(p3.rotation.eulerAngles.y * Mathf.Deg2Rad) * (double)cylinderDistance)), cylinderRot[cylinderPos.Count - 2], ref oldDir));
			}
		}

		/// <summary>
		/// Approximates the curve length by summing chords between sampled points.
		/// </summary>
		private float ComputeCubicLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			// The ceiling is taken before multiplying. For example, a control polygon of 2.3 m
			// gives ceil(2.3) × 100 = 300 samples, and coincident control points give 0 samples
			// and a length of 0.
			int sampleCount = (int)Mathf.Ceil((p3 - p2).magnitude + (p2 - p1).magnitude + (p1 - p0).magnitude) * 100;
			List<Vector3> list = new List<Vector3>();
			for (int i = 0; i < sampleCount; i++)
			{
				// t runs from 0 to (n-1)/n, so the last sample is just before the end point.
				float t = 1f / sampleCount * i;
				list.Add(ComputeCubicPoint(t, p0, p1, p2, p3));
			}
			float length = 0f;
			for (int j = 1; j < list.Count; j++)
			{
				length += (list[j] - list[j - 1]).magnitude;
			}
			return length;
		}

		private Vector3 ComputeCubicPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			float u = 1f - t;
			float t2 = t * t;
			float u2 = u * u;
			float u3 = u2 * u;
			float t3 = t2 * t;
			// Bernstein form of the cubic Bézier: weights (1-t)^3, 3(1-t)^2 t, 3(1-t)t^2 and t^3.
			return u3 * p0 + 3f * u2 * t * p1 + 3f * u * t2 * p2 + t3 * p3;
		}

		/// <summary>
		/// Quadratic counterpart of ComputeCubicLine, with the same roller count, virtual end
		/// points and rotation chaining, using p2 as the end transform.
		/// </summary>
		private void ComputeQuadraticLine(Transform p0, Transform p1, Transform p2)
		{
			float length = ComputeQuadraticLength(p0.position, p1.position, p2.position);
			if (length != 0f)
			{
				int stepCount = (int)Mathf.Ceil(length / cylinderDistance);
				for (int i = 0; i < stepCount + 1; i++)
				{
					float t = 1f / stepCount * i;
					cylinderPos.Add(ComputeQuadraticPoint(t, p0.position, p1.position, p2.position));
				}
				Vector3 oldDir = p0.right;
				cylinderRot.Add(ComputeSplineRotation(p0.position - new Vector3(Mathf.Cos(p0.rotation.eulerAngles.y * Mathf.Deg2Rad) * cylinderDistance, 0f, (float)(0.0 - Mathf.Sin(p0.rotation.eulerAngles.y * Mathf.Deg2Rad) * (double)cylinderDistance)), cylinderPos[1], p0.rotation, ref oldDir));
				for (int j = 1; j < cylinderPos.Count - 1; j++)
				{
					cylinderRot.Add(ComputeSplineRotation(cylinderPos[j - 1], cylinderPos[j + 1], cylinderRot[j - 1], ref oldDir));
				}
				cylinderRot.Add(ComputeSplineRotation(cylinderPos[cylinderPos.Count - 2], p2.position + new Vector3(Mathf.Cos(p2.rotation.eulerAngles.y * Mathf.Deg2Rad) * cylinderDistance, 0f, (float)(0.0 - Mathf.Sin(p2.rotation.eulerAngles.y * Mathf.Deg2Rad) * (double)cylinderDistance)), cylinderRot[cylinderPos.Count - 2], ref oldDir));
			}
		}

		private float ComputeQuadraticLength(Vector3 p0, Vector3 p1, Vector3 p2)
		{
			int sampleCount = (int)Mathf.Ceil((p2 - p1).magnitude + (p1 - p0).magnitude) * 100;
			List<Vector3> list = new List<Vector3>();
			for (int i = 0; i < sampleCount; i++)
			{
				float t = 1f / sampleCount * i;
				list.Add(ComputeQuadraticPoint(t, p0, p1, p2));
			}
			float length = 0f;
			for (int j = 1; j < list.Count; j++)
			{
				length += (list[j] - list[j - 1]).magnitude;
			}
			return length;
		}

		private Vector3 ComputeQuadraticPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
		{
			float u = 1f - t;
			float t2 = t * t;
			return u * u * p0 + 2f * u * t * p1 + t2 * p2;
		}

		/// <summary>
		/// Builds temporary transforms for the arc's end point and two Bézier handles, feeds them
		/// to ComputeCubicLine with circleP0, then destroys them. Every offset is applied in world
		/// space, not in circleP0's local axes.
		/// </summary>
		private void ComputeCircleLine()
		{
			GameObject endPoint = new GameObject("GameObjectForConstruction");
			endPoint.transform.position = circleP0.position;
			endPoint.transform.rotation = circleP0.rotation;
			// Moves from the start point to the circle's centre, a radius away along world Z, on a
			// side that depends on circleClockwise.
			endPoint.transform.Translate(0f, 0f, circleClockwise ? (0f - circleRadius) : circleRadius, Space.World);
			endPoint.transform.Rotate(0f, circleClockwise ? Mathf.Abs(circleAngle) : (0f - Mathf.Abs(circleAngle)), 0f, Space.World);
			// Turns the centre-to-start vector by the sweep angle and moves back out by the
			// radius, so the end point lies on the circle.
			endPoint.transform.Translate(Quaternion.Euler(0f, circleClockwise ? Mathf.Abs(circleAngle) : (0f - Mathf.Abs(circleAngle)), 0f) * new Vector3(0f, 0f, circleClockwise ? circleRadius : (0f - circleRadius)), Space.World);
			// Standard cubic-arc handle of 4/3 · tan(angle/4) · radius. Example: a 90° sweep gives
			// about 0.552 × radius.
			float handleLength = circleRadius * 4f / 3f * Mathf.Tan(Mathf.Deg2Rad * circleAngle / 4f);
			GameObject startControl = new GameObject("GameObjectForConstruction");
			startControl.transform.position = circleP0.position;
			startControl.transform.rotation = circleP0.rotation;
			// The start handle lies along world +X, which sets the arc's start tangent.
			startControl.transform.Translate(handleLength, 0f, 0f, Space.World);
			GameObject endControl = new GameObject("GameObjectForConstruction");
			endControl.transform.position = endPoint.transform.position;
			endControl.transform.rotation = endPoint.transform.rotation;
			// The end handle points back along the end tangent, which is world -X turned by the
			// sweep angle.
			endControl.transform.Translate(Quaternion.Euler(0f, circleClockwise ? Mathf.Abs(circleAngle) : (0f - Mathf.Abs(circleAngle)), 0f) * new Vector3(0f - handleLength, 0f, 0f), Space.World);
			ComputeCubicLine(circleP0, startControl.transform, endControl.transform, endPoint.transform);
			UnityEngine.Object.DestroyImmediate(startControl);
			UnityEngine.Object.DestroyImmediate(endControl);
			UnityEngine.Object.DestroyImmediate(endPoint);
		}

		/// <summary>
		/// Returns a rotation for the direction t1 to t2. Yaw is r1's yaw plus the signed
		/// horizontal turn from oldDir, and pitch goes in Z. oldDir is updated so that the next
		/// call measures the turn from this direction.
		/// </summary>
		private Quaternion ComputeSplineRotation(Vector3 t1, Vector3 t2, Quaternion r1, ref Vector3 oldDir)
		{
			Vector3 normalized = (t2 - t1).normalized;
			Vector3 from = new Vector3(oldDir.x, 0f, oldDir.z);
			Vector3 to = new Vector3(normalized.x, 0f, normalized.z);
			float x = 0f;
			float y = r1.eulerAngles.y + Mathf.Sign(Vector3.Dot(Vector3.up, Vector3.Cross(from, to))) * Vector3.Angle(from, to);
			float z = Mathf.Rad2Deg * Mathf.Atan(normalized.y / Mathf.Sqrt(normalized.x * normalized.x + normalized.z * normalized.z));
			oldDir = normalized;
			return Quaternion.Euler(x, y, z);
		}

		/// <summary>
		/// A roller is a unit-mass body whose hinge about its local Z axis is mapped to the motor
		/// joint with scale -1. It has a line-mesh collider child for physics and a
		/// primitive-cylinder child for display.
		/// </summary>
		private void CreateCylinder(Vector3 position, Quaternion rotation, GameObject parent, string name, XdeHingeJoint motorJoint)
		{
			GameObject cylinder = new GameObject(name);
			cylinder.transform.parent = parent.transform;
			cylinder.transform.position = position;
			cylinder.transform.rotation = rotation;
			cylinder.transform.localScale = new Vector3(1f, 1f, 1f);
			Vector3 lossyScale = cylinder.transform.lossyScale;
			XdeRigidBody xdeRigidBody = cylinder.AddComponent<XdeRigidBody>();
			xdeRigidBody.mass = 1.0;
			xdeRigidBody.overwriteCOG = false;
			xdeRigidBody.compositeOffset = 0.001;
			xdeRigidBody.contactMaterial = conveyorContactMaterial;
			xdeRigidBody.collisionGroups.Add(conveyorCollisionGroup);
			XdeMappedJoint xdeMappedJoint = cylinder.AddComponent<XdeMappedJoint>();
			xdeMappedJoint.parentBody = xdeRoot;
			xdeMappedJoint.mappedType = xde_types.core.mapped_joint_type.HINGE;
			xdeMappedJoint.controllingJoint = motorJoint;
			xdeMappedJoint.configurationTransform = xdeMappedJoint.transform;
			xdeMappedJoint.axis = new Vector3(0f, 0f, 1f);
			xdeMappedJoint.scale = -1.0f;
			GameObject phy = new GameObject("Phy");
			phy.transform.parent = cylinder.transform;
			phy.transform.localPosition = new Vector3(0f, 0f, 0f);
			phy.transform.localRotation = Quaternion.identity;
			phy.transform.localScale = new Vector3(1f, 1f, 1f);
			// Dividing by lossyScale.z makes the two end points cylinderWidth apart in world units
			// even under a scaled parent. The dilation then thickens the segment to the roller's
			// diameter.
			Vector3 halfWidth = new Vector3(0f, 0f, cylinderWidth / 2f / lossyScale.z);
			CreateLineMesh(phy, new Vector3[2]
			{
				halfWidth,
				-halfWidth
			}, cylinderDiameter);
			// Unity's primitive cylinder is 2 units tall along Y with a diameter of 1. The 90° X
			// rotation lines its Y axis up with the roller's Z axis.
			GameObject graph = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
			graph.name = "Graph";
			graph.transform.parent = cylinder.transform;
			graph.transform.localPosition = new Vector3(0f, 0f, 0f);
			graph.transform.localRotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
			graph.transform.localScale = Vector3.one;
			// Resetting the scale first makes lossyScale reflect only the parents. Example: a
			// width of 0.5 and a diameter of 0.05 give Y = 0.25 and X = Z = 0.05 under unscaled
			// parents.
			graph.transform.localScale = new Vector3(cylinderDiameter / graph.transform.lossyScale.x, cylinderWidth / 2f / graph.transform.lossyScale.y, cylinderDiameter / graph.transform.lossyScale.z);
		}

		/// <summary>
		/// Guides are a single body fixed to xdeRoot with two rail colliders and two sets of
		/// display pieces. LINEAR paths are built from the keypoints, and all other types from the
		/// computed roller list.
		/// </summary>
		private void CreateGuides()
		{
			GameObject guides = new GameObject("ConveyorGuides");
			guides.transform.parent = ((!root) ? base.transform : root.transform);
			guides.transform.localPosition = new Vector3(0f, 0f, 0f);
			guides.transform.localRotation = Quaternion.identity;
			guides.transform.localScale = new Vector3(1f, 1f, 1f);
			XdeRigidBody xdeRigidBody = guides.AddComponent<XdeRigidBody>();
			xdeRigidBody.mass = 1.0;
			xdeRigidBody.overwriteCOG = false;
			xdeRigidBody.compositeOffset = 0.001;
			xdeRigidBody.contactMaterial = guidesContactMaterial;
			xdeRigidBody.collisionGroups.Add(guidesCollisionGroup);
			XdeFixedJoint xdeFixedJoint = guides.AddComponent<XdeFixedJoint>();
			xdeFixedJoint.parentBody = xdeRoot;
			if (conveyorType == XdeConveyorCreator.ConveyorType.LINEAR)
			{
				CreateLinearGuides(guides);
			}
			else
			{
				CreateBezierGuides(guides);
			}
		}

		/// <summary>
		/// Builds one display cylinder per segment and side, raised by twice the diameter and
		/// shifted along world Z to each side. It gathers the end caps of those pieces as the
		/// vertices of each side's rail polyline.
		/// </summary>
		private void CreateLinearGuides(GameObject guides)
		{
			GameObject rightGraph = new GameObject("RightGraph");
			rightGraph.transform.parent = guides.transform;
			rightGraph.transform.localPosition = new Vector3(0f, 0f, 0f);
			rightGraph.transform.localRotation = Quaternion.identity;
			rightGraph.transform.localScale = new Vector3(1f, 1f, 1f);
			GameObject leftGraph = new GameObject("LeftGraph");
			leftGraph.transform.parent = guides.transform;
			leftGraph.transform.localPosition = new Vector3(0f, 0f, 0f);
			leftGraph.transform.localRotation = Quaternion.identity;
			leftGraph.transform.localScale = new Vector3(1f, 1f, 1f);
			GameObject rightPhy = new GameObject("RightPhy");
			rightPhy.transform.parent = guides.transform;
			rightPhy.transform.localPosition = new Vector3(0f, 0f, 0f);
			rightPhy.transform.localRotation = Quaternion.identity;
			rightPhy.transform.localScale = new Vector3(1f, 1f, 1f);
			GameObject leftPhy = new GameObject("LeftPhy");
			leftPhy.transform.parent = guides.transform;
			leftPhy.transform.localPosition = new Vector3(0f, 0f, 0f);
			leftPhy.transform.localRotation = Quaternion.identity;
			leftPhy.transform.localScale = new Vector3(1f, 1f, 1f);
			// One vertex per keypoint: index 0 comes from the first segment's start cap, and index
			// i+1 from segment i's far cap.
			Vector3[] rightPoints = new Vector3[linearKeypoints.Length];
			Vector3[] leftPoints = new Vector3[linearKeypoints.Length];
			for (int i = 0; i < linearKeypoints.Length - 1; i++)
			{
				Vector3 segment = linearKeypoints[i + 1].position - linearKeypoints[i].position;
				float magnitude = segment.magnitude;
				Vector3 normalized = segment.normalized;
				Vector3 v = new Vector3(normalized.x, 0f, normalized.z);
				float x = 0f;
				float y = linearKeypoints[i].rotation.eulerAngles.y + Mathf.Sign(Vector3.Dot(Vector3.up, Vector3.Cross(linearKeypoints[i].transform.right, v))) * Vector3.Angle(linearKeypoints[i].transform.right, v);
				float z = Mathf.Rad2Deg * Mathf.Atan(normalized.y / Mathf.Sqrt(normalized.x * normalized.x + normalized.z * normalized.z));
				for (int j = 0; j < 2; j++)
				{
					GameObject piece = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
					piece.name = "Graph";
					piece.transform.parent = ((j == 0) ? rightGraph.transform : leftGraph.transform);
					piece.transform.localScale = new Vector3(1f, 1f, 1f);
					piece.transform.position = Vector3.MoveTowards(linearKeypoints[i].position, linearKeypoints[i + 1].position, magnitude / 2f);
					piece.transform.rotation = Quaternion.Euler(x, y, z);
					if (j != 0)
					{
						piece.transform.Translate(0f, 2f * cylinderDiameter, (cylinderWidth + cylinderDiameter) / 2f, Space.World);
					}
					else
					{
						piece.transform.Translate(0f, 2f * cylinderDiameter, (0f - (cylinderWidth + cylinderDiameter)) / 2f, Space.World);
					}
					piece.transform.Rotate(0f, 0f, -90f, Space.World);
					piece.transform.localScale = Vector3.one;
					// Y scale is half the segment length because the primitive is 2 units tall, so
					// each piece spans its whole segment.
					piece.transform.localScale = new Vector3(cylinderDiameter / piece.transform.lossyScale.x, magnitude / 2f / piece.transform.lossyScale.y, cylinderDiameter / piece.transform.lossyScale.z);
					Vector3 bottomCap = new Vector3(0f, -1f, 0f);
					Vector3 topCap = new Vector3(0f, 1f, 0f);
					if (j == 0)
					{
						if (i == 0)
						{
							// (0, ±1, 0) are the primitive's cap centres. RightGraph and RightPhy
							// share the same local transform, so points expressed in the graph's
							// space are valid for the Phy mesh.
							rightPoints[0] = rightGraph.transform.InverseTransformPoint(piece.transform.TransformPoint(bottomCap));
						}
						rightPoints[i + 1] = rightGraph.transform.InverseTransformPoint(piece.transform.TransformPoint(topCap));
						continue;
					}
					if (i == 0)
					{
						leftPoints[0] = leftGraph.transform.InverseTransformPoint(piece.transform.TransformPoint(bottomCap));
					}
					leftPoints[i + 1] = leftGraph.transform.InverseTransformPoint(piece.transform.TransformPoint(topCap));
				}
			}
			CreateLineMesh(rightPhy, rightPoints, cylinderDiameter);
			CreateLineMesh(leftPhy, leftPoints, cylinderDiameter);
		}

		/// <summary>
		/// Offsets each computed roller position into that roller's own frame to get rail vertices,
		/// then draws a display cylinder between each pair of consecutive rail points.
		/// </summary>
		private void CreateBezierGuides(GameObject guides)
		{
			GameObject rightPhy = new GameObject("RightPhy");
			rightPhy.transform.parent = guides.transform;
			rightPhy.transform.localPosition = new Vector3(0f, 0f, 0f);
			rightPhy.transform.localRotation = Quaternion.identity;
			rightPhy.transform.localScale = new Vector3(1f, 1f, 1f);
			GameObject leftPhy = new GameObject("LeftPhy");
			leftPhy.transform.parent = guides.transform;
			leftPhy.transform.localPosition = new Vector3(0f, 0f, 0f);
			leftPhy.transform.localRotation = Quaternion.identity;
			leftPhy.transform.localScale = new Vector3(1f, 1f, 1f);
			GameObject rightGraph = new GameObject("RightGraph");
			rightGraph.transform.parent = guides.transform;
			rightGraph.transform.localPosition = new Vector3(0f, 0f, 0f);
			rightGraph.transform.localRotation = Quaternion.identity;
			rightGraph.transform.localScale = new Vector3(1f, 1f, 1f);
			GameObject leftGraph = new GameObject("LeftGraph");
			leftGraph.transform.parent = guides.transform;
			leftGraph.transform.localPosition = new Vector3(0f, 0f, 0f);
			leftGraph.transform.localRotation = Quaternion.identity;
			leftGraph.transform.localScale = new Vector3(1f, 1f, 1f);
			// Example: a width of 0.5 and a diameter of 0.05 put the rails 0.1 above and 0.275 to
			// either side of each roller axis.
			Vector3 rightOffset = new Vector3(0f, 2f * cylinderDiameter, (0f - (cylinderWidth + cylinderDiameter)) / 2f);
			Vector3 leftOffset = new Vector3(0f, 2f * cylinderDiameter, (cylinderWidth + cylinderDiameter) / 2f);
			Vector3[] rightPoints = new Vector3[cylinderPos.Count];
			Vector3[] leftPoints = new Vector3[cylinderPos.Count];
			for (int i = 0; i < cylinderPos.Count; i++)
			{
				// Converted into each Phy object's local space because the line mesh vertices are
				// local to its MeshFilter.
				rightPoints[i] = rightPhy.transform.InverseTransformPoint(cylinderPos[i] + cylinderRot[i] * rightOffset);
				leftPoints[i] = leftPhy.transform.InverseTransformPoint(cylinderPos[i] + cylinderRot[i] * leftOffset);
			}
			CreateLineMesh(rightPhy, rightPoints, cylinderDiameter);
			CreateLineMesh(leftPhy, leftPoints, cylinderDiameter);
			for (int j = 0; j < cylinderPos.Count - 1; j++)
			{
				float x = 0f;
				// Each piece uses the midpoint of the two rollers' Euler yaw and pitch.
				float y = cylinderRot[j].eulerAngles.y + (cylinderRot[j + 1].eulerAngles.y - cylinderRot[j].eulerAngles.y) / 2f;
				float z = cylinderRot[j].eulerAngles.z + (cylinderRot[j + 1].eulerAngles.z - cylinderRot[j].eulerAngles.z) / 2f;
				for (int k = 0; k < 2; k++)
				{
					GameObject piece = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
					piece.name = "Graph";
					piece.transform.parent = ((k == 0) ? rightGraph.transform : leftGraph.transform);
					piece.transform.localScale = new Vector3(1f, 1f, 1f);
					Vector3 start = cylinderPos[j] + cylinderRot[j] * ((k == 0) ? rightOffset : leftOffset);
					Vector3 end = cylinderPos[j + 1] + cylinderRot[j + 1] * ((k == 0) ? rightOffset : leftOffset);
					Vector3 segment = end - start;
					float magnitude = segment.magnitude;
					piece.transform.position = Vector3.MoveTowards(start, end, magnitude / 2f);
					piece.transform.rotation = Quaternion.Euler(x, y, z);
					piece.transform.Rotate(0f, 0f, -90f, Space.World);
					piece.transform.localScale = Vector3.one;
					piece.transform.localScale = new Vector3(cylinderDiameter / piece.transform.lossyScale.x, magnitude / 2f / piece.transform.lossyScale.y, cylinderDiameter / piece.transform.lossyScale.z);
				}
			}
		}

		/// <summary>
		/// Puts a line-topology mesh through the given points on the object and makes it the XDE
		/// collider. The dilation turns each line into a tube of the given diameter.
		/// </summary>
		private void CreateLineMesh(GameObject go, Vector3[] points, float diameter)
		{
			MeshFilter meshFilter = go.AddComponent<MeshFilter>();
			XdeMeshCollider xdeMeshCollider = go.AddComponent<XdeMeshCollider>();
			if (meshFilter.sharedMesh == null)
			{
				meshFilter.sharedMesh = new Mesh();
			}
			else
			{
				meshFilter.sharedMesh.Clear();
			}
			meshFilter.sharedMesh.vertices = points;
			meshFilter.sharedMesh.SetIndices(ComputeLineMeshIndexes(points.Length), MeshTopology.Lines, 0);
			xdeMeshCollider.mesh = meshFilter.sharedMesh;
			xdeMeshCollider.dilation = diameter / 2f;
		}

		/// <summary>
		/// Produces consecutive index pairs for MeshTopology.Lines. Example: 4 points give 0,1,
		/// 1,2, 2,3, and 2 points give 0,1.
		/// </summary>
		private int[] ComputeLineMeshIndexes(int numPoints)
		{
			List<int> list = new List<int>();
			list.Add(0);
			for (int i = 1; i < numPoints - 1; i++)
			{
				list.Add(i);
				list.Add(i);
			}
			list.Add(numPoints - 1);
			return list.ToArray();
		}
	}
}
