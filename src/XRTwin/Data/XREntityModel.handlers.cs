/*
 * Implements the tree-view side of the scene entity model: parent and child queries and edits
 * where a null parent stands for the model's root entity, context-menu building, entity deletion,
 * visibility toggling for the selection, and the helpers that raise the model's events. Each edit
 * comes in a pair, where the plain version calls the WithoutNotify version and then raises
 * ModelUpdated, so several quiet edits can be followed by a single notification. Menu actions such
 * as Delete and Hide/Show work on the shared current selection rather than on the clicked item
 * alone. Deletion gathers the entity managers touched by each Destroy call and ends their
 * operation afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;
using GARTATRO.Utility;
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
   public partial class XREntityModel : IItemModel<SceneEntity>, ICommandHandler
   {
      public SceneEntity GetParent(SceneEntity p_item)
      {
         return p_item.Parent as SceneEntity;
      }

      /// <summary>
      /// Unlike AddChild, this also calls RefreshTransformHandler on the moved entity after
      /// reattaching it.
      /// </summary>
      public void SetParent(SceneEntity p_item, SceneEntity p_parent)
      {
         SetParentWithoutNotify(p_item, p_parent);
         OnModelUpdated();
      }

      public void SetParentWithoutNotify(SceneEntity p_item, SceneEntity p_parent)
      {
         // A null parent means a top-level item, which is stored as a child of the model's root
         // entity.
         if (p_parent == null)
         {
            m_root.AddChildToRoot(p_item, true);
         }
         else
         {
            p_parent.AddChildToRoot(p_item, true);
         }

         p_item.RefreshTransformHandler();
      }

      public IEnumerable<object> GetChildren(SceneEntity p_item)
      {
         return p_item.Children;
      }

      /// <summary>
      /// With a null parent the index is looked up in the root, matching how the edit methods treat
      /// a null parent.
      /// </summary>
      public int GetChildIndex(SceneEntity p_item, SceneEntity p_parent)
      {
         if (p_parent == null)
         {
            return m_root.GetChildIndex(p_item);
         }

         return p_parent.GetChildIndex(p_item);
      }

      public void AddChild(SceneEntity p_item, SceneEntity p_parent)
      {
         AddChildWithoutNotify(p_item, p_parent);
         OnModelUpdated();
      }

      public void AddChildWithoutNotify(SceneEntity p_item, SceneEntity p_parent)
      {
         if (p_parent == null)
         {
            m_root.AddChildToRoot(p_item, true);
         }
         else
         {
            p_parent.AddChildToRoot(p_item, true);
         }
      }

      public void InsertChild(SceneEntity p_item, SceneEntity p_parent, int p_index)
      {
         InsertChildWithoutNotify(p_item, p_parent, p_index);
         OnModelUpdated();
      }

      /// <summary>
      /// p_index is passed unchanged to InsertChild of the root or the parent; no range check is
      /// made here.
      /// </summary>
      public void InsertChildWithoutNotify(SceneEntity p_item, SceneEntity p_parent, int p_index)
      {
         if (p_parent == null)
         {
            m_root.InsertChild(p_item, p_index);
         }
         else
         {
            p_parent.InsertChild(p_item, p_index);
         }
      }

      public bool CanRemoveItem(SceneEntity p_item)
      {
         return true;
      }

      public void RemoveChild(SceneEntity p_item, SceneEntity p_parent)
      {
         RemoveChildWithoutNotify(p_item, p_parent);
         OnModelUpdated();
      }

      public void RemoveChildWithoutNotify(SceneEntity p_item, SceneEntity p_parent)
      {
         if (p_parent == null)
         {
            m_root.RemoveChild(p_item, false);
         }
         else
         {
            p_parent.RemoveChild(p_item, false);
         }
      }
      
      /// <summary>
      /// The menu is built from the clicked item's HierarchyConfiguration, but the Delete and
      /// Hide/Show actions then act on the whole current selection, not only on the clicked item.
      /// </summary>
      public void GetContextMenu(object p_item, List<IMenuItem> p_menuItems)
      {
         SceneEntity l_data = p_item as SceneEntity;
         // Non-entity items and entities that disallow the context menu get no items at all, not
         // even those from feature behaviours.
         if (l_data == null || !l_data.HierarchyConfiguration.canOpenContextMenu)
         {
            return;
         }

         bool l_canDelete = l_data.HierarchyConfiguration.canDelete;
         // Duplicate needs the item and every descendant to allow duplication; an item with no
         // descendants depends only on its own flag, since All returns true on an empty sequence.
         bool l_canDuplicate = l_data.GetDeepChildren().All(p_entity => p_entity.HierarchyConfiguration.canDuplicate) && l_data.HierarchyConfiguration.canDuplicate;

         if (l_canDelete)
         {
            p_menuItems.Add(MenuCreator.CreateContextMenuItem("Delete", DestroySelection));
         }

         if (l_canDuplicate)
         {
            p_menuItems.Add(MenuCreator.CreateContextMenuItem("Duplicate", l_data.Clone));
         }

         // The label follows the selection: Hide when every selected entity is visible, otherwise
         // Show; CheckVisibilityValidation decides whether the item is enabled.
         p_menuItems.Add(MenuCreator.CreateContextMenuItem(CheckVisibility() ? "Hide" : "Show",
            ToggleVisibility,
            CheckVisibilityValidation));

         //Add feature behaviours  context menu
         l_data.Manager.ContextMenuRequest(l_data, p_menuItems);
      }

      public void DestroyEntity(SceneEntity p_entity)
      {
         DestroyEntity(new SceneEntity[] {p_entity});
      }

      public void DestroyEntity(SceneEntity[] p_entities)
      {
         if (p_entities != null)
         {
            // Begin transaction on each domain
            HashSet<IEntityManager> l_entityManagers = new HashSet<IEntityManager>();

            // for each entity destroy itself
            foreach (SceneEntity l_entity in p_entities.ToList())
            {
               // Player, environment and scenario entities are never destroyed through this path,
               // even when they are selected.
               if (l_entity.EntityType != EntityType.PLAYER &&
                   l_entity.EntityType != EntityType.ENVIRONMENT &&
                   l_entity.EntityType != EntityType.SCENARIO)
               {
                  // Destroy receives the shared set, and only managers in it get EndOperation
                  // below; being a HashSet, each manager is ended a single time even when several
                  // entities share it.
                  l_entity.Destroy(l_entityManagers);
               }
            }

            // End transaction on each domain
            foreach (IEntityManager l_manager in l_entityManagers)
            {
               l_manager.EndOperation();
            }
         }
      }

      /// <summary>
      /// Does nothing outside DESIGN and REPORTING modes, so removal requested from the tree view
      /// or the context menu is ignored in other modes.
      /// </summary>
      public void DestroySelection()
      {
         if (m_application.CurrentMode == XRApplicationMode.DESIGN || m_application.CurrentMode == XRApplicationMode.REPORTING)
         {
            DestroyEntity(m_selection.Entities.ToArray());
         }
      }

      private bool CheckVisibility()
      {
         return m_selection.Entities.All(p_data => p_data.IsVisible);
      }

      private bool CheckVisibilityValidation()
      {
         // Enabled when every selected entity's parent is visible, or when every selected entity
         // sits directly under the root; with an empty selection both All calls return true.
         return m_selection.Entities.All(p_data => p_data.Parent.IsVisible) || m_selection.Entities.All(p_data => p_data.Parent == m_root);
      }

      private void ToggleVisibility()
      {
         // The target state is the opposite of "all visible". Example: three entities selected and
         // one hidden makes CheckVisibility false, so all three get SetVisibility(true).
         bool l_visibility = !CheckVisibility();
         foreach (SceneEntity l_entity in m_selection.Entities)
         {
            l_entity.SetVisibility(l_visibility);
         }
      }

      public void OnItemDataBinding(object p_sender, TreeViewBinding p_args)
      {
         SceneEntity l_entity = p_args.Item as SceneEntity;
         if (l_entity == null)
         {
            return;
         }

         // While a filter is active the tree lists filtered entities flat (see RootData), so no
         // row reports children.
         p_args.HasChildren = !m_filter.IsActive && l_entity.HasChildren;
         p_args.CanDrag = l_entity.HierarchyConfiguration.canDrag;
         // Inline renaming is turned off for every entity row.
         p_args.CanEdit = false;
         OnDataBound(l_entity, p_args.ItemDelegate);
      }

      /// <summary>
      /// Ignores which items the tree is removing and destroys the current selection instead, under
      /// the same mode check.
      /// </summary>
      public void OnItemsRemoving(object p_sender, Battlehub.UIControls.ItemsCancelArgs p_args)
      {
         DestroySelection();
      }

      private void OnModelUpdated()
      {
          ModelUpdated?.Invoke();
      }
      
      private void OnDataBound(SceneEntity p_entity, IItemDelegate p_itemDelegate)
      {
         DataBound?.Invoke(p_entity, p_itemDelegate);
      }
      
      private void OnDataRefreshed(IEnumerable<SceneEntity> p_entities)
      {
          DataRefreshed?.Invoke(p_entities);
      }

      public void OnEndDataDeserialization(IEnumerable<SceneEntity> p_entities)
      {
         // Recomputes physicalized icons from the root down, passing whether the root has a
         // rigidbody in its parents, before listeners are told deserialization ended.
         m_managers.CheckEntityPhysicalizedIcon(m_root, m_root.HasRigidbodyInParents(), true);
         EndDataDeserialization?.Invoke(p_entities);
      }

      private void OnEntitiesCreated(IEnumerable<Entity> p_entities)
      {
         EntitiesCreated?.Invoke(p_entities);
      }

      private void OnDataSwitched(SceneEntity p_oldEntity, SceneEntity p_newEntity)
      {
         DataSwitched?.Invoke(p_oldEntity , p_newEntity);
      }

      protected virtual void OnEntityTypeChanged(IEnumerable<Entity> p_entities)
      {
         EntityTypeChanged?.Invoke(p_entities);
      }

      private void OnDataUpdated(Entity p_entity)
      {
         DataUpdated?.Invoke(p_entity);
      }
      
      private void OnNameChanged(string p_name)
      {
         NameChanged?.Invoke(p_name);
      }
      
      protected virtual void OnVisibilityChanged(IEnumerable<SceneEntity> p_entities)
      {
         VisibilityChanged?.Invoke(p_entities);
      }
   }
}
