/*
 * Registers raycast engines with a RaycastController and switches them on or off by type. The
 * constructor always adds a Unity engine, and CreateOctopclEngine adds a second engine built
 * around an Octopcl scene. EnableEngine and DisableEngine both go through SetEngine, which either
 * targets one stored engine or walks every engine the controller holds.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    public class RaycastConfigurator
    {
        #region ATTRIBUTES

        /// <summary>
        /// Shared controller; every engine created here is added to it, so the ALL case reaches
        /// them through its Engines list.
        /// </summary>
        private RaycastController m_raycastController;
        private UnityRaycastEngine m_unityRaycastEngine;
        /// <summary>
        /// Stays unset until CreateOctopclEngine runs, so that call must come before
        /// OCTOPCL_RAYCASTER is enabled or disabled.
        /// </summary>
        private OctopclRaycastEngine m_octopclRaycastEngine;
        #endregion

        #region PROPERTIES

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The Unity engine is created and registered right away, so it can be toggled or set up as
        /// soon as the configurator exists.
        /// </summary>
        public RaycastConfigurator(RaycastController p_raycastController)
        {
            m_raycastController = p_raycastController;

            m_unityRaycastEngine = new UnityRaycastEngine();
            m_raycastController.AddEngine(m_unityRaycastEngine);
        }

        /// <summary>
        /// Each call builds a new engine and adds it to the controller; the field keeps only the
        /// last one.
        /// </summary>
        public void CreateOctopclEngine(cysario.unity.OctopclRaycastScene p_octopclRaycastScene)
        {
            m_octopclRaycastEngine = new OctopclRaycastEngine(p_octopclRaycastScene);

            m_raycastController.AddEngine(m_octopclRaycastEngine);
        }
        #endregion

        #region METHODS

        public void EnableEngine(RaycasterType p_raycasterType)
        {
            SetEngine(p_raycasterType, true);
        }

        public void DisableEngine(RaycasterType p_raycasterType)
        {
            SetEngine(p_raycasterType, false);
        }

        /// <summary>
        /// Maps one type to one SetActive call; NONE does nothing.
        /// </summary>
        private void SetEngine(RaycasterType p_raycasterType, bool p_isActive)
        {
            switch (p_raycasterType)
            {
                case RaycasterType.NONE:
                    break;
                case RaycasterType.UNITY_RAYCASTER:
                    m_unityRaycastEngine.SetActive(p_isActive);;
                    break;
                case RaycasterType.OCTOPCL_RAYCASTER:
                    m_octopclRaycastEngine.SetActive(p_isActive);;
                    break;
                // Goes through the controller's list, not the two fields, so any engine added to
                // the controller elsewhere is switched too.
                case RaycasterType.ALL:
                {
                    foreach (IRaycastEngine engine in m_raycastController.Engines)
                    {
                        engine.SetActive(p_isActive);
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Forwards the layer mask and trigger handling to the Unity engine only; the default
        /// UseGlobal follows the physics settings.
        /// </summary>
        public void SetUnityRaycastEngine(int p_layerMask, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            m_unityRaycastEngine.SetRaycastEngine(p_layerMask, p_queryTriggerInteraction);
        }

        public enum RaycasterType
        {
            NONE,
            UNITY_RAYCASTER,
            OCTOPCL_RAYCASTER,
            ALL
        }
        #endregion
    }
}
