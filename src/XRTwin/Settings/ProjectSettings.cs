/*
 * Holds per-project physics and graphics settings in a ScriptableObject. It can be created as an
 * asset from the menu, or built at runtime through the two factory methods.
 */
using UnityEngine;

namespace XRTwin.Settings
{
    [CreateAssetMenu(fileName = "DefaultSettings", menuName = "XRTwin/Settings/DefaultSettings", order = 2)]
    public class ProjectSettings : ScriptableObject
    {
        #region Variables

        [SerializeField]
        private PhysicsSettings m_physicsSettings;

        [SerializeField]
        private GraphicsSettings m_graphicsSettings;

        /// <summary>
        /// PhysicsSettings is a struct, so this getter returns a copy. Assigning to a field of the
        /// returned value does not compile, so change a field by assigning a whole modified struct
        /// back; the same holds for CurrentGraphicsSettings.
        /// </summary>
        public PhysicsSettings CurrentPhysicsSettings
        {
            get => m_physicsSettings;
            set => m_physicsSettings = value;
        }

        public GraphicsSettings CurrentGraphicsSettings
        {
            get => m_graphicsSettings;
            set => m_graphicsSettings = value;
        }

        #endregion

        #region Methods

        public static ProjectSettings CreateDefault()
        {
            // CreateInstance makes an object in memory, not an asset file.
            ProjectSettings _settings = CreateInstance<ProjectSettings>();

            // Default values: shadows, measureDetail and snapMeasure are all off, and
            // levelOfDetail is 100.
            _settings.CurrentGraphicsSettings = new GraphicsSettings()
            {
                shadowsEnabled = false,
                measureDetail = false,
                snapMeasure = false,
                levelOfDetail = 100f
            };

            // The default physics setup uses the DEFAULT preset with contact arrows hidden.
            _settings.CurrentPhysicsSettings = new PhysicsSettings()
            {
                preset = PhysicsEngineSettings.PhysicsEnginePreset.DEFAULT,
                showContactArrows = false
            };

            return _settings;
        }

        public static ProjectSettings CreateFromValues(PhysicsSettings p_physicsSettings,
            GraphicsSettings p_graphicsSettings)
        {
            ProjectSettings _settings = CreateInstance<ProjectSettings>();
            // Both arguments are structs and are copied on assignment, so later changes to the
            // caller's values do not reach this instance.
            _settings.CurrentGraphicsSettings = p_graphicsSettings;
            _settings.CurrentPhysicsSettings = p_physicsSettings;

            return _settings;
        }

        #endregion

        #region Structs

        [System.Serializable]
        public struct PhysicsSettings
        {
            public PhysicsEngineSettings.PhysicsEnginePreset preset;

            public bool showContactArrows;
        }

        [System.Serializable]
        public struct GraphicsSettings
        {
            public bool shadowsEnabled;

            public bool measureDetail;

            public bool snapMeasure;

            public float levelOfDetail;
        }

        #endregion
    }
}
