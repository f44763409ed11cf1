/*
 * Attaches, configures and detaches webservice link components on a scene part, and sends raw
 * commands to the service. Each link kind follows one path: its Add method checks the part for the
 * component the link drives and calls Add<T>, which returns null when the link is already present.
 * It then wires the getter or poster and the driven component into the new link. Getters return a
 * fixed default (0, 1, false, an empty string or a detached empty list) when the part has no link,
 * setters then do nothing, and removal goes through Remove<T>. All methods but SendHttpGetAsync
 * are static and keep no state of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Links scene parts to the webservice. A subscriber drives the part from a value read by the
    /// getter (a unit joint's controller, a gripper, a conveyor, a set of positions, an assembly
    /// joint, a colour); a publisher posts the part's state (a ray sensor, a joint trigger, a
    /// collider). Each link needs what it drives: a PD controller for the controller, a body for
    /// the gripper and the conveyor, a weldable joint for positions, assembly and part sources, a
    /// unit joint for the trigger. Adding fails where that is missing or a link of the kind is
    /// already there; removing tells whether there was one. A part source is copied at the start
    /// of a run and its copies deleted at its end. The scene's manager also keeps the commands
    /// that the user sends to the webservice.
    /// </summary>
    public class WebserviceManager : MonoBehaviour
    {
        /// <summary>
        /// The service used by SendHttpGetAsync; when left unset, one found in the scene by
        /// FindObjectOfType is used instead.
        /// </summary>
        public XdeWebService webservice;
        public List<string> wsCommands = new List<string>();

        /// <summary>Sends the command as a GET on the webservice's url; true when it answers with success.</summary>
        public async Task<bool> SendHttpGetAsync(string command)
        {
            XdeWebService l_webservice = webservice != null ? webservice : FindObjectOfType<XdeWebService>();
            // Without a service, or with an empty url, no request is made and the result is false.
            if (l_webservice == null || string.IsNullOrEmpty(l_webservice.url)) return false;
            try
            {
                // The command is appended to the url as is, so it must carry any separator the url
                // lacks; a result that forms no valid uri throws UriFormatException, which is
                // caught below.
                var l_request = (HttpWebRequest)WebRequest.Create(l_webservice.url + command);
                l_request.Method = "GET";
                using (var l_response = (HttpWebResponse)await l_request.GetResponseAsync())
                {
                    // HttpWebRequest raises WebException for error statuses, and the catch turns
                    // that into false; this check also gives false for any non-2xx status that
                    // arrives without an exception.
                    return (int)l_response.StatusCode >= 200 && (int)l_response.StatusCode < 300;
                }
            }
            catch (Exception l_exception) when (l_exception is WebException || l_exception is UriFormatException || l_exception is NotSupportedException)
            {
                // Only web, malformed-uri and unsupported-scheme failures become a warning and
                // false; any other exception propagates to whoever awaits the task.
                Debug.LogWarning("Webservice command " + command + " failed: " + l_exception.Message);
                return false;
            }
        }

        /// <summary>
        /// A null target yields false and a null result instead of throwing; every getter and
        /// setter below relies on this to do nothing for a missing part.
        /// </summary>
        public static bool IsPartValid<T>(Transform target, out T result) where T : Component
        {
            result = target != null ? target.GetComponent<T>() : null;
            return result != null;
        }

        public static bool IsPartValid<T>(Transform target) where T : Component => IsPartValid(target, out T _);

        /// <summary>
        /// Null when the target is null or lacks T, which is why callers chain ?. and ?? to reach
        /// their defaults.
        /// </summary>
        static T Get<T>(Transform target) where T : Component
        {
            IsPartValid(target, out T result);
            return result;
        }

        /// <summary>
        /// Returns null when T is already on the target, the refusal each Add method checks. Target
        /// must not be null, since its gameObject is read, so callers validate it first.
        /// </summary>
        static T Add<T>(Transform target) where T : Component
        {
            return IsPartValid<T>(target) ? null : (T)ScenarioManager.CreateComponent(target.gameObject, typeof(T));
        }

        /// <summary>
        /// DestroyImmediate removes the component at once rather than at the end of the frame, so a
        /// check right after removal no longer finds it; false means there was nothing to remove.
        /// </summary>
        static bool Remove<T>(Transform target) where T : Component
        {
            if (!IsPartValid(target, out T component)) return false;
            DestroyImmediate(component);
            return true;
        }

        /// <summary>
        /// Parts without a rigid body are ignored, and a body already listed is not added again, so
        /// the list holds no duplicates.
        /// </summary>
        static void AddBody(List<XdeRigidBody> bodies, Transform part)
        {
            if (IsPartValid(part, out XdeRigidBody body) && !bodies.Contains(body)) bodies.Add(body);
        }

        /// <summary>
        /// A null list, as passed when the target has no link, does nothing; removing a body that
        /// is not in the list changes nothing.
        /// </summary>
        static void RemoveBody(List<XdeRigidBody> bodies, Transform part)
        {
            if (bodies != null && IsPartValid(part, out XdeRigidBody body)) bodies.Remove(body);
        }

        #region controller
        public static bool AddWSControllerToTarget(Transform target, XdeWebServiceGet getter)
        {
            // The PD controller must be on the target itself; the new link drives that controller.
            if (!IsPartValid(target, out XdeUnitJointPDController pd)) return false;
            var ws = Add<XdeWSToUnitJointController>(target);
            if (ws == null) return false;
            ws.webserviceGetter = getter;
            ws.controller = pd;
            return true;
        }

        public static bool RemoveWSControllerFromTarget(Transform target) => Remove<XdeWSToUnitJointController>(target);
        /// <summary>
        /// Without a link these read as 0, 0, false and 0.
        /// </summary>
        public static double GetPartWSControllerPositionOffset(Transform part) => Get<XdeWSToUnitJointController>(part)?.positionOffset ?? 0;
        public static double GetPartWSControllerVelocityOffset(Transform part) => Get<XdeWSToUnitJointController>(part)?.velocityOffset ?? 0;
        public static bool GetPartWSControllerUseNearestPosition(Transform part) => Get<XdeWSToUnitJointController>(part)?.useNearestPosition ?? false;
        public static double GetPartWSControllerPositionAmplitude(Transform part) => Get<XdeWSToUnitJointController>(part)?.positionAmplitude ?? 0;

        /// <summary>
        /// This setter and the ones below change nothing when the target has no link.
        /// </summary>
        public static void SetTargetWSControllerPositionOffset(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToUnitJointController ws)) ws.positionOffset = value;
        }

        public static void SetTargetWSControllerVelocityOffset(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToUnitJointController ws)) ws.velocityOffset = value;
        }

        public static void SetTargetWSControllerUseNearestPosition(Transform target, bool value)
        {
            if (IsPartValid(target, out XdeWSToUnitJointController ws)) ws.useNearestPosition = value;
        }

        public static void SetTargetWSControllerPositionAmplitude(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToUnitJointController ws)) ws.positionAmplitude = value;
        }
        #endregion

        #region gripper
        public static bool AddWSGripperToTarget(Transform target, XdeWebServiceGet getter)
        {
            // The target's own rigid body becomes the gripper; a part without one cannot carry the
            // link.
            if (!IsPartValid(target, out XdeRigidBody body)) return false;
            var ws = Add<XdeWSToGraspManipulator>(target);
            if (ws == null) return false;
            ws.webserviceGetter = getter;
            ws.gripper = body;
            return true;
        }

        public static bool RemoveWSGripperFromTarget(Transform target) => Remove<XdeWSToGraspManipulator>(target);
        public static double GetPartWSGripperScale(Transform part) => Get<XdeWSToGraspManipulator>(part)?.gripperScale ?? 1;
        public static double GetPartWSGripperOffset(Transform part) => Get<XdeWSToGraspManipulator>(part)?.gripperOffset ?? 0;
        /// <summary>
        /// With a link this is the component's own list, so edits made through it change the link;
        /// without one it is a new empty list, and edits to it are lost.
        /// </summary>
        public static List<XdeRigidBody> GetPartWSGripperParts(Transform part) => Get<XdeWSToGraspManipulator>(part)?.gripperParts ?? new List<XdeRigidBody>();

        public static void SetTargetWSGripperScale(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToGraspManipulator ws)) ws.gripperScale = value;
        }

        public static void SetTargetWSGripperOffset(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToGraspManipulator ws)) ws.gripperOffset = value;
        }

        public static void AddTargetWSGripperPart(Transform target, Transform part)
        {
            if (IsPartValid(target, out XdeWSToGraspManipulator ws)) AddBody(ws.gripperParts, part);
        }

        /// <summary>
        /// Get yields null when there is no link, so RemoveBody receives a null list and does
        /// nothing.
        /// </summary>
        public static void RemoveTargetWSGripperPart(Transform target, Transform part) => RemoveBody(Get<XdeWSToGraspManipulator>(target)?.gripperParts, part);

        public static void ClearTargetWSGripperParts(Transform target) => Get<XdeWSToGraspManipulator>(target)?.gripperParts.Clear();
        #endregion

        #region sliding controller (conveyor)
        public static bool AddWSSlidingControllerToTarget(Transform target, XdeWebServiceGet getter)
        {
            // The existing-link check comes first, before any sliding velocity component is
            // created, so a refusal adds nothing; it also means Add below cannot return null.
            if (!IsPartValid<XdeRigidBody>(target) || IsPartValid<XdeWSToRigidBodySlidingVelocity>(target)) return false;
            // An existing sliding velocity component is reused, else one is created; removing the
            // link later leaves that component on the part.
            var sliding = Get<XdeRigidBodySlidingVelocity>(target) ?? (XdeRigidBodySlidingVelocity)ScenarioManager.CreateComponent(target.gameObject, typeof(XdeRigidBodySlidingVelocity));
            var ws = Add<XdeWSToRigidBodySlidingVelocity>(target);
            ws.webserviceGetter = getter;
            ws.rbSlidingVelocity = sliding;
            return true;
        }

        public static bool RemoveWSSlidingControllerFromTarget(Transform target) => Remove<XdeWSToRigidBodySlidingVelocity>(target);
        /// <summary>
        /// Without a link: an empty pointer, scale 1 and offset 0.
        /// </summary>
        public static string GetPartWSSlidingControllerVelocityPointer(Transform part) => Get<XdeWSToRigidBodySlidingVelocity>(part)?.velocityPointer ?? string.Empty;
        public static double GetPartWSSlidingControllerVelocityScale(Transform part) => Get<XdeWSToRigidBodySlidingVelocity>(part)?.velocityScale ?? 1;
        public static double GetPartWSSlidingControllerVelocityOffset(Transform part) => Get<XdeWSToRigidBodySlidingVelocity>(part)?.velocityOffset ?? 0;

        public static void SetTargetWSSlidingControllerVelocityScale(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToRigidBodySlidingVelocity ws)) ws.velocityScale = value;
        }

        public static void SetTargetWSSlidingControllerVelocityOffset(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToRigidBodySlidingVelocity ws)) ws.velocityOffset = value;
        }
        #endregion

        #region set position
        public static bool AddWSSPToTarget(Transform target, XdeWebServiceGet getter)
        {
            // Set position drives the target's own weldable joint, stored as the link's part.
            if (!IsPartValid(target, out XdeWeldableJoint joint)) return false;
            var ws = Add<XdeWSToSetPosition>(target);
            if (ws == null) return false;
            ws.webserviceGetter = getter;
            ws.part = joint;
            return true;
        }

        public static bool RemoveWSSPFromTarget(Transform target) => Remove<XdeWSToSetPosition>(target);
        public static string GetPartWSSPPointer(Transform part) => Get<XdeWSToSetPosition>(part)?.posPointer ?? string.Empty;
        public static double GetPartWSSPScale(Transform part) => Get<XdeWSToSetPosition>(part)?.posScale ?? 1;
        public static double GetPartWSSPOffset(Transform part) => Get<XdeWSToSetPosition>(part)?.posOffset ?? 0;
        /// <summary>The part's own list of positions, to edit in place; an empty one without the link.</summary>
        public static List<Transform> GetPartWSSPPositions(Transform part) => Get<XdeWSToSetPosition>(part)?.partPositions ?? new List<Transform>();

        public static void SetTargetWSSPScale(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToSetPosition ws)) ws.posScale = value;
        }

        public static void SetTargetWSSPOffset(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToSetPosition ws)) ws.posOffset = value;
        }
        #endregion

        #region assembly
        public static bool AddWSAssemblyToTarget(Transform target, XdeWebServiceGet getter)
        {
            // Assembly likewise needs the weldable joint on the target itself.
            if (!IsPartValid(target, out XdeWeldableJoint joint)) return false;
            var ws = Add<XdeWSToWeldableJoint>(target);
            if (ws == null) return false;
            ws.webserviceGetter = getter;
            ws.part = joint;
            return true;
        }

        public static bool RemoveWSAssemblyFromTarget(Transform target) => Remove<XdeWSToWeldableJoint>(target);
        public static string GetPartWSAssemblyPointer(Transform part) => Get<XdeWSToWeldableJoint>(part)?.partPointer ?? string.Empty;
        public static double GetPartWSAssemblyScale(Transform part) => Get<XdeWSToWeldableJoint>(part)?.partScale ?? 1;
        public static double GetPartWSAssemblyOffset(Transform part) => Get<XdeWSToWeldableJoint>(part)?.partOffset ?? 0;
        /// <summary>
        /// Without a link: an empty pointer, scale 1, offset 0, tolerance 0 and a detached empty
        /// list of parts.
        /// </summary>
        public static float GetPartWSAssemblyTolerance(Transform part) => Get<XdeWSToWeldableJoint>(part)?.partTolerance ?? 0;
        public static List<XdeRigidBody> GetPartWSAssemblyParts(Transform part) => Get<XdeWSToWeldableJoint>(part)?.assemblyParts ?? new List<XdeRigidBody>();

        public static void SetTargetWSAssemblyScale(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToWeldableJoint ws)) ws.partScale = value;
        }

        public static void SetTargetWSAssemblyOffset(Transform target, double value)
        {
            if (IsPartValid(target, out XdeWSToWeldableJoint ws)) ws.partOffset = value;
        }

        public static void SetTargetWSAssemblyTolerance(Transform target, float value)
        {
            if (IsPartValid(target, out XdeWSToWeldableJoint ws)) ws.partTolerance = value;
        }

        public static void AddTargetWSAssemblyPart(Transform target, Transform part)
        {
            if (IsPartValid(target, out XdeWSToWeldableJoint ws)) AddBody(ws.assemblyParts, part);
        }

        public static void RemoveTargetWSAssemblyPart(Transform target, Transform part) => RemoveBody(Get<XdeWSToWeldableJoint>(target)?.assemblyParts, part);

        public static void ClearTargetWSAssemblyParts(Transform target) => Get<XdeWSToWeldableJoint>(target)?.assemblyParts.Clear();
        #endregion

        #region set colour
        public static bool AddWSSetColorToTarget(Transform target, XdeWebServiceGet getter)
        {
            // No component is required, because the link drives the target's GameObject itself.
            if (target == null) return false;
            var ws = Add<XdeWSToSetColor>(target);
            if (ws == null) return false;
            ws.webserviceGetter = getter;
            ws.part = target.gameObject;
            return true;
        }

        /// <summary>The part gets its own colours back.</summary>
        public static bool RemoveWSSetColorFromTarget(Transform target)
        {
            // Clean runs while the component still exists; Remove then destroys it and reports
            // whether it was there.
            if (IsPartValid(target, out XdeWSToSetColor ws)) ws.Clean();
            return Remove<XdeWSToSetColor>(target);
        }

        /// <summary>
        /// With a link this is the component's own list, so edits through it take effect; without
        /// one it is a detached empty list.
        /// </summary>
        public static List<Color> GetPartWSSetColorColors(Transform part) => Get<XdeWSToSetColor>(part)?.partColors ?? new List<Color>();

        /// <summary>Sets the colour shown for a value, the list growing to it in white.</summary>
        public static void SetTargetWSSetColorColor(Transform target, int index, Color color)
        {
            // Negative indexes and parts without the link are ignored. For example, with 2 colours
            // and index 4, white is added at 2, 3 and 4, and then entry 4 takes the colour.
            if (index < 0 || !IsPartValid(target, out XdeWSToSetColor ws)) return;
            while (ws.partColors.Count <= index) ws.partColors.Add(Color.white);
            ws.partColors[index] = color;
        }
        #endregion

        #region publishers
        public static bool AddWSRaycastPublisherToTarget(Transform target, XdeWebServicePost poster)
        {
            // A raycast sensor needs only the target; the poster is its only wiring.
            if (target == null) return false;
            var ws = Add<XdeWSRaycastPublisher>(target);
            if (ws == null) return false;
            ws.webservicePoster = poster;
            return true;
        }

        /// <summary>Removes the sensor, and the object that carries it when asked.</summary>
        public static bool RemoveWSRaycastPublisherFromTarget(Transform target, bool destroyObject)
        {
            // Without the sensor nothing is removed, even when destroyObject is set, so an object
            // that carries no sensor is never destroyed here.
            if (!IsPartValid<XdeWSRaycastPublisher>(target)) return false;
            // Destroying the GameObject takes its other components and its children with it.
            if (destroyObject) DestroyImmediate(target.gameObject);
            else Remove<XdeWSRaycastPublisher>(target);
            return true;
        }

        public static float GetPartWSRaycastPublisherRaycastLength(Transform part) => Get<XdeWSRaycastPublisher>(part)?.raycastLength ?? 0;
        public static Vector3 GetPartWSRaycastPublisherRaycastDirection(Transform part) => Get<XdeWSRaycastPublisher>(part)?.raycastDirection ?? Vector3.zero;
        /// <summary>
        /// Without a sensor: length 0, direction zero, and both colours white.
        /// </summary>
        public static Color GetPartWSRaycastPublisherRaycastColor(Transform part) => Get<XdeWSRaycastPublisher>(part)?.raycastColor ?? Color.white;
        public static Color GetPartWSRaycastPublisherRaycastColorHit(Transform part) => Get<XdeWSRaycastPublisher>(part)?.raycastColorHit ?? Color.white;

        public static void SetTargetWSRaycastPublisherRaycastLength(Transform target, float value)
        {
            if (IsPartValid(target, out XdeWSRaycastPublisher ws)) ws.raycastLength = value;
        }

        public static void SetTargetWSRaycastPublisherRaycastDirection(Transform target, Vector3 value)
        {
            if (IsPartValid(target, out XdeWSRaycastPublisher ws)) ws.raycastDirection = value;
        }

        public static void SetTargetWSRaycastPublisherRaycastColor(Transform target, Color value)
        {
            if (IsPartValid(target, out XdeWSRaycastPublisher ws)) ws.raycastColor = value;
        }

        public static void SetTargetWSRaycastPublisherRaycastColorHit(Transform target, Color value)
        {
            if (IsPartValid(target, out XdeWSRaycastPublisher ws)) ws.raycastColorHit = value;
        }

        /// <summary>The trigger reads the unit joint through a monitor of its own.</summary>
        public static bool AddWSJointPublisherToTarget(Transform target, XdeWebServicePost poster)
        {
            // The existing trigger is refused before any monitor is created, so a refusal adds
            // nothing, and Add below cannot return null.
            if (!IsPartValid(target, out XdeUnitJoint joint) || IsPartValid<XdeWSUnitJointPublisher>(target)) return false;
            // An existing monitor is reused without changing its targetJoint; only a newly created
            // one is pointed at this joint.
            var monitor = Get<XdeUnitJointMonitor>(target);
            if (monitor == null)
            {
                monitor = (XdeUnitJointMonitor)ScenarioManager.CreateComponent(target.gameObject, typeof(XdeUnitJointMonitor));
                monitor.targetJoint = joint;
            }
            var ws = Add<XdeWSUnitJointPublisher>(target);
            ws.webservicePoster = poster;
            ws.monitor = monitor;
            return true;
        }

        /// <summary>
        /// Removing the trigger leaves its monitor on the part.
        /// </summary>
        public static bool RemoveWSJointPublisherFromTarget(Transform target) => Remove<XdeWSUnitJointPublisher>(target);

        public static bool AddWSColliderPublisherToTarget(Transform target, XdeColliderMonitor monitor, XdeWebServicePost poster)
        {
            // The monitor comes from the caller and need not sit on the target; the target only
            // has to exist.
            if (target == null || monitor == null) return false;
            var ws = Add<XdeWSColliderPublisher>(target);
            if (ws == null) return false;
            ws.webservicePoster = poster;
            ws.monitor = monitor;
            return true;
        }

        public static bool RemoveWSColliderPublisherFromTarget(Transform target) => Remove<XdeWSColliderPublisher>(target);
        public static string GetPartWSColliderPublisherTopicName(Transform part) => Get<XdeWSColliderPublisher>(part)?.topicName ?? string.Empty;
        #endregion

        #region part source
        public static bool AddWSDuplicateToTarget(Transform target)
        {
            // The && stops before Add when there is no weldable joint, so such a target gets no
            // part source.
            return IsPartValid<XdeWeldableJoint>(target) && Add<XdeWSTargetDuplicate>(target) != null;
        }

        public static bool RemoveWSDuplicateFromTarget(Transform target) => Remove<XdeWSTargetDuplicate>(target);
        public static int GetPartWSDuplicateNumCopies(Transform part) => Get<XdeWSTargetDuplicate>(part)?.numCopies ?? 0;

        public static void SetTargetWSDuplicateNumCopies(Transform target, int value)
        {
            // Negative counts are clamped, so -3 stores 0.
            if (IsPartValid(target, out XdeWSTargetDuplicate source)) source.numCopies = Mathf.Max(0, value);
        }

        public static void CreateAllWsDuplicates()
        {
            // The sources are collected before the first CreateDuplicates call, so objects created
            // during the loop are not visited. FindObjectsOfType skips inactive objects, so
            // sources on them are not copied.
            foreach (var source in FindObjectsOfType<XdeWSTargetDuplicate>().ToArray())
                source.CreateDuplicates();
        }

        public static void DeleteAllWsDuplicates()
        {
            // Only active sources are found here too, so the copies of a source whose object is
            // inactive are not deleted by this loop.
            foreach (var source in FindObjectsOfType<XdeWSTargetDuplicate>())
                source.DeleteDuplicates();
        }
        #endregion
    }
}
