/*
 * Matches a Context exactly on application mode, requested view type and current view type,
 * serving as the condition half of a CameraRule. Its ToString overloads give a summary and a
 * per-field comparison for diagnostics.
 */
namespace XRTwin.AppLogic.Scene.Cameras
{
    public class ContextCondition : IContextCondition
    {
        private readonly XRApplicationMode m_applicationMode;
        private readonly ViewType m_requestedViewType;
        /// <summary>
        /// Null here matches only contexts whose current view type is also null, that is, runs with
        /// no camera displayed; it is not a wildcard.
        /// </summary>
        private readonly ViewType? m_currentViewType;

        public ContextCondition(XRApplicationMode p_applicationMode, ViewType p_requestedViewType, ViewType? p_currentViewType)
        {
            m_applicationMode = p_applicationMode;
            m_currentViewType = p_currentViewType;
            m_requestedViewType = p_requestedViewType;
        }

        /// <summary>
        /// Nullable equality is lifted: null equals null, and null differs from any value. So a
        /// (SIMULATION, DESKTOP, null) condition stops matching once a VR camera is displayed.
        /// </summary>
        public bool Evaluate(Context p_context)
        {
            if (p_context.ApplicationMode == m_applicationMode
                && p_context.CurrentViewType == m_currentViewType
                && p_context.RequestedViewType == m_requestedViewType)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"{GetType().Name} : is validated when " +
                $"ApplicationMode == {m_applicationMode}, " +
                $"RequestedViewType == {m_requestedViewType}, " +
                $"CurrentViewType == {m_currentViewType}";
        }

        public string ToString(Context p_context)
        {
            return $" {GetType().Name} TEST_CONTEXT " +
                $"m_applicationMode({m_applicationMode}) == p_context.ApplicationMode({p_context.ApplicationMode}) : {p_context.ApplicationMode == m_applicationMode} / " +
                $"m_currentViewType({m_currentViewType}) == p_context.CurrentViewType({p_context.CurrentViewType}) : {p_context.CurrentViewType == m_currentViewType} / " +
                $"m_requestedViewType({m_requestedViewType}) == p_context.RequestedViewType({p_context.RequestedViewType}) : {m_requestedViewType == p_context.RequestedViewType}";
        }
    }
}
