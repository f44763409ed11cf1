/*
 * Keeps player entities and treats the first registered one as the current player. A player can
 * come from saved behaviours, wrapped in a creation operation, or be made with defaults outside
 * any operation. Both paths register configurations and announce the entity before binding the
 * scene part made by ScenePartCreator. ReplacePlayerScenePart swaps the bound GameObject inside an
 * update operation.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    public class PlayerEntityManager : EntityManager<PlayerEntity>
    {
        /// <summary>
        /// Returns null when no player entity is held.
        /// </summary>
        public PlayerEntity CurrentPlayer => m_entities.FirstOrDefault();

        public PlayerEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 1)
        {
        }

        protected override PlayerEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            PlayerEntity l_playerEntity = new PlayerEntity(this);
            l_playerEntity.CopyFeature(p_data);
            return l_playerEntity;
        }

        protected override PlayerEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            PlayerEntity l_playerEntity = new PlayerEntity(this);
            l_playerEntity.BindScenePart(p_scenePart);
            return l_playerEntity;
        }

        protected override PlayerEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            PlayerEntity l_playerEntity = new PlayerEntity(this, p_id);
            l_playerEntity.CopyFeature(p_data);
            return l_playerEntity;
        }

        public PlayerEntity CreatePlayerFromData(List<Behaviour> p_behaviours)
        {
            BeginOperation(EntityOperation.CREATION);
            PlayerEntity l_playerEntity = new PlayerEntity(this);
            l_playerEntity.CopyFeature(p_behaviours);

            RegisterConfigurations(l_playerEntity, l_playerEntity.EntityType);
            NotifyEntityCreation(l_playerEntity);
            // Binding comes after NotifyEntityCreation, so listeners see the player before it has
            // a scene part.
            l_playerEntity.BindScenePart(ScenePartCreator?.Invoke(l_playerEntity));

            EndOperation();

            return l_playerEntity;
        }

        public PlayerEntity CreateDefaultPlayer()
        {
            PlayerEntity l_playerEntity = new PlayerEntity(this);
            // its identity takes its id as a bound scene part's features take it: none is bound while the simulation runs,
            // and a player saved without its id can't be read back
            l_playerEntity.TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identity);
            l_identity.Init(l_playerEntity);

            // Unlike CreatePlayerFromData, no operation wraps this creation.
            RegisterConfigurations(l_playerEntity, l_playerEntity.EntityType);
            NotifyEntityCreation(l_playerEntity);
            l_playerEntity.BindScenePart(ScenePartCreator?.Invoke(l_playerEntity));

            return l_playerEntity;
        }

        public void ReplacePlayerScenePart(PlayerEntity p_entity, GameObject p_scenePart)
        {
            BeginOperation(EntityOperation.UPDATE_GAME_OBJECT);
            // The new GameObject is bound first and UpdateScenePart then runs on the entity, both
            // inside the update operation.
            p_entity.BindScenePart(p_scenePart);
            UpdateScenePart(p_entity);
            EndOperation();
        }
    }
}
