/*
 * Each frame, drives a spring-like external wrench through XdeControlEfforts that pulls target
 * toward desired composed with offset. Force is translationK times the position error in target
 * coordinates, and torque is rotationK times a sine-weighted rotation vector. When disabled, a
 * zero wrench is sent every frame.
 */
using UnityEngine;
using xde;

namespace RalmeTor.Control
{
    [AddComponentMenu("XDE/Control/Control Virtual Wrench")]
    public class XdeControlVirtualWrench : MonoBehaviour {

        public XdeControlEfforts efforts;
        public int extWrenchId;

        public Transform target;
        public Transform desired;
        public xde.unity.math.Displacement offset;

        public float translationK = 100;
        public float rotationK;

        public bool enable = true;

        void Reset() {
            efforts = GetComponent<XdeControlEfforts>();
        }

        void Update() {
            if(!enable) {
                // Sent every frame while disabled, so no earlier wrench stays applied.
                efforts.SetWext(extWrenchId, new xde.unity.math.Wrench(0f, 0f, 0f, 0f, 0f, 0f));
                return;
            }
            var target  = xde.unity.math.Displacement.FromTransformWorld(this.target);
            var desired = xde.unity.math.Displacement.FromTransformWorld(this.desired)*offset;
            // Expresses the desired pose in the target's own coordinates.
            var difference = target.inverse*desired;
            var dp = difference.position;
            var q  = difference.rotation.eulerAngles;
            // DeltaAngle maps 0..360 to -180..180, e.g. 350 becomes -10, before the conversion to
            // radians.
            q = new Vector3(Mathf.DeltaAngle(0f, q.x), Mathf.DeltaAngle(0f, q.y), Mathf.DeltaAngle(0f, q.z))*Mathf.Deg2Rad;
            // Keeps the direction of q and sets the length to sin of its magnitude, e.g. π/2 gives
            // unit length; the zero check avoids dividing by zero.
            var f = q.Equals(Vector3.zero) ? Vector3.zero : Mathf.Sin(q.magnitude)*q/q.magnitude;

            efforts.SetHext(extWrenchId, target);
            // With translationK 100, a 0.1 position error gives a force component of 10.
            efforts.SetWext(extWrenchId, new xde.unity.math.Wrench(rotationK*f, translationK*dp));
        }


        #region public API
        public void EnableWrench() {
            this.enable = true;
        }
		
        public void DisableWrench() {
            this.enable = false;
        }

        public void SetTranslationK(float k) {
            this.translationK = k;
        }

        public void SetRotationK(float k) {
            this.rotationK = k;
        }
        #endregion
    }
}
