// Stand-in for Battlehub's runtime editor, namespace Battlehub.RTHandles: the handles settings component and the
// transform handles (their targets and drop event). No drawing.
using UnityEngine;
using UnityEngine.Events;

namespace Battlehub.RTHandles
{
    public interface IRuntimeHandlesComponent
    {
        float HandleScale { get; set; }
        float SceneGizmoScale { get; set; }
        bool IsBoundingBoxEnabled { get; set; }
        bool IsSceneGizmoEnabled { get; set; }
        bool IsGridVisible { get; set; }
    }

    public class RuntimeHandlesComponent : MonoBehaviour, IRuntimeHandlesComponent
    {
        public float HandleScale { get; set; } = 1;
        public float SceneGizmoScale { get; set; } = 1;
        public bool IsBoundingBoxEnabled { get; set; }
        public bool IsSceneGizmoEnabled { get; set; } = true;
        public bool IsGridVisible { get; set; } = true;
    }

    public class BaseHandleUnityEvent : UnityEvent<BaseHandle> { }

    /// <summary>A transform handle: the objects it moves, and Drop, raised when a drag on it ends.</summary>
    public abstract class BaseHandle : MonoBehaviour
    {
        public BaseHandleUnityEvent Drop = new BaseHandleUnityEvent();
        public Transform[] Targets { get; set; } = new Transform[0];
    }

    public class PositionHandle : BaseHandle { }
    public class RotationHandle : BaseHandle { }
    public class ScaleHandle : BaseHandle { }
}
