/*
 * Static helpers that give an assembly step, either a robot move or a placing, a keypoint on a
 * chosen transform by adding keypoint components through ScenarioManager. Each setter ignores a
 * null step. It clears the step's keypoint when the transform is null or carries an
 * AssemblyCuller. Otherwise it may first remove an existing XdeAsbKeypoint component and then
 * creates a new one. The new keypoint has hierarchy parenting off and preview on, and it becomes
 * the step's only keypoint. Placings also get fixed flags and have their rigid body's contact
 * settings stripped.
 */
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Studio;

namespace XRTwin
{
    public class StepService
    {
        /// <summary>
        /// Returns true when the transform carries an XdeAsbRobotKeypoint component. The transform
        /// must not be null.
        /// </summary>
        public static bool IsRobotKeypoint(Transform p_keypoint)
        {
            return p_keypoint.GetComponent<XdeAsbRobotKeypoint>() != null;
        }

        public static void SetRobotKeypoint(XdeAsbRobotMove p_robotMove, Transform p_keypoint)
        {
            if (p_robotMove == null)
            {
                return;
            }
            else if (p_keypoint != null && p_keypoint.GetComponent<AssemblyCuller>() == null)
            {
                // Remove existing keypoint if not robot keypoint
                if (p_keypoint.GetComponent<XdeAsbRobotKeypoint>() == null)
                {
                    ScenarioManager.RemoveComponent(p_keypoint.gameObject, typeof(XdeAsbKeypoint));
                }
                
                // Set new keypoint
                var keypoint = ScenarioManager.CreateComponent(p_keypoint.gameObject, typeof(XdeAsbRobotKeypoint)) as XdeAsbRobotKeypoint;
                keypoint.setParentFromHierarchy = false;
                keypoint.showPreview = true;
                // Replaces all of the move's keypoints with this one, so the move ends up with
                // exactly one keypoint.
                ConfigureRobotStep(p_robotMove, keypoint);
            }
            else
            {
                // Reached for a null transform or for one carrying an AssemblyCuller.
                ScenarioManager.RemoveRobotKeypoint(p_robotMove);
            }
        }

        private static void ConfigureRobotStep(XdeAsbRobotMove p_robotMove, XdeAsbRobotKeypoint p_keypoint)
        {
            p_robotMove.keypoints.Clear();
            p_robotMove.keypoints.Add(p_keypoint);
        }

        public static void SetPlacingKeypoint(XdeAsbPlacing p_placing, Transform p_keypoint)
        {
            if (p_placing == null)
            {
                return;
            }
            else if (p_keypoint != null && p_keypoint.GetComponent<AssemblyCuller>() == null)
            {
                // Remove existing keypoint if robot keypoint
                if (p_keypoint.GetComponent<XdeAsbRobotKeypoint>() != null)
                {
                    ScenarioManager.RemoveComponent(p_keypoint.gameObject, typeof(XdeAsbKeypoint));
                }
                
                // Set new keypoint
                var keypoint = ScenarioManager.CreateComponent(p_keypoint.gameObject, typeof(XdeAsbKeypoint)) as XdeAsbKeypoint;
                keypoint.setParentFromHierarchy = false;
                keypoint.showPreview = true;
                ConfigureAssemblyStep(p_placing, keypoint);
            }
            else
            {
                // Reached for a null transform or for one carrying an AssemblyCuller, and clears
                // the placing's target keypoint.
                ScenarioManager.RemoveTargetKeypoint(p_placing);
            }
        }

        /// <summary>
        /// Apart from the keypoint list, every call sets heldParts to false, unweldParts to true
        /// and repeatable to false, and this happens even when the keypoint is null.
        /// </summary>
        private static void ConfigureAssemblyStep(XdeAsbPlacing p_asbPlacing, XdeAsbKeypoint p_keypoint)
        {
            p_asbPlacing.keypoints.Clear();
            p_asbPlacing.keypoints.Add(p_keypoint);

            p_asbPlacing.heldParts = false;
            p_asbPlacing.unweldParts = true;
            p_asbPlacing.repeatable = false;

            if (p_keypoint == null)
            {
                return;
            }
            
            // A keypoint with an XdeRigidBody has its contact material cleared and its collision
            // groups emptied. Without one, the method stops here.
            var rigidBody = p_keypoint.GetComponent<XdeRigidBody>();
            if (rigidBody == null)
            {
                return;
            }

            rigidBody.contactMaterial = null;
            rigidBody.collisionGroups.Clear();
        }
    }
}
