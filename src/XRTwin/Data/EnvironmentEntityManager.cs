/*
 * Keeps a single current environment entity for the editor, along with the list of environments
 * that can be offered for it. Both CreateEnvironment overloads build an entity, register its
 * configurations and announce its creation. Each then stores the entity as Current, replacing any
 * previous one without removing it. RemoveEntity clears Current. The factory overrides are the
 * construction paths the base manager calls, and the forced-id one is reused when an environment
 * is rebuilt from saved behaviours.
 */
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static XRTwin.UI.EnvironmentLibrary;

namespace XRTwin.Data
{
    public class EnvironmentEntityManager : EntityManager<EnvironmentEntity>
    {
        public event Action EnvironmentChanged;

        private EnvironmentEntity m_currentEnv;
        private List<UI.EnvironmentLibrary.Environment> m_environments;

        public EnvironmentEntity Current => m_currentEnv;
        public List<UI.EnvironmentLibrary.Environment> Environments => m_environments;

        public EnvironmentEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 1)
        {
        }

        /// <summary>
        /// Stores a new list built from the sequence, so later changes to the caller's collection
        /// are not seen, while Environments hands out this same list instance.
        /// </summary>
        public void SetEnvironments(IEnumerable<UI.EnvironmentLibrary.Environment> p_environments) => m_environments = p_environments.ToList();

        public EnvironmentEntity CreateEnvironment(UInt16 p_identifier)
        {
            m_currentEnv = new EnvironmentEntity(this);

            // The identifier is written before RegisterConfigurations and NotifyEntityCreation
            // run, so anything reacting to the creation already sees it.
            m_currentEnv.TryGetBehaviour(Feature.ENVIRONMENT, out EnvironmentBehaviour l_behaviour);
            l_behaviour.identifier = p_identifier;

            RegisterConfigurations(m_currentEnv, m_currentEnv.EntityType);
            NotifyEntityCreation(m_currentEnv);

            return m_currentEnv;
        }

        public EnvironmentEntity CreateEnvironment(List<Behaviour> p_behaviours, int p_id)
        {
            // Unlike the identifier overload, the entity keeps the id it is given and takes all
            // its features from the passed behaviours.
            m_currentEnv = CreateEntityForceId(p_behaviours, p_id);

            RegisterConfigurations(m_currentEnv, m_currentEnv.EntityType);
            NotifyEntityCreation(m_currentEnv);

            return m_currentEnv;
        }


        public override async void RemoveEntity(Entity p_entity)
        {
            base.RemoveEntity(p_entity);
            // Current becomes null after any removal through this manager, whichever entity was
            // passed.
            m_currentEnv = null;
        }

        protected override EnvironmentEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            EnvironmentEntity l_environment = new EnvironmentEntity(this);
            l_environment.CopyFeature(p_data);
            return l_environment;
        }

        protected override EnvironmentEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            EnvironmentEntity l_environment = new EnvironmentEntity(this);
            l_environment.BindScenePart(p_scenePart);
            return l_environment;
        }

        protected override EnvironmentEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            EnvironmentEntity l_environment = new EnvironmentEntity(this, p_id);
            l_environment.CopyFeature(p_data);
            return l_environment;
        }

    }
}
