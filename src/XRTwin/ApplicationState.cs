/*
 * An application state tagged with the mode it represents; the mode is fixed at construction.
 */
namespace XRTwin
{
    public class ApplicationState : BaseState
    {
        public XRApplicationMode Mode { get; }

        public ApplicationState(XRApplicationMode p_mode)
        {
            Mode = p_mode;
        }
    }
}
