/*
 * Makes moving entities in the hierarchy undoable. Do captures, for each moved item, its ref, its
 * current parent's ref, its depth and its position among siblings, plus the destination ref and
 * drop action. It then pushes a ReparentRecord and only afterwards performs the move. Undo puts
 * every item back at its old parent and index without notifying, then notifies once; Redo repeats
 * the move from the stored refs. Each ref is counted as used while the record exists and released
 * in OnRecordDestroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Battlehub.UIControls;

namespace XRTwin.Data
{
    public class ReparentAction : XRAction<ReparentRecord>
    {
        private readonly XRUndoService m_xrUndoService;
        private readonly Action<SceneEntity, SceneEntity[], ItemDropAction> m_reparent;
        /// <summary>
        /// Inserts an entity under a parent at a child index without raising change notifications;
        /// Undo pairs it with m_notify so listeners update once after all items are back.
        /// </summary>
        private readonly Action<SceneEntity, SceneEntity, int> m_insertWithoutNotify;
        private readonly Action m_notify;

        public ReparentAction(Action<SceneEntity, SceneEntity[], ItemDropAction> p_doReparent, Action<SceneEntity, SceneEntity, int> p_insertWithoutNotify, Action p_notify)
        {
            m_xrUndoService = Battlehub.RTCommon.IOC.Resolve<XRUndoService>();
            m_reparent = p_doReparent;
            m_insertWithoutNotify = p_insertWithoutNotify;
            m_notify = p_notify;
        }

        public void Do(SceneEntity p_destination, SceneEntity[] p_items, ItemDropAction p_action)
        {
            List<ReparentRecord.EntityInfo> l_movedEntitiesInfo = new List<ReparentRecord.EntityInfo>();
            // Two refs per item plus one for the destination; for example, 3 items give a capacity
            // of 7.
            List<int> l_entities = new List<int>(p_items.Length * 2 + 1);

            foreach (var l_entity in p_items)
            {
                ReparentRecord.EntityInfo l_entityInfo = GetEntityInfo(l_entity);

                l_movedEntitiesInfo.Add(l_entityInfo);
                l_entities.Add(l_entityInfo.entityRef);
                l_entities.Add(l_entityInfo.parentsRef);
            }

            // A null destination is recorded as -1; EntityMapping ignores it when counting usages
            // and resolves it back to null on Redo.
            int l_RefIndex = p_destination != null ? m_xrUndoService.EntityMapping.GetRefIndex(p_destination.Id) : -1;
            l_entities.Add(l_RefIndex);

            m_xrUndoService.EntityMapping.StartUsingEntities(l_entities.ToArray());

            ReparentRecord.MovementInfo l_moveInfo = new ReparentRecord.MovementInfo(l_RefIndex, (int)p_action);
            ReparentRecord l_reparentRecord = new ReparentRecord(l_movedEntitiesInfo, l_moveInfo);
            m_xrUndoService.Add(l_reparentRecord);

            // Must run after GetEntityInfo has read every item; moving first would record the new
            // parent and index instead of the old ones.
            m_reparent.Invoke(p_destination, p_items, p_action);
        }

        protected override void Undo(ReparentRecord p_record)
        {
            // Shallow entities go first, then lower old sibling indexes, so each insert lands in a
            // position whose earlier siblings are already back. For two items at depth 2 with
            // indexes 3 and 1, index 1 is inserted before index 3.
            foreach (ReparentRecord.EntityInfo entityInfo in p_record.MovedEntitiesInfo
                .OrderBy(s => s.depth).ThenBy(s => s.index).ToList())
            {
                SceneEntity l_entity = m_xrUndoService.EntityMapping.GetEntityByInfoId(entityInfo.entityRef);
                SceneEntity l_parent = m_xrUndoService.EntityMapping.GetEntityByInfoId(entityInfo.parentsRef);
                if (l_entity == null)
                {
                    // An item that no longer resolves stops the undo with an exception before
                    // m_notify runs; a parent that resolves to null is passed on as is.
                    throw new NullReferenceException();
                }
                m_insertWithoutNotify(l_entity, l_parent, entityInfo.index);
            }

            m_notify();
        }

        protected override void Redo(ReparentRecord p_record)
        {
            SceneEntity l_destination = m_xrUndoService.EntityMapping.GetEntityByInfoId(p_record.MoveInfo.destinationRef);
            SceneEntity[] l_children = p_record.MovedEntitiesInfo.Select(x => x.entityRef).ToList()
                .Select(x => m_xrUndoService.EntityMapping.GetEntityByInfoId(x)).ToArray();

            m_reparent(l_destination, l_children, (ItemDropAction)p_record.MoveInfo.dropAction);
        }

        protected override void OnRecordDestroyed(ReparentRecord p_record)
        {
            // Rebuilds the same ref list that Do counted, so every usage taken there is released.
            List<int> l_entities = new List<int>();
            foreach (ReparentRecord.EntityInfo l_entityInfo in p_record.MovedEntitiesInfo)
            {
                l_entities.Add(l_entityInfo.entityRef);
                l_entities.Add(l_entityInfo.parentsRef);
            }

            l_entities.Add(p_record.MoveInfo.destinationRef);

            m_xrUndoService.EntityMapping.StopUsingEntities(l_entities.ToArray());
        }

        protected ReparentRecord.EntityInfo GetEntityInfo(SceneEntity p_entity)
        {
            return new ReparentRecord.EntityInfo(
                m_xrUndoService.EntityMapping.GetRefIndex(p_entity.Id),
                m_xrUndoService.EntityMapping.GetRefIndex(p_entity.Parent.Id),
                p_entity.Depth,
                p_entity.Parent.GetChildIndex(p_entity)
            );
        }
    }
}
