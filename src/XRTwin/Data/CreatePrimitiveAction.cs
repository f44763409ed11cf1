/*
 * Makes creation of a primitive undoable in the same way as node creation, with the primitive type
 * also kept in the record. Do builds the entity through the supplied delegate, resolves entity and
 * parent to ref indexes, counts one usage for each and adds a CreatePrimitiveRecord to the
 * history. Undo destroys the entity behind the ref. Redo rebuilds a primitive of the stored type
 * under the stored parent and rebinds the ref to the new Id. OnRecordDestroyed gives back the
 * usages taken in Do.
 */
using System;

namespace XRTwin.Data
{
    public class CreatePrimitiveAction : XRAction<CreatePrimitiveRecord>
    {       
        private readonly XRUndoService m_xrUndoService;
        private readonly Func<ModelManager.PrimitiveType, bool, bool, SceneEntity, SceneEntity> m_createPrimitive;
        
        public CreatePrimitiveAction(Func<ModelManager.PrimitiveType, bool, bool, SceneEntity, SceneEntity> p_createPrimitive) 
        {
            m_xrUndoService = Battlehub.RTCommon.IOC.Resolve<XRUndoService>();
            m_createPrimitive = p_createPrimitive;
        }

        public SceneEntity Do(ModelManager.PrimitiveType p_primitiveType, bool p_shouldBeSelected, bool p_shouldBeAttached, SceneEntity p_parentEntity)
        {
            SceneEntity l_entity = m_createPrimitive(p_primitiveType, p_shouldBeSelected, p_shouldBeAttached, p_parentEntity);

            int l_entityInfo = m_xrUndoService.EntityMapping.GetRefIndex(l_entity.Id);
            int l_parentEntityInfo = m_xrUndoService.EntityMapping.GetRefIndex(l_entity.Parent.Id);

            // The usages keep both refs alive in EntityMapping for as long as the record exists;
            // OnRecordDestroyed takes them back.
            m_xrUndoService.EntityMapping.StartUsingEntities(new int[] { l_entityInfo, l_parentEntityInfo });

            CreatePrimitiveRecord l_createPrimitiveRecord = new CreatePrimitiveRecord(l_entityInfo, l_parentEntityInfo, p_primitiveType, p_shouldBeSelected, false);
            m_xrUndoService.Add(l_createPrimitiveRecord);

            return l_entity;
        }

        protected override void Undo(CreatePrimitiveRecord p_record)
        {
            SceneEntity l_dstEntity = m_xrUndoService.EntityMapping.GetEntityByInfoId(p_record.EntityInfoId);
            m_xrUndoService.EntityMapping.EntityModel.DestroyEntity(new SceneEntity[] { l_dstEntity });
        }

        protected override void Redo(CreatePrimitiveRecord p_record)
        {
            SceneEntity l_parentEntityInfo = m_xrUndoService.EntityMapping.GetEntityByInfoId(p_record.ParentEntityInfoId);
            SceneEntity l_entity = m_createPrimitive(p_record.PrimitiveType, p_record.ShouldBeSelected, p_record.ShouldBeAttached, l_parentEntityInfo);
            // Without rebinding, later records that use this ref would still look for the
            // destroyed entity's old Id and resolve to null.
            m_xrUndoService.EntityMapping.EditEntityInfo(p_record.EntityInfoId, l_entity.Id);
        }

        protected override void OnRecordDestroyed(CreatePrimitiveRecord p_record)
        {
            m_xrUndoService.EntityMapping.StopUsingEntities(new int[] { p_record.EntityInfoId, p_record.ParentEntityInfoId });
        }
    }
}
