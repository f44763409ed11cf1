/*
 * Answers hierarchy questions through the rule set: moving an entity checks leaving its current
 * parent and then entering the new one, and adding a new type is checked against the first
 * selected entity.
 */
using System.Linq;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
   public partial class XREntityModel : IItemModel<SceneEntity>, ICommandHandler
   {
      public ResultHolder CanChangeHierarchy(Entity p_entity)
      {
         return m_hierarchy.EvaluateActions(p_entity, p_entity.Parent, new[] { HierarchyOperator.CHILD_LEAVING_PARENT, HierarchyOperator.PARENT_RELEASING_CHILD });
      }
      
      public ResultHolder CanChangeHierarchy(Entity p_entity, Entity p_parent)
      {
         ResultHolder l_holder = CanChangeHierarchy(p_entity);
         // A failed leave check, or a null target parent, returns the leave result; otherwise only
         // the enter result is returned.
         if(!l_holder.Result || p_parent == null)
         {
            return l_holder;
         }

         l_holder = m_hierarchy.EvaluateActions(p_entity, p_parent, new[] { HierarchyOperator.CHILD_ENTERING_PARENT, HierarchyOperator.PARENT_ADDING_CHILD });
         return l_holder;
      }

      public ResultHolder CanAddEntityOfType(EntityType p_entity)
      {
         if (Selection.Entities.Any())
         {
            //Check if we can change our hierarchy
            Entity l_parent = Selection.Entities.First();
            return m_hierarchy.EvaluateActions(p_entity, l_parent, new[] { HierarchyOperator.CHILD_ENTERING_PARENT, HierarchyOperator.PARENT_ADDING_CHILD });
         }

         return new ResultHolder(true);
      }

      /// <summary>
      /// Reparents under p_parent and snaps to the parent's world position and rotation.
      /// </summary>
      private void ChangeHierarchy(SceneEntity p_entity, SceneEntity p_parent)
      {
         p_parent.AddChildToRoot(p_entity, true);
         p_entity.ScenePart.transform.SetPositionAndRotation(p_parent.ScenePart.transform.position, p_parent.ScenePart.transform.rotation);
      }
   }
}
