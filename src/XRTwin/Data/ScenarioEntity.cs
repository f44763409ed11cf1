/*
 * Defines a scenario entity: ConfigureFeatures makes sure the entity carries the SCENARIO feature,
 * and ConfigureHandlers wraps the scene part's XdeAsbScenario component in a ScenarioHandler,
 * which the public property exposes.
 */
#region

using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Assembly;

#endregion

namespace XRTwin.Data
{
    /// <summary>
    ///     Entity representing any scenario.
    /// </summary>
    public class ScenarioEntity : SceneEntity
    {
        /// <summary>
        /// Stays null until ConfigureHandlers runs.
        /// </summary>
        private ScenarioHandler m_scenarioHandler;

        public ScenarioHandler ScenarioHandler
        {
            get => m_scenarioHandler;
            // Assigning replaces the handler built in ConfigureHandlers outright.
            set => m_scenarioHandler = value;
        }

        public override EntityType EntityType => EntityType.SCENARIO;

        public ScenarioEntity(IEntityManager p_manager) : base(p_manager)
        {
        }

        public ScenarioEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }

        /// <summary>
        ///     Manages and adds features to the entity based on its <see cref="EntityType" /> type.
        /// </summary>
        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // Added only when missing, so the feature is never added twice.
            if (!HasFeature(Feature.SCENARIO))
                AddFeature(Feature.SCENARIO);
        }

        protected override void ConfigureHandlers()
        {
            base.ConfigureHandlers();
            // Unity's GetComponent returns null when the scene part has no XdeAsbScenario.
            m_scenarioHandler = new ScenarioHandler(ScenePart.GetComponent<XdeAsbScenario>());
        }
    }
}
