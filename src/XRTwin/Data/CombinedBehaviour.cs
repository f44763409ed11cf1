/*
 * Stores a pairing between entity ids and node uids as two parallel lists, where position i in one
 * list belongs with position i in the other. Add appends to both lists together. The constructors
 * and Copy give each instance its own lists. BuildMap turns the pairs into a lookup in either
 * direction. Clone builds a new instance on the same feature and fills it through Copy.
 */
using System.Collections.Generic;
using System.Linq;

namespace XRTwin.Data
{
    public class CombinedBehaviour : Behaviour
    {
        public enum CombinedMapType
        {
            ENTITY_TO_NODE = 0,
            NODE_TO_ENTITY
        }

        /// <summary>
        /// Both lists are serialized under their binary field indices, and entry i of each must
        /// describe the same pair.
        /// </summary>
        [BinaryField(0)]
        private List<int> m_nodesUid;
        [BinaryField(1)]
        private List<int> m_entitiesId;

        public List<int> NodesUid
        {
            get
            {
                return this.m_nodesUid;
            }
            set
            {
                this.m_nodesUid = value;
            }
        }

        public List<int> EntitiesId
        {
            get
            {
                return this.m_entitiesId;
            }
            set
            {
                this.m_entitiesId = value;
            }
        }

        public CombinedBehaviour(Feature p_feature) : base(p_feature)
        {
            this.NodesUid = new List<int>();
            this.EntitiesId = new List<int>();
        }

        #region Constructor
        public CombinedBehaviour(Behaviour p_behaviour) : base(p_behaviour)
        {
            // Any other behaviour type yields empty lists. A combined source has its lists copied
            // with ToList, so later edits to either instance stay separate.
            if (p_behaviour is not CombinedBehaviour l_behaviour)
            {
                this.NodesUid = new List<int>();
                this.EntitiesId = new List<int>();
                return;
            }

            this.NodesUid = l_behaviour.NodesUid.ToList();
            this.EntitiesId = l_behaviour.EntitiesId.ToList();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Stores the given lists themselves, not copies, so the caller's later changes to them
        /// show up here. BuildMap expects them to line up by index.
        /// </summary>
        public void SetValues(List<int> p_entitiesID, List<int> p_nodesUid)
        {
            this.m_entitiesId = p_entitiesID;
            this.m_nodesUid = p_nodesUid;
        }

        public void Add(int p_entityId, int p_uid)
        {
            this.NodesUid.Add(p_uid);
            this.EntitiesId.Add(p_entityId);
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is CombinedBehaviour l_behaviour)
            {
                this.NodesUid = new List<int>(l_behaviour.NodesUid);
                this.EntitiesId = new List<int>(l_behaviour.EntitiesId);
            }
        }

        /// <summary>
        /// Walks NodesUid by index and reads the entity at the same index, so EntitiesId must be at
        /// least as long. Example: entities [5, 7] and nodes [10, 11] give {5: 10, 7: 11} for
        /// ENTITY_TO_NODE and {10: 5, 11: 7} for NODE_TO_ENTITY. A repeated key makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<int, int> BuildMap(CombinedMapType p_type)
        {
            Dictionary<int, int> l_map = new Dictionary<int, int>();
            for (int i = 0; i < this.m_nodesUid.Count; i++)
            {
                switch (p_type)
                {
                    case CombinedMapType.ENTITY_TO_NODE:
                        l_map.Add(this.m_entitiesId[i], this.m_nodesUid[i]);
                        break;
                    case CombinedMapType.NODE_TO_ENTITY:
                        l_map.Add(this.m_nodesUid[i], this.m_entitiesId[i]);
                        break;
                    default:
                        break;
                }
            }
            return l_map;
        }

        public override Behaviour Clone()
        {
            CombinedBehaviour l_behaviour = new CombinedBehaviour(this.Feature);
            l_behaviour.Copy(this);

            return l_behaviour;
        }
        #endregion Methods
    }
}
