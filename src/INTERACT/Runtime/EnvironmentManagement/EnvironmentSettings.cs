/*
 * Stores a scene's skybox, ambient lighting and reflection settings as an asset and copies them
 * into Unity's global RenderSettings on demand.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace INTERACT.Runtime.EnvironmentManagement
{

    [CreateAssetMenu(fileName = "EnvironmentSettings", menuName = "INTERACT/EnvironmentSettings", order = 1)]
    public class EnvironmentSettings : ScriptableObject
    {
        public Material m_skybox;

        [Space]
        public AmbientMode m_ambientMode;
        public Color m_ambientSkyColor;
        public Color m_ambientEquatorColor;
        public Color m_ambientGroundColor;

        [Space]
        public float m_intensityMultiplier;
        public int m_Bounces;

        /// <summary>
        /// Writes each stored field straight into RenderSettings, so the values replace the
        /// lighting of whatever scene is active until something sets them again.
        /// </summary>
        public void ApplySceneSettings()
        {
            RenderSettings.skybox = m_skybox;
            RenderSettings.ambientMode = m_ambientMode;
            RenderSettings.ambientSkyColor = m_ambientSkyColor;
            RenderSettings.ambientEquatorColor = m_ambientEquatorColor;
            RenderSettings.ambientGroundColor = m_ambientGroundColor;
            // The multiplier field drives reflection intensity, not ambient intensity.
            RenderSettings.reflectionIntensity = m_intensityMultiplier;
            RenderSettings.reflectionBounces = m_Bounces;
        }
    }

}
