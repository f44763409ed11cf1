/*
 * Specializes XdeCalibrationTool for Kinect-tracked nodes. In FRAME mode, taking a point or
 * calibrating first re-binds the KinectTransforms on the device node, world node and worldNodes to
 * a body their device currently sees, then runs the base step one second later in a coroutine;
 * other modes call the base at once.
 */
using System.Collections;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core.Device
{
	[AddComponentMenu("XDE/Device/Kinect Calibration Tool")]
	public class KinectCalibrationTool : XdeCalibrationTool
	{
		[Zenject.Inject]
		KinectManager kinectManager;

		/// <summary>
		/// In FRAME mode the point is taken one second later, after the Kinect nodes are re-bound
		/// to a currently tracked body; other modes record it at once.
		/// </summary>
		public override void NewCalibrationPoint()
		{
			if (!isEnabled) {
				return;
			}

			if (mode == CalibrationMode.FRAME) {
				RefreshUserIds();
				StartCoroutine(NewCalibrationPointInDt(1));
			}
			else {
				base.NewCalibrationPoint();
			}
		}

		/// <summary>
		/// Unity halts this coroutine if the GameObject is deactivated first, and the base step
		/// then never runs.
		/// </summary>
		IEnumerator NewCalibrationPointInDt(float dt)
		{
			yield return new WaitForSeconds(dt);
			base.NewCalibrationPoint();
		}

		public override void Calibrate()
		{
			if (!isEnabled) {
				return;
			}

			if (mode == CalibrationMode.FRAME) {
				RefreshUserIds();
				StartCoroutine(CalibrateInDt(1));
			}
			else {
				base.Calibrate();
			}
		}

		IEnumerator CalibrateInDt(float dt)
		{
			yield return new WaitForSeconds(dt);
			base.Calibrate();
		}

		public void RefreshUserIds()
		{
			if (deviceNode) RefreshUserId(deviceNode);
			if (worldNode) RefreshUserId(worldNode);
			for (int i = 0; i < worldNodes.Length; ++i) {
				if (worldNodes[i]) RefreshUserId(worldNodes[i]);
			}
		}

		void RefreshUserId(Transform tf)
		{
			KinectTransform kt = tf?.GetComponent<KinectTransform>();

			if (kt == null) {
				return;
			}

			// Picks the first body listed for this device; with none, the node keeps its bodyId.
			// It is unregistered before and registered after the change, since KinectManager files
			// nodes under a key built from bodyId.
			var bodies = kinectManager.KinectBodyIds(kt.deviceId);

			if (bodies.Count > 0) {
				kinectManager.Unregister(kt);
				kt.bodyId = bodies[0];
				kinectManager.Register(kt);
			}
		}
	}
}
