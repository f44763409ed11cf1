/*
 * Immutable snapshot of the application mode, the requested view type and the view type of the
 * camera displayed before the run, where null marks that no camera was displayed. ContextCondition
 * compares against all three fields.
 */
namespace XRTwin.AppLogic.Scene.Cameras
{
    public struct Context
    {
        public XRApplicationMode ApplicationMode { get; }
        public ViewType RequestedViewType { get; }
        public ViewType? CurrentViewType { get; }

        public Context(XRApplicationMode p_applicationMode, ViewType p_requestedViewType, ViewType? p_currentViewType)
        {
            ApplicationMode = p_applicationMode;
            RequestedViewType = p_requestedViewType;
            CurrentViewType = p_currentViewType;
        }

        public override string ToString()
        {
            return $"{GetType().Name} :  ApplicationMode == {ApplicationMode}, " +
                $"RequestedViewType == {RequestedViewType}, " +
                $"DisplayedCamera viewType == {CurrentViewType}";
        }
    }
}
