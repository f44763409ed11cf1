/*
 * Gives entities stable integer refs for the undo history, so a record stays valid when an entity
 * is destroyed and rebuilt with a new Id. GetRefIndex finds or creates the ref for an entity Id.
 * StartUsingEntities and StopUsingEntities count how many records hold each ref and drop it when
 * the count reaches zero. EditEntityInfo rebinds a ref to a new Id after recreation, and
 * GetEntityByInfoId resolves a ref through EntityModel.
 */
using Battlehub.RTCommon;

using GARTATRO;

using System.Collections.Generic;
using System.Linq;

namespace XRTwin.Data
{
    public class EntityMapping
    {
        /// <summary>
        /// Must be set before GetEntityByInfoId is called, since that method searches its Entities.
        /// </summary>
        public XREntityModel EntityModel;

        private readonly Dictionary<int, EntityInfo> m_entityInfos;
        private readonly List<int> m_unusedEntityRefs;
        /// <summary>
        /// Next ref to hand out; it only grows, so a removed ref is never given to another entity.
        /// </summary>
        private int m_counter;

        public EntityMapping(int p_limitSize)
        {
            m_entityInfos = new Dictionary<int, EntityInfo>();
            m_unusedEntityRefs = new List<int>();
            m_counter = 0;
        }

        /// <summary>
        /// Unknown refs, such as the -1 used for a missing destination, are skipped. A ref listed
        /// twice is counted twice, which balances out in StopUsingEntities as long as callers pass
        /// the same list to both.
        /// </summary>
        public void StartUsingEntities(int[] p_entityInfoIds)
        {
            foreach (int _entityInfoId in p_entityInfoIds)
            {
                if (m_entityInfos.ContainsKey(_entityInfoId))
                {
                    m_entityInfos[_entityInfoId].NbUsages++;
                }
            }
        }

        public void StopUsingEntities(int[] p_entityInfoIds)
        {
            foreach (int _entityInfoId in p_entityInfoIds)
            {
                if (m_entityInfos.ContainsKey(_entityInfoId))
                {
                    m_entityInfos[_entityInfoId].NbUsages--;
                    // A ref is freed once its count falls to 0; for example, two records holding
                    // it that are then both destroyed take it from 2 to 1 to 0.
                    if (m_entityInfos[_entityInfoId].NbUsages == 0)
                    {
                        m_unusedEntityRefs.Add(_entityInfoId);
                    }
                }
            }

            if (m_unusedEntityRefs.Count > 0)
            {
                CleanUnusedEntityRefs();
            }
        }

        public int GetRefIndex(int p_entityId)
        {
            int l_index = -1;

            try
            {
                // Linear scan over all refs. A miss makes First throw, which here means no ref
                // exists yet, so a new one is added with zero usages.
                l_index = m_entityInfos.First(x => x.Value.EntityId == p_entityId).Key;
            }
            catch (System.InvalidOperationException)
            {
                var l_entityInfo = new EntityInfo(p_entityId);
                m_entityInfos.Add(m_counter, l_entityInfo);
                l_index = m_counter;
                m_counter++;
            }

            return l_index;
        }

        public void EditEntityInfo(int p_entityInfoId, int p_entityId)
        {
            if (m_entityInfos.ContainsKey(p_entityInfoId))
            {
                m_entityInfos[p_entityInfoId].EntityId = p_entityId;
            }
        }

        public SceneEntity GetEntityByInfoId(int p_entityInfoId)
        {
            SceneEntity l_entity;
            if (m_entityInfos.ContainsKey(p_entityInfoId))
            {
                int l_id = m_entityInfos[p_entityInfoId].EntityId;
                try
                {
                    l_entity = EntityModel.Entities.First(x => x.Id == l_id);
                }
                catch (System.InvalidOperationException)
                {
                    l_entity = null;
                }
            }
            else
            {
                return null;
            }

            return l_entity;
        }

        /************************************************************************/
        /* PRIVATE                                                              */
        /************************************************************************/
        void CleanUnusedEntityRefs()
        {
            foreach (int entityInfoId in m_unusedEntityRefs)
            {
                m_entityInfos.Remove(entityInfoId);
            }

            m_unusedEntityRefs.Clear();
        }

        private class EntityInfo
        {
            public int EntityId { get; set; }
            public int NbUsages { get; set; }

            public EntityInfo(int p_entityId)
            {
                EntityId = p_entityId;
                NbUsages = 0;
            }
        }
    }
}
