/*
 * Keypoint for robot moves that adds per-keypoint speed limits and standstill tolerances, which
 * XdeAsbRobotMove reads. It can also build a preview: a child object that is not saved with the
 * scene and holds ghost-material copies of the effector of every robot move whose list contains
 * this keypoint, each placed at the keypoint's pose.
 */
using UnityEngine;
using xde.unity.math;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Keypoint")]
    public class XdeAsbRobotKeypoint : XdeAsbKeypoint
    {
        [Tooltip("Linear velocity of the robot (in meter per second)")]
        public float linearSpeed = 0.1f;//m/s
        [Tooltip("Angular velocity of the robot (in degree per second)")]
        public float angularSpeed = 90f; //degree/s
        [Tooltip("Require the robot to be stationary before validating the keypoint")]
        public bool standStill = false;
        [Tooltip("Maximal linear velocity tolerated to consider the robot as stationary (in meter per second)")]
        public float linearSpeedTolerance = 1e-3f; //m/s
        [Tooltip("Maximal angular velocity tolerated to consider the robot as stationary (in degree per second)")]
        public float angularSpeedTolerance = 1.0f; //degree/s

        public override void DisplayPartPreview()
        {
            // The preview is built only once. An existing preview stays until RemovePartPreview
            // deletes it.
            if (preview == null) {
                var mat = Resources.Load<Material>("Ghost");
                var robotMoves = FindObjectsOfType<XdeAsbRobotMove>();
                preview = new GameObject(PreviewName);
                preview.transform.SetParent(transform);
                preview.transform.localPosition = Vector3.zero;
                preview.transform.localRotation = Quaternion.identity;
                preview.transform.localScale = Vector3.one;
                preview.hideFlags = HideFlags.DontSave;
                foreach (var move in robotMoves) {
                    if (move.keypoints != null && move.keypoints.Contains(this) &&
                        move.robotCoupling != null && move.robotCoupling.targetRigidBody != null) {
                        var model = move.robotCoupling.targetRigidBody.gameObject;
                        var effectorPreview = CopyMeshRecursive(model.transform, preview.transform, mat);
                        // Copies the preview's world pose, which is the keypoint's pose, onto the
                        // effector copy.
                        Displacement.FromTransformWorld(preview.transform)
                            .ToTransformWorld(effectorPreview.transform);
                        // Offsets the keypoint's own scale. For example, a model at world scale 1
                        // under a keypoint at scale 2 gets local scale 0.5, so the copy shows at
                        // the model's world size.
                        var scale = model.transform.lossyScale;
                        var preventScale = this.transform.lossyScale;
                        effectorPreview.transform.localScale = new Vector3(scale.x / preventScale.x,
                            scale.y / preventScale.y, scale.z / preventScale.z);
                    }
                }
            }
        }
    }
}
