using XRTwin.Data;

namespace XRTwin
{
    /// <summary>
    /// An assembly step that shows a media entity of the scene (audio, image, video) for a while.
    /// ScenePart is the instance id of the media's object, which a loaded scene maps to the new
    /// object through the serializer's table.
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
