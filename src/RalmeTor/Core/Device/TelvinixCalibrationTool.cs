/*
 * Aligns each listed sensor with the scene and then with its manipulator. CalibrateReferentials
 * turns each sensorRef about world y until the sensor's mainAxis, flattened to the horizontal,
 * lines up with worldMainAxis (rotated by worldRef when set); the sensor keeps its pose relative
 * to sensorRef. CalibrateRotationOffsets then writes each manipulator's offset from the sensor's
 * rotation relative to worldRef, and CalibrateAsync runs the two in that order. Attach, AttachInDt
 * and Detach process enabled manipulators one at a time. The async void variants start the Task
 * versions without returning them, so callers cannot await them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.unity.math;

namespace RalmeTor.Core.Device
{
    public class TelvinixCalibrationTool : MonoBehaviour
    {
        [System.Serializable]
        public class TelvinixSensor
        {
            public Transform sensor;
            public Transform sensorRef;
            public XdePositionBasedManipulator manipulator;
            public Vector3 mainAxis = Vector3.forward;
        };
        public async void Calibrate()
        {
            await CalibrateAsync();
        }

        public async Task CalibrateAsync()
        {
            CalibrateReferentials();
            await CalibrateRotationOffsetsAsync();
        }

        public List<TelvinixSensor> sensors = new List<TelvinixSensor>();
        public Transform worldRef;

        public void CalibrateReferentials()
        {
            for (int i = 0; i < sensors.Count; i++)
            {
                CalibrateReferential(sensors[i]);
            }
        }

        public async void CalibrateRotationOffsets()
        {
            await CalibrateRotationOffsetsAsync();
        }

        public async Task CalibrateRotationOffsetsAsync()
        {
            for (int i = 0; i < sensors.Count; i++)
            {
                await CalibrateRotationOffsetAsync(sensors[i]);
            }
        }

        void CalibrateReferential(TelvinixSensor sensor)
        {
            // The sensor's pose relative to sensorRef is saved before sensorRef turns, so the
            // sensor can be put back at the same relative place afterwards.
            Displacement relative_disp = Displacement.FromTransformWorld(sensor.sensorRef).inverse
                                        * Displacement.FromTransformWorld(sensor.sensor);
            Vector3 telvinix_front = sensor.sensor.rotation * sensor.mainAxis;
            Vector3 unity_front = worldMainAxis;
            if(worldRef != null)
            {
                unity_front = worldRef.rotation * worldMainAxis;
            }
            // Remove 'roll'
            telvinix_front.y = 0.0f;
            unity_front.y = 0.0f;

            float angle = Vector3.Angle(telvinix_front, unity_front);
            // Vector3.Angle is unsigned, and the sign comes from the cross product's y. For
            // example, with front (1,0,0) and target (0,0,1) the angle is 90 and the cross is
            // (0,-1,0). The dot with up is negative, so the angle becomes -90, and turning by -90
            // about y takes (1,0,0) onto (0,0,1).
            if (Vector3.Dot(Vector3.Cross(telvinix_front, unity_front), Vector3.up) < 0)
            {
                angle = -angle;
            }
            // sensorRef turns about the world y axis, and the saved relative pose is then
            // reapplied so the sensor turns with it.
            sensor.sensorRef.Rotate(0.0f, angle, 0.0f, Space.World);
            (Displacement.FromTransformWorld(sensor.sensorRef) * relative_disp).
                ToTransformWorld(sensor.sensor);
        }

        async Task CalibrateRotationOffsetAsync(TelvinixSensor sensor)
        {
            XdePositionBasedManipulator manip = sensor.manipulator;
            manip.computeOffsetOnAttach = false;
            Displacement worldRef_disp = Displacement.identity;
            if (worldRef != null)
            {
                worldRef_disp = Displacement.FromTransformWorld(worldRef);
            }
            // This is the rotation from the sensor frame to worldRef, or to the world frame when
            // worldRef is null. The translation is discarded, so the offset carries rotation only.
            Quaternion offset_quat = (Displacement.FromTransformWorld(sensor.sensor).inverse * worldRef_disp).rotation;
            manip.offset = new Displacement(Vector3.zero, offset_quat);
            // Each sensor's device offset update finishes before the next sensor is handled.
            await manip.UpdateDeviceOffsetAsync();
        }

        public async void Attach()
        {
            await AttachAsync();
        }

        public async Task AttachAsync()
        {
            for (int i = 0; i < sensors.Count; i++)
            {
                // Manipulators that are disabled in the hierarchy are skipped, and each attach
                // completes before the next starts.
                if(XdeBehaviour.EnabledInHierarchy(sensors[i].manipulator))
                {
                    await sensors[i].manipulator.AttachAsync();
                }
            }
        }

        public float attachDelay = 1.0f;

        public async void AttachInDt()
        {
            await AttachInDtAsync();
        }

        public async Task AttachInDtAsync()
        {
            // Wall-clock time is polled after each Task.Yield until attachDelay seconds have
            // passed. A delay of 0 or less attaches without yielding.
            System.DateTime begin = System.DateTime.Now;

            while ((System.DateTime.Now - begin).TotalSeconds < attachDelay)
            {
                await Task.Yield();
            }
            await AttachAsync();
        }

        public async void Detach()
        {
            await DetachAsync();
        }

        public async Task DetachAsync()
        {
            for (int i = 0; i < sensors.Count; i++)
            {
                // Disabled manipulators are skipped here too, and detaches run one after another.
                if (XdeBehaviour.EnabledInHierarchy(sensors[i].manipulator))
                {
                    await sensors[i].manipulator.DetachAsync();
                }
            }
        }

        /// <summary>
        /// This is the scene direction the sensor's mainAxis is aligned with. Only its horizontal
        /// part counts, after rotation by worldRef when set.
        /// </summary>
        public Vector3 worldMainAxis = Vector3.forward;
    }

}
