/*
 * Replaces a joint component on a GameObject with a joint of another type while keeping the
 * settings the two types share. Swap reads the old joint into a JointInfo through the getters
 * table, keyed by the joint's class name, destroys the old component, and adds the new one through
 * the writers table, keyed by the requested name. Parent and child bodies carry over; frame, axis
 * and center carry over only when both types have them, and a field the old type lacks arrives
 * with GetJointBase's default. The swap is refused when the target name is unknown or a joint
 * monitor sits on the same GameObject.
 */
using System.Collections.Generic;

using UnityEngine;
using Zenject;

namespace RalmeTor.Core
{
    public static class XdeJointSwapper
    {
        /// <summary>
        /// Reads the settings of one joint type into a JointInfo.
        /// </summary>
        public delegate JointInfo GetJointInfoDelegate(XdeJoint joint);
        /// <summary>
        /// Adds a joint of one type to a GameObject, fills it from a JointInfo and returns the new
        /// component.
        /// </summary>
        public delegate XdeJoint CreateJointDelegate(GameObject go, JointInfo info);

        /// <summary>
        /// Default JointInfo: copies parent and child bodies and sets no frame, an up axis and a
        /// zero center; every specific getter starts from this and overwrites only the fields its
        /// joint type has.
        /// </summary>
        private static JointInfo GetJointBase(XdeJoint joint)
        {
            JointInfo info = new JointInfo();
            info.parent = joint.parentBody;
            info.child = joint.childBody;
            info.frame = null;
            info.axis = Vector3.up;
            info.center = Vector3.zero;
            return info;
        }
        /// <summary>
        /// Hinge carries frame, axis and center; Swap only reaches this method through the
        /// XdeHingeJoint key, so the as-cast matches.
        /// </summary>
        private static JointInfo GetJointHinge(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeHingeJoint;
            info.frame = j.configurationTransform;
            info.axis = j.axis;
            info.center = j.center;
            return info;
        }
        /// <summary>
        /// Prismatic carries frame and axis; center stays zero.
        /// </summary>
        private static JointInfo GetJointPrismatic(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdePrismaticJoint;
            info.frame = j.configurationTransform;
            info.axis = j.axis;
            return info;
        }
        /// <summary>
        /// Ball carries frame and center; axis stays up, so a ball swapped to a hinge gets
        /// Vector3.up as its axis.
        /// </summary>
        private static JointInfo GetJointBall(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeBallJoint;
            info.frame = j.configurationTransform;
            info.center = j.center;
            return info;
        }
        /// <summary>
        /// Helical carries frame and axis; center stays zero.
        /// </summary>
        private static JointInfo GetJointHelical(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeHelicalJoint;
            info.frame = j.configurationTransform;
            info.axis = j.axis;
            return info;
        }
        /// <summary>
        /// Cylindrical carries frame, center and axis.
        /// </summary>
        private static JointInfo GetJointCylindrical(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeCylindricalJoint;
            info.frame = j.configurationTransform;
            info.center = j.center;
            info.axis = j.axis;
            return info;
        }
        /// <summary>
        /// Planar carries only the frame, as do the cardan, rectangular, cubic, line-on-plane and
        /// point-on-plane getters below.
        /// </summary>
        private static JointInfo GetJointPlanar(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdePlanarJoint;
            info.frame = j.configurationTransform;
            return info;
        }
        private static JointInfo GetJointCardan(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeCardanJoint;
            info.frame = j.configurationTransform;
            return info;
        }
        private static JointInfo GetJointRectangular(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeRectangularJoint;
            info.frame = j.configurationTransform;
            return info;
        }
        private static JointInfo GetJointCubic(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeCubicJoint;
            info.frame = j.configurationTransform;
            return info;
        }
        private static JointInfo GetJointLineOnPlane(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdeLineOnPlaneJoint;
            info.frame = j.configurationTransform;
            return info;
        }
        private static JointInfo GetJointPointOnPlane(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdePointOnPlaneJoint;
            info.frame = j.configurationTransform;
            return info;
        }
        /// <summary>
        /// Point-on-line carries frame, axis and center.
        /// </summary>
        private static JointInfo GetJointPointOnLine(XdeJoint joint)
        {
            JointInfo info = GetJointBase(joint);
            var j = joint as XdePointOnLineJoint;
            info.frame = j.configurationTransform;
            info.axis = j.axis;
            info.center = j.center;
            return info;
        }


        /// <summary>
        /// Maps a joint's class name, as Type.Name gives it without namespace, to its getter; free
        /// and fixed joints carry only their bodies.
        /// </summary>
        private static Dictionary<string, GetJointInfoDelegate> getters = new Dictionary<string, GetJointInfoDelegate>()
        {
            {"XdeFreeJoint", GetJointBase },
            {"XdeFixedJoint", GetJointBase },
            {"XdeHingeJoint", GetJointHinge },
            {"XdePrismaticJoint", GetJointPrismatic },
            {"XdeBallJoint", GetJointBall },
            {"XdeHelicalJoint", GetJointHelical },
            {"XdeCylindricalJoint", GetJointCylindrical },
            {"XdePlanarJoint", GetJointPlanar },
            {"XdeCardanJoint", GetJointCardan },
            {"XdeRectangularJoint", GetJointRectangular },
            {"XdeCubicJoint", GetJointCubic },
            {"XdeLineOnPlaneJoint", GetJointLineOnPlane },
            {"XdePointOnPlaneJoint", GetJointPointOnPlane },
            {"XdePointOnLineJoint", GetJointPointOnLine }
        };

        /// <summary>
        /// Copies only the bodies; each creator then sets the fields its type takes.
        /// </summary>
        private static void WriteJointBase(XdeJoint j, JointInfo ji)
        {
            j.parentBody = ji.parent;
            j.childBody = ji.child;
        }

        /// <summary>
        /// Free and fixed joints take only the bodies from the JointInfo.
        /// </summary>
        private static XdeJoint CreateFree(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeFreeJoint>();
            WriteJointBase(j, ji);
            return j;
        }

        private static XdeJoint CreateFixed(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeFixedJoint>();
            WriteJointBase(j, ji);
            return j;
        }

        /// <summary>
        /// Hinge takes frame, axis and center, so a swap from a prismatic joint carries frame and
        /// axis but sets center to zero.
        /// </summary>
        private static XdeJoint CreateHinge(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeHingeJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            j.center = ji.center;
            return j;
        }
        /// <summary>
        /// Prismatic takes frame and axis; any center in the JointInfo is dropped.
        /// </summary>
        private static XdeJoint CreatePrismatic(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePrismaticJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            return j;
        }
        /// <summary>
        /// Ball takes frame and center; the axis is dropped.
        /// </summary>
        private static XdeJoint CreateBall(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeBallJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.center = ji.center;
            return j;
        }
        /// <summary>
        /// Helical takes frame and axis.
        /// </summary>
        private static XdeJoint CreateHelical(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeHelicalJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            return j;
        }
        /// <summary>
        /// Cylindrical takes frame, axis and center.
        /// </summary>
        private static XdeJoint CreateCylindrical(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeCylindricalJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            j.center = ji.center;
            return j;
        }
        /// <summary>
        /// Planar takes only the frame, as do the cardan, rectangular, cubic, line-on-plane and
        /// point-on-plane creators.
        /// </summary>
        private static XdeJoint CreatePlanar(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePlanarJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateCardan(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeCardanJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateRectangular(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeRectangularJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateCubic(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeCubicJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreateLineOnPlane(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdeLineOnPlaneJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        private static XdeJoint CreatePointOnPlane(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePointOnPlaneJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            return j;
        }
        /// <summary>
        /// Point-on-line takes frame, axis and center.
        /// </summary>
        private static XdeJoint CreatePointOnLine(GameObject go, JointInfo ji)
        {
            var j = go.AddComponent<XdePointOnLineJoint>();
            WriteJointBase(j, ji);
            j.configurationTransform = ji.frame;
            j.axis = ji.axis;
            j.center = ji.center;
            return j;
        }

        /// <summary>
        /// Maps each joint class name that Swap accepts as a target to the method that adds and
        /// fills it; the keys match getters.
        /// </summary>
        private static Dictionary<string, CreateJointDelegate> writers = new Dictionary<string, CreateJointDelegate>()
        {
            {"XdeFreeJoint", CreateFree },
            {"XdeFixedJoint", CreateFixed },
            {"XdeHingeJoint", CreateHinge },
            {"XdePrismaticJoint", CreatePrismatic },
            {"XdeBallJoint", CreateBall },
            {"XdeHelicalJoint", CreateHelical },
            {"XdeCylindricalJoint", CreateCylindrical },
            {"XdePlanarJoint", CreatePlanar },
            {"XdeCardanJoint", CreateCardan },
            {"XdeRectangularJoint", CreateRectangular },
            {"XdeCubicJoint", CreateCubic },
            {"XdeLineOnPlaneJoint", CreateLineOnPlane },
            {"XdePointOnPlaneJoint", CreatePointOnPlane },
            {"XdePointOnLineJoint", CreatePointOnLine }
        };



        /// <summary>
        /// Swaps oJoint for a new joint of the type named newJointName on the same GameObject.
        /// Checks run before anything is removed, so a refused swap leaves the old joint untouched;
        /// swapping to the same type rebuilds the joint from its own settings.
        /// </summary>
        public static void Swap(XdeJoint oJoint, string newJointName)
        {
            // The target must be a key of writers, such as "XdeHingeJoint"; any other name is
            // logged and ignored.
            if (!writers.ContainsKey(newJointName))
            {
                Debug.LogWarning("Joint Swap : Joint type <" + newJointName + "> unsupported");
                return;
            }
            // A source type missing from getters falls back to GetJointBase, so only its bodies
            // carry over.
            string tName = oJoint.GetType().Name;
            GetJointInfoDelegate getterDotNet = new GetJointInfoDelegate(GetJointBase);
            if (getters.ContainsKey(tName))
            {
                getterDotNet = getters[tName];
            }
            // Settings are read before the old joint is destroyed, since they come from its
            // fields.
            JointInfo info = getterDotNet(oJoint);

            var go = oJoint.gameObject;

            // A joint monitor on the same GameObject blocks the swap.
            var monitors = go.GetComponents<Behaviour>();
            foreach (var mon in monitors)
            {
                if ((mon is RalmeTor.Core.Monitoring.XdeUnitJointMonitor)
                    || (mon is RalmeTor.Core.Monitoring.XdeUnitJointPositionMonitor))
                {
                    Debug.LogWarning("JointSwap : A component depends on the joint, can't perform remove operation ");
                    return;
                }
            }
            // DestroyImmediate removes the old component at once rather than at the end of the
            // frame, so it is gone before the new joint is added.
            GameObject.DestroyImmediate(oJoint);
            // The creator returns the new component, but it is not used here.
            writers[newJointName](go, info);
        }

    }

}
