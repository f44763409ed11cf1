// Stand-in for Battlehub's runtime editor, namespace Battlehub.RTHandles: the handles settings component. No drawing.
using UnityEngine;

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
}
