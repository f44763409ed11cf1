/*
 * Older calibration component. Calibrate moves sensorRef so that, when sensor sits under
 * sensorRef, sensor composed with sensorOffset lands on worldRef's pose or the origin. Convert
 * swaps this component for an equivalent XdeCalibrationTool.
 */
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core.Utils;

namespace RalmeTor.Core.Device
{
	[AddComponentMenu("XDE/Device/OpenVR Calibration Tool")]
	[System.Obsolete("Use the XdeCalibrationTool instead")]
	public class OpenVRCalibrationTool : MonoBehaviour
	{
		public Transform sensor;
		public Displacement sensorOffset;
		public Transform sensorRef;
		public Transform worldRef;

		[InspectorButton("Convert", BUTTON_CONDITION.NONE)]
		public bool convert;

		[System.Obsolete("Use the XdeCalibrationTool instead")]
		public void Calibrate()
		{
			Displacement tfdis = Displacement.identity;
			if (worldRef != null) {
				tfdis = Displacement.FromTransformWorld(worldRef);
			}

			// sensorRef^-1 world^-1 new_tf world sensor sensorOffset = I
			Displacement dis = tfdis
				* (Displacement.FromTransformWorld(sensor) * sensorOffset).inverse
				* Displacement.FromTransformWorld(sensorRef);

			dis.ToTransformWorld(sensorRef);
		}

		public void Convert()
		{
			var conv = gameObject.AddComponent<XdeCalibrationTool>();
			conv.mode = XdeCalibrationTool.CalibrationMode.FRAME;
			conv.deviceNode = sensor;
			conv.deviceRef = sensorRef;

			// The inverse offset, stored in a new child of worldRef, takes the place of
			// sensorOffset as the tool's world node; this component then removes itself.
			GameObject go = new GameObject("OpenVR Calibration Node");
			go.transform.parent = worldRef;
			sensorOffset.inverse.ToTransformLocal(go.transform);
			conv.worldNode = go.transform;

			DestroyImmediate(this);
		}
	}
}
