/*
 * Maps the point-of-view toggle between POVMode values and toggle indices, and on each toggle
 * change asks the scene camera manager for the matching view type. When the player's display
 * device is VR and the application mode is simulation, it also frames the player avatar through
 * desktop navigation. The application mode comes only from the write-only setter, so until that is
 * assigned it holds the enum's default value.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;
using XRTwin.AppLogic.Scene.Cameras;
using Interact.Immersion;

namespace XRTwin
{
    public class POVModeBehaviour : WidgetBehaviour<POVMode>
    {
        private readonly SceneCameraManager m_cameraManager;
        private readonly DesktopNavigation m_desktopNavigation;
        private readonly PlayerController m_playerController;
        private XRApplicationMode m_applicationMode;

        public XRApplicationMode ApplicationMode
        {
            set { m_applicationMode = value; }
        }

        public POVModeBehaviour(SceneCameraManager p_cameraManager, DesktopNavigation p_desktopNavigation, PlayerController p_playerController)
        {
            this.m_cameraManager = p_cameraManager;
            this.m_desktopNavigation = p_desktopNavigation;
            this.m_playerController = p_playerController;
        }

        /// <summary>
        /// Index 0 is first person and index 1 is third person. Any other mode, such as None, gives
        /// -1, and FromIntToEnum turns -1 back into None.
        /// </summary>
        public override int FromEnumToInt(POVMode p_mode)
        {
            switch (p_mode)
            {
                case POVMode.FirstPerson:
                    return 0;
                case POVMode.ThirdPerson:
                    return 1;
                default:
                    return -1;
            }
        }

        public override POVMode FromIntToEnum(int p_index)
        {
            switch (p_index)
            {
                case 0:
                    return POVMode.FirstPerson;
                case 1:
                    return POVMode.ThirdPerson;
                default:
                    return POVMode.None;
            }
        }

        public override void OnToggleChanged(int p_index)
        {
            // Any index other than 0 decodes to ThirdPerson or None, and both of these pick
            // THIRD_PERSON. For example, index 1 and index -1 both give the third-person view.
            ViewType newView = FromIntToEnum(p_index) == POVMode.FirstPerson ? ViewType.FIRST_PERSON : ViewType.THIRD_PERSON;
            m_cameraManager.OnRequestedViewTypeChange(newView);

            // For simulation VR: focus on the player avatar
            if (m_playerController.PlayerDisplayDevice == PlayerDevice.DisplayDevice.VR && m_applicationMode == XRApplicationMode.SIMULATION)
            {
                // The avatar is found by the child name "Avatar" under the player scene part.
                // Bounds are computed from that single transform and then passed to Focus with a 0
                // argument.
                var playerAvatar = m_playerController.PlayerScenePart.transform.Find("Avatar");
                var playerBounds = Interact.Immersion.DesktopNavigation.Focus.CalculateBounds(new[] { playerAvatar });

                m_desktopNavigation.Focus(playerBounds, 0f);
            }

        }
    }
}
