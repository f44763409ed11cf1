/*
 * Connects a scene TransformGizmo to the GizmoManager base so the studio can drive it, and records
 * undo history for gizmo drags. Awake finds the gizmo, ObjectManager and HistoryManager, then
 * subscribes to selection and manipulation-mode events. ManipulationModeChanged sets the gizmo's
 * transform type and then reruns TargetChanged, so the gizmo's target always follows the latest
 * mode. StartGizmoTransforming opens a history item when a drag begins, and StopGizmoTransforming
 * saves it with an axis-specific flag, so the two calls are meant to come in pairs.
 */
using RuntimeGizmos;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Studio
{   
    public class RuntimeGizmoManager : GizmoManager
    {
        private TransformGizmo transformGizmo;
        private ObjectManager objectManager;
        private HistoryManager historyManager;

        private void Awake()
        {
            // FindObjectOfType yields null when no such component exists, which is why most
            // members below check transformGizmo before using it.
            transformGizmo = FindObjectOfType<TransformGizmo>();
            objectManager = FindObjectOfType<ObjectManager>();          
            historyManager = FindObjectOfType<HistoryManager>();

            // These subscriptions dereference objectManager, so an ObjectManager must be present
            // in the scene before Awake runs.
            objectManager.TargetChanged += TargetChanged;
            objectManager.ManipulationModeChanged += ManipulationModeChanged;
        }

        public override bool IsGizmoGlobal
        {
            // With no gizmo in the scene this reports global space, so callers get a stable
            // default instead of an exception.
            get => transformGizmo == null || transformGizmo.space == TransformSpace.Global;
            set => transformGizmo.space = value ? TransformSpace.Global : TransformSpace.Local;
        }

        public override bool IsGizmoTransforming => transformGizmo.IsTransforming;

        public override bool GizmoUseThresholds
        {
            // Reads as false without a gizmo, and the setter then ignores writes.
            get => transformGizmo != null && transformGizmo.useThresholds;
            set 
            {
                if (transformGizmo != null)
                {
                    transformGizmo.useThresholds = value;
                }
            }
        }

        public override float GizmoTranslationThreshold
        {
            // Each threshold reads as 0 when there is no gizmo, and writes are dropped; the
            // rotation and scale thresholds below follow the same pattern.
            get => transformGizmo != null ? transformGizmo.moveThreshold : 0;
            set 
            {
                if (transformGizmo != null)
                {
                    transformGizmo.moveThreshold = value;
                }
            }
        }

        public override float GizmoRotationThreshold
        {
            get => transformGizmo != null ? transformGizmo.rotateThreshold : 0;
            set 
            {
                if (transformGizmo != null)
                {
                    transformGizmo.rotateThreshold = value;
                }
            }
        }

        public override float GizmoScaleThreshold
        {
            get => transformGizmo != null ? transformGizmo.scaleThreshold : 0;
            set 
            {
                if (transformGizmo != null)
                {
                    transformGizmo.scaleThreshold = value;
                }
            }
        }

        public override void StartGizmoTransforming()
        {
            if (transformGizmo == null)
                return;

            // TransformSelected only runs when a target is assigned, which TargetChanged allows
            // only in preparation mode with object selection.
            transformGizmo.SelectAxis();
            if (transformGizmo.Target != null)
            {
                transformGizmo.TransformSelected();
            }
            // A history item is opened only if the gizmo reports it is transforming after these
            // calls, so a press that starts no transform records nothing.
            if (transformGizmo.IsTransforming && historyManager != null)
            {
                historyManager.AddHistoryItem(objectManager.CurrentTarget);
            }
        }

        public override void StopGizmoTransforming()
        {
            if (transformGizmo == null)
                return;

            if (historyManager != null)
            {
                // Only Move and Rotate on the X, Y or Z axis reach SaveLastHistoryItem; Scale, and
                // any other axis value, make no save call.
                switch (transformGizmo.type)
                {
                    case TransformType.Move:
                        switch (transformGizmo.SelectedAxis)
                        {
                            case Axis.X:
                                historyManager.SaveLastHistoryItem(HistoryManager.HistoryFlag.TRANSLATE_X);
                                break;
                            case Axis.Y:
                                historyManager.SaveLastHistoryItem(HistoryManager.HistoryFlag.TRANSLATE_Y);
                                break;
                            case Axis.Z:
                                historyManager.SaveLastHistoryItem(HistoryManager.HistoryFlag.TRANSLATE_Z);
                                break;
                        }
                        break;
                    case TransformType.Rotate:
                        switch (transformGizmo.SelectedAxis)
                        {
                            case Axis.X:
                                historyManager.SaveLastHistoryItem(HistoryManager.HistoryFlag.ROTATE_X);
                                break;
                            case Axis.Y:
                                historyManager.SaveLastHistoryItem(HistoryManager.HistoryFlag.ROTATE_Y);
                                break;
                            case Axis.Z:
                                historyManager.SaveLastHistoryItem(HistoryManager.HistoryFlag.ROTATE_Z);
                                break;
                        }
                        break;
                }
            }

            // The axis is released in every case, including when there is no HistoryManager.
            transformGizmo.UnselectAxis();
        }

        private void TargetChanged()
        {
            if (transformGizmo == null)
                return;

            // The target is kept only when all three conditions hold: preparation mode, object
            // selection, and a translate, rotate or scale mode. For example, MEASURE mode during
            // preparation clears the target.
            if (ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION 
                && objectManager.SelectMode == ObjectManager.SelectionMode.OBJECT)
            {
                var manipModeState = objectManager.ManipMode;
                if (manipModeState == ObjectManager.ManipulationMode.TRANSLATION
                    || manipModeState == ObjectManager.ManipulationMode.ROTATION
                    || manipModeState == ObjectManager.ManipulationMode.SCALE)
                {
                    transformGizmo.Target = objectManager.CurrentTarget;
                }
                else
                {
                    transformGizmo.Target = null;
                }
            }
            else
            {
                transformGizmo.Target = null;
            }
        }

        private void ManipulationModeChanged()
        {
            // NONE, MEASURE and TELEPORT leave the gizmo type unchanged; the TargetChanged call
            // below clears the target for them.
            switch (objectManager.ManipMode)
            {
                case ObjectManager.ManipulationMode.TRANSLATION:
                    // Unity's bool conversion treats a destroyed gizmo as false, in the same way
                    // as a null reference.
                    if (transformGizmo)
                    {
                        transformGizmo.type = TransformType.Move;
                    }
                    break;
                case ObjectManager.ManipulationMode.ROTATION:
                    if (transformGizmo)
                    {
                        transformGizmo.type = TransformType.Rotate;
                    }
                    break;
                case ObjectManager.ManipulationMode.SCALE:
                    if (transformGizmo)
                    {
                        transformGizmo.type = TransformType.Scale;
                    }
                    break;
                case ObjectManager.ManipulationMode.NONE:
                case ObjectManager.ManipulationMode.MEASURE:
                case ObjectManager.ManipulationMode.TELEPORT:
                    break;
            }

            // The target depends on ManipMode, so it is re-evaluated after every mode change.
            TargetChanged();
        }
    }
}
