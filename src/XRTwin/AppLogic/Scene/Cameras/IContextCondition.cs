namespace XRTwin.AppLogic.Scene.Cameras
{
    /// <summary>
    /// Tells whether a camera rule applies to the current context.
    /// </summary>
    public interface IContextCondition
    {
        bool Evaluate(Context p_context);
    }
}
