// Stand-in for the Runtime Transform Gizmos asset (namespace RuntimeGizmos): the move, rotate and scale handles drawn
// around a target. Nothing is drawn and no mouse drags the handles: the gizmo keeps its target, mode, space, thresholds
// and the axis selected by SelectAxis (none without a pointer over a handle), and transforms only while an axis is
// selected.
using UnityEngine;

namespace RuntimeGizmos
{
    public enum TransformSpace { Global, Local }
    public enum TransformType { Move, Rotate, Scale }
    public enum Axis { None, X, Y, Z, Any }

    public class TransformGizmo : MonoBehaviour
    {
        public TransformSpace space = TransformSpace.Global;
        public TransformType type = TransformType.Move;
        public bool useThresholds;
        public float moveThreshold = 0.1f;
        public float rotateThreshold = 5f;
        public float scaleThreshold = 0.1f;

        public Transform Target { get; set; }
        public Axis SelectedAxis { get; private set; } = Axis.None;
        public bool IsTransforming { get; private set; }

        public void SelectAxis() { SelectedAxis = Axis.None; }
        public void UnselectAxis() { SelectedAxis = Axis.None; IsTransforming = false; }
        public void TransformSelected() { IsTransforming = Target != null && SelectedAxis != Axis.None; }
    }
}
