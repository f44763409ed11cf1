using XRTwin.Data;

namespace XRTwin
{
    /// <summary>
    /// An assembly step that shows or plays a media entity (image, video, sound): how long it is
    /// watched, whether it hides once complete, and the entity, found again on load by the
    /// instance id of its scene part.
    /// </summary>
    public interface IAsbMedia
    {
        float DisplayDuration { get; set; }
        bool HideWhenCompete { get; set; }
        SceneEntity SceneEntity { get; }
        int ScenePart { get; set; }

        void Init(XRApplication p_application, SceneEntity p_sceneEntity);
        void Disable();
        void SetAtInitialState();
    }
}
