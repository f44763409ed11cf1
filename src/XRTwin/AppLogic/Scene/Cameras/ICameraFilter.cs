namespace XRTwin.AppLogic.Scene.Cameras
{
    /// <summary>
    /// Accepts or rejects a camera of the inventory.
    /// </summary>
    public interface ICameraFilter
    {
        bool Evaluate(CameraData p_cameraData);
    }
}
