/*
 * Creates a scene entity through a supplied delegate and makes the creation undoable. Do calls the
 * delegate, turns the new entity and its parent into stable ref indexes in the shared
 * EntityMapping, counts one usage for each and pushes a CreateNodeRecord. Undo destroys the entity
 * found through that ref, and Redo rebuilds it under the recorded parent and points the ref at the
 * new entity Id. OnRecordDestroyed releases the two refs once the history drops the record.
 */
using System;

namespace XRTwin.Data
{
    public class CreateNodeAction : XRAction<CreateNodeRecord>
    {
        private readonly XRUndoService m_xrUndoService;
        /// <summary>
        /// Does the actual creation; Do and Redo both call it, so both build entities the same way.
        /// </summary>
        private readonly Func<bool, bool, SceneEntity, SceneEntity> m_createNode;

        public CreateNodeAction(Func<bool, bool, SceneEntity, SceneEntity> p_doCreateNode)
        {
            m_xrUndoService = Battlehub.RTCommon.IOC.Resolve<XRUndoService>();
            m_createNode = p_doCreateNode;
        }

        public SceneEntity Do(bool p_shouldBeSelected, bool p_shouldBeAttached, SceneEntity p_parentEntity)
        {
            SceneEntity l_entity = m_createNode.Invoke(p_shouldBeSelected, p_shouldBeAttached, p_parentEntity);

            int l_entityInfo = m_xrUndoService.EntityMapping.GetRefIndex(l_entity.Id);
            // Assumes the created entity has a parent; the parent ref lets Redo re-create the node
            // in the same place.
            int l_parentEntityInfo = m_xrUndoService.EntityMapping.GetRefIndex(l_entity.Parent.Id);
            m_xrUndoService.EntityMapping.StartUsingEntities(new int[] { l_entityInfo, l_parentEntityInfo });

            CreateNodeRecord l_createNodeRecord = new CreateNodeRecord(l_entityInfo, l_parentEntityInfo, p_shouldBeSelected, false);
            m_xrUndoService.Add(l_createNodeRecord);

            return l_entity;
        }

        protected override void Undo(CreateNodeRecord p_record)
        {
            SceneEntity l_dstEntity = m_xrUndoService.EntityMapping.GetEntityByInfoId(p_record.EntityInfoId);
            m_xrUndoService.EntityMapping.EntityModel.DestroyEntity(new SceneEntity[] { l_dstEntity });
        }

        protected override void Redo(CreateNodeRecord p_record)
        {
            SceneEntity l_parentEntity = m_xrUndoService.EntityMapping.GetEntityByInfoId(p_record.ParentEntityInfoId);
            SceneEntity l_entity = m_createNode.Invoke(p_record.ShouldBeSelected, p_record.ShouldBeAttached, l_parentEntity);
            m_xrUndoService.EntityMapping.EditEntityInfo(p_record.EntityInfoId, l_entity.Id);
        }

        protected override void OnRecordDestroyed(CreateNodeRecord p_record)
        {
            m_xrUndoService.EntityMapping.StopUsingEntities(new int[] { p_record.EntityInfoId, p_record.ParentEntityInfoId });
        }
    }
}
