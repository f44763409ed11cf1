/*
 * Pairs a context condition with a camera filter; CameraRuleEngine uses the filter only when the
 * condition holds.
 */
namespace XRTwin.AppLogic.Scene.Cameras
{
    public class CameraRule
    {
        public IContextCondition Condition { get; }
        public ICameraFilter Filter { get; }

        public CameraRule(IContextCondition p_condition, ICameraFilter p_filter)
        {
            Condition = p_condition;
            Filter = p_filter;
        }
    }
}
