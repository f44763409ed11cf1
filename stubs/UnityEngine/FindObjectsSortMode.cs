// Stand-in for the Unity engine: the options of Object.FindObjectsByType.
namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
}
