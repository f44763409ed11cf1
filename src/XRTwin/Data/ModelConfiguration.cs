namespace XRTwin.Data
{
    /// <summary>
    /// ModelConfiguration provides the default Configurations for hierarchy and inspector.
    /// </summary>
    public class ModelConfiguration : IModelConfiguration
    {
        /// <summary>
        /// Both defaults are built once and returned as struct copies, so callers cannot change the
        /// stored values.
        /// </summary>
        private HierarchyConfiguration m_defaultHierarchyConfiguration;
        private InspectorConfiguration m_defaultInspectorConfiguration;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ModelConfiguration()
        {
            m_defaultHierarchyConfiguration = HierarchyConfiguration.Default();
            m_defaultInspectorConfiguration = InspectorConfiguration.Default();
        }

        /// <summary>
        /// Gets the Configuration of the hierarchy for every EntityType.
        /// </summary>
        /// <param name="p_type">EntityType for Configuration.</param>
        /// <returns>Default HierarchyConfiguration</returns>
        public HierarchyConfiguration GetHierarchyConfiguration(EntityType p_type)
        {
            // The type is ignored. Every EntityType receives the same hierarchy permissions.
            return m_defaultHierarchyConfiguration;
        }

        /// <summary>
        /// Gets the Configuration of the inspector for every EntityType.
        /// </summary>
        /// <param name="p_type">EntityType for Configuration.</param>
        /// <returns>Default InspectorConfiguration</returns>
        public InspectorConfiguration GetInspectorConfiguration(EntityType p_type)
        {
            // The type is ignored here too. Every EntityType gets identical inspector permissions.
            return m_defaultInspectorConfiguration;
        }
    }
}
