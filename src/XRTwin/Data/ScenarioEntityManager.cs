using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using RalmeTor.Assembly;

namespace XRTwin.Data
{
    /// <summary>
    /// Manages the assembly scenario of the scene (an object holding an XdeAsbScenario).
    /// </summary>
    public class ScenarioEntityManager : EntityManager<ScenarioEntity>
    {
        public ScenarioEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        public override bool CanManageScenePart(GameObject p_scenePart)
        {
            return p_scenePart.GetComponent<XdeAsbScenario>() != null;
        }

        protected override ScenarioEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            ScenarioEntity l_entity = new ScenarioEntity(this) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        protected override ScenarioEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            ScenarioEntity l_entity = new ScenarioEntity(this) { Icon = IconName };
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override ScenarioEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            ScenarioEntity l_entity = new ScenarioEntity(this, p_id) { Icon = IconName };
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        /// <summary>
        /// The scene holds one assembly scenario: the first one.
        /// </summary>
        public ScenarioEntity Current => m_entities.FirstOrDefault();

        /// <summary>
        /// Makes the entity of a scenario object; the caller holds the creation operation open.
        /// </summary>
        public ScenarioEntity CreateScenario(GameObject p_scenario)
        {
            return CreateEntity(p_scenario) as ScenarioEntity;
        }
    }
}
