/*
 * Base gizmo manager with fixed defaults: it is never transforming and never global, and its
 * thresholds are enabled at 0.1, 5 and 0.1. Its setters discard their value, its start and stop
 * calls do nothing, and every member is virtual.
 */
using UnityEngine;

namespace RalmeTor.Studio
{
    public class GizmoManager : MonoBehaviour
    {
        public virtual bool IsGizmoTransforming { get { return false; } }
        public virtual bool IsGizmoGlobal { get { return false; } set { } }
        public virtual bool GizmoUseThresholds { get { return true; } set { } }
        public virtual float GizmoTranslationThreshold { get { return 0.1f; } set { } }
        public virtual float GizmoRotationThreshold { get { return 5f; } set { } }
        public virtual float GizmoScaleThreshold { get { return 0.1f; } set { } }

        public virtual void StartGizmoTransforming()
        {
        }

        public virtual void StopGizmoTransforming()
        {
        }
    }
}
