/*
 * Decides whether a camera belongs in a rule's result. CameraRuleEngine applies each filter whose
 * rule condition held to every CameraData, and the ToString overloads give text for its warnings
 * and for per-field diagnostics.
 */
namespace XRTwin.AppLogic.Scene.Cameras
{
    public class CameraFilter : ICameraFilter
    {
        private readonly Role m_role;
        private readonly Mode m_mode;
        private readonly ViewType m_viewType;

        public CameraFilter(ViewType p_viewType, Role p_role, Mode p_mode)
        {
            m_role = p_role;
            m_mode = p_mode;
            m_viewType = p_viewType;
        }

        /// <summary>
        /// Role and ViewType must match exactly, but Mode is tested as bits: every bit set in the
        /// filter's mode must also be set on the camera. A camera carrying extra mode bits still
        /// passes, and a filter mode of zero passes any camera mode.
        /// </summary>
        public bool Evaluate(CameraData p_cameraData)
        {
            if (p_cameraData.Role == m_role
                && p_cameraData.ViewType == m_viewType
                && (p_cameraData.Mode & m_mode) == m_mode)
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"{GetType().Name} : Return camera where Role == {m_role}, ViewType == {m_viewType}, Mode == {m_mode}";
        }

        public string ToString(CameraData p_cameraData)
        {
            return $"{GetType().Name} TEST_CAMERA_FILTER " +
                $"p_cameraData.Role ({p_cameraData.Role}) == m_role({m_role}) : {p_cameraData.Role == m_role}  // " +
                $"p_cameraData.ViewType ({p_cameraData.ViewType}) == m_viewType ({m_viewType}) : {p_cameraData.ViewType == m_viewType}  // " + 
                $"p_cameraData.Mode({p_cameraData.Mode}).HasFlag(m_mode ({m_mode})) : {(p_cameraData.Mode & m_mode) == m_mode}";
        }
    }
}
