/*
 * Completes the model with its save, load and tree-walking helpers. CreateSaveSceneTask and
 * CreateLoadSceneTask build the serializer tasks, and FinalizeLoad takes a finished
 * DeserializerTask and turns its entities into a live scene. It attaches and maps the entities,
 * calls ProvideScenePart for each with the manager for its type, configures every scene part, ends
 * the task's manager operations and then announces the end of deserialization. ProvideScenePart
 * reads and rewrites the static SceneSerializer.oldUidToNewGO map, which ties saved scene-part ids
 * to the GameObjects of the current load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;
using GARTATRO.Utility;
using UnityEngine;
using RalmeTor.Studio;

namespace XRTwin.Data
{
   public partial class XREntityModel : IItemModel<SceneEntity>, ICommandHandler
   {
      /// <summary>
      /// The root is a bare SceneEntity with no scene part; SetEntitySource binds one to it later.
      /// </summary>
      private SceneEntity CreateRootEntity()
      {
         return new SceneEntity();
      }
      
      /// <summary>
      /// Menu building is left to the item's own manager, so p_item.Manager must be set.
      /// </summary>
      public List<IMenuItem> ContextMenuOption(SceneEntity p_item, Feature p_currentFeature)
      {
         return p_item.Manager.ContextMenuOption(p_item, p_currentFeature);
      }
      
      /// <summary>
      /// Opens exactly one creation operation on every manager, unlike ParseObject, which opens one
      /// for each entity it creates.
      /// </summary>
      private void BeginEntityCreation()
      {
         foreach (IEntityManager l_entityManager in m_managers)
         {
            l_entityManager.BeginOperation(EntityOperation.CREATION);
         }
      }

      /// <summary>
      /// The given sequence is walked as it is, so a manager listed twice is cancelled twice,
      /// matching the one-begin-per-entity lists that ParseObject builds.
      /// </summary>
      private void CancelEntityOperation(IEnumerable<IEntityManager> p_entityManagers)
      {
         foreach (IEntityManager l_entityManager in p_entityManagers)
         {
            l_entityManager.CancelOperation();
         }
      }

      /// <summary>
      /// Like cancelling, each listed occurrence gets its own EndOperation call, so duplicates in
      /// the list are ended once per occurrence.
      /// </summary>
      private void EndEntityOperation(IEnumerable<IEntityManager> p_entityManagers)
      {
         foreach (IEntityManager l_entityManager in p_entityManagers)
         {
            l_entityManager.EndOperation();
         }
      }
      
      public void RestoreEntityType(IEnumerable<SceneEntity> p_entities)
      {
         // Each entity goes to one manager: combined and appearance both go when an entity has
         // both features, and primitives have neither.
         IEnumerable<SceneEntity> l_combinedEntities = p_entities.Where(p_entity => p_entity.HasFeature(Feature.COMBINED));
         IEnumerable<SceneEntity> l_appearanceEntities = p_entities.Where(p_entity => p_entity.HasFeature(Feature.APPEARANCE));
         IEnumerable<SceneEntity> l_primitiveEntities = p_entities.Where(p_entity => !p_entity.HasFeature(Feature.APPEARANCE) && !p_entity.HasFeature(Feature.COMBINED));
         
         // The three queries are deferred LINQ, so each entity's features are read only when the
         // manager enumerates its query, not when the query is declared.
         m_managers.Models.ChangeEntityType(l_appearanceEntities);
         m_managers.Nodes.ChangeEntityType(l_primitiveEntities);
         m_managers.Groups.ChangeEntityType(l_combinedEntities);
      }
      
      public IUnityTask CreateSaveSceneTask(string p_destination)
      {
         string l_appVersion = Application.version;
         // Only the first three number groups of the version are used, for example "2.4.17b" gives
         // 2.4.17. Without a match, 0.0.0 is written and the error is logged.
         Match l_match = new Regex(@"([0-9]*)\.([0-9]*)\.([0-9]*)").Matches(l_appVersion).FirstOrDefault();
         if (l_match == null)
         {
            Debug.LogError($"BinarySerializer::SerializeScene: Could not parse Application version.");
         }

         int l_major = l_match != null ? int.Parse(l_match.Groups[1].Value) : 0;
         int l_minor = l_match != null ? int.Parse(l_match.Groups[2].Value) : 0;
         int l_revision = l_match != null ? int.Parse(l_match.Groups[3].Value) : 0;

         // Only major, minor and revision are given, so the Version has no build component.
         Version l_appVersionParsed = new Version(l_major, l_minor, l_revision);
         // The whole tree under the root is handed to the serializer together with the parsed
         // version.
         return new SerializerTask(m_root, p_destination, l_appVersionParsed);
      }

      public IUnityTask CreateLoadSceneTask(string p_path)
      {
         // The task gets the model itself; FinalizeLoad later reads its DeserializedEntities and
         // Managers.
         return new DeserializerTask(this, p_path);
      }

      public bool FinalizeLoad(DeserializerTask p_deserializerTask)
      {
         try
         {
            List<SceneEntity> l_entities = p_deserializerTask.DeserializedEntities;
            // Entities are attached and mapped before scene parts are provided. Configuration runs
            // only after every scene part exists.
            AttachEntities(l_entities);
            foreach (SceneEntity l_deserializedEntity in l_entities)
            {
               // The manager is looked up by entity type, so the type-specific creators and
               // providers are used for each entity.
               ProvideScenePart(l_deserializedEntity, Managers.Managers[l_deserializedEntity.EntityType]);
            }

            //Order is important !
            //Since we have corrected errors in ProvideScenePart, we can now configure our ScenePart
            foreach (SceneEntity l_deserializedEntity in l_entities)
            {
               l_deserializedEntity.ConfigureScenePart();
            }
            
            // The operations held by the task's managers are ended only after every scene part is
            // configured, and before listeners hear that the load has ended.
            foreach (IEntityManager l_entityManager in p_deserializerTask.Managers)
            {
               l_entityManager.EndOperation();
            }

            OnEndDataDeserialization(l_entities);
         }
         catch (Exception e)
         {
            // On failure, every root child is removed and false is returned.
            foreach (Entity l_child in m_root.Children)
            {
               m_root.RemoveChild(l_child, true);
            }
            
            Debug.LogError(e);
            return false;
         }

         return true;
      }

      public void Invalidate()
      {
         // Lets outside code force a model refresh without any entity change.
         OnModelUpdated();
      }
      
      /// <summary>
      /// Works like AddChildrenEntities, with the identity's isSelfVisible flag as the condition,
      /// so a hidden child prunes its whole subtree; the identity behaviour is assumed to exist.
      /// </summary>
      private void AddVisibleChildrenEntities(Entity p_rootEntity, List<Entity> p_result)
      {
         foreach (Entity l_child in p_rootEntity.Children)
         {
            l_child.TryGetBehaviour<IdentityBehaviour>(Feature.IDENTITY, out var l_identity);
            if (l_identity.isSelfVisible)
            {
               p_result.Add(l_child);
               AddVisibleChildrenEntities(l_child, p_result);
            }
         }
      }

      /// <summary>
      /// The result is depth-first preorder, with each parent before its descendants and siblings
      /// in Children order; for root children A{A1, A2} and C, all matching, the result is A, A1,
      /// A2, C.
      /// </summary>
      private void AddChildrenEntities(Entity p_rootEntity, Func<Entity, bool> p_condition, List<Entity> p_result)
      {
         foreach (Entity l_child in p_rootEntity.Children)
         {
            if (p_condition(l_child))
            {
               p_result.Add(l_child);
               AddChildrenEntities(l_child, p_condition, p_result);
            }
         }
      }
      
      /// <summary>
      /// Gets a GameObject for a deserialized entity by type: a player's is built by the manager's
      /// creator, an environment's is left to the manager's provider, a camera's or media entity's
      /// loaded object is destroyed and rebuilt, and any other type reuses the loaded object.
      /// </summary>
      public static void ProvideScenePart(SceneEntity p_entity, IEntityManager p_manager)
      {
         p_entity.TryGetBehaviour(Feature.IDENTITY, out IdentityBehaviour l_identityBehaviour);
         // Looks up the GameObject created for the saved scene-part id during this load; null when
         // none was recorded.
         GameObject l_oldObject = SceneSerializer.oldUidToNewGO.ContainsKey(l_identityBehaviour.scenePart) ? SceneSerializer.oldUidToNewGO[l_identityBehaviour.scenePart] : null;
         GameObject l_gameObject;

         switch (p_entity.EntityType)
         {
            case EntityType.PLAYER:
               // ERGO is added before the creator runs, so the created player already carries the
               // feature when its rule names a body tracker.
               if ((p_entity as PlayerEntity).PlayerInfo.playerRule.BodyTracker != PlayerDevice.BodyTracker.NONE)
               {
                  p_entity.AddFeature(Feature.ERGO);
               }
               
               l_gameObject = p_manager.ScenePartCreator?.Invoke(p_entity);
               // The new player object takes the loaded name, as the other rebuilt objects do; the
               // creator gives none while the simulation runs or the player spawns over the network.
               if (l_gameObject != null) l_gameObject.name = p_entity.Name;
               p_entity.AttachScenePart(l_gameObject);
               break;
            case EntityType.ENVIRONMENT:
               // Nothing is attached here; with no provider set, the environment entity stays
               // without a scene part.
               p_manager.ScenePartProvider?.Invoke(p_entity);
               break;
            case EntityType.VIRTUAL_CAMERA:
               // A null object means the saved scene-part id had no entry in the load map.
               if (l_oldObject == null)
               {
                  // should never happen
                  p_entity.AttachScenePart(null);
                  break;
               }
               // The loaded placeholder is destroyed and replaced by a freshly built player
               // object.
               UnityEngine.Object.Destroy(l_oldObject);
               // The manager must be a VirtualCameraEntityManager; any other type gives null from
               // the cast, and the call fails.
               l_gameObject = (p_manager as VirtualCameraEntityManager).CreateVirtualCamera();
               l_gameObject.name = p_entity.Name;
               // As for the media types, the map now points to the new object, so later lookups of
               // this id find it rather than the destroyed one.
               SceneSerializer.oldUidToNewGO[l_identityBehaviour.scenePart] = l_gameObject;
               p_entity.AttachScenePart(l_gameObject);
               break;
            case EntityType.IMAGE:
               if (l_oldObject == null)
               {
                  // should never happen
                  p_entity.AttachScenePart(null);
                  break;
               }
               UnityEngine.Object.Destroy(l_oldObject);
               p_entity.TryGetBehaviour(Feature.MEDIA, out MediaBehaviour l_imagebehaviour);
               // The media path stored in the entity's MEDIA behaviour rebuilds the player, so the
               // rebuilt image shows the saved file.
               l_gameObject = (p_manager as ImageEntityManager).CreateImagePlayer(l_imagebehaviour.path);
               l_gameObject.name = p_entity.Name;
               // The map is updated so later lookups of this id find the replacement object.
               SceneSerializer.oldUidToNewGO[l_identityBehaviour.scenePart] = l_gameObject;
               p_entity.AttachScenePart(l_gameObject);
               break;
            case EntityType.SOUND:
               if (l_oldObject == null)
               {
                  // should never happen
                  p_entity.AttachScenePart(null);
                  break;
               }
               UnityEngine.Object.Destroy(l_oldObject);
               p_entity.TryGetBehaviour(Feature.MEDIA, out MediaBehaviour l_soundBehaviour);
               l_gameObject = (p_manager as AudioEntityManager).CreateAudioPlayer(l_soundBehaviour.path);
               l_gameObject.name = p_entity.Name;
               SceneSerializer.oldUidToNewGO[l_identityBehaviour.scenePart] = l_gameObject;
               p_entity.AttachScenePart(l_gameObject);
               break;
            case EntityType.VIDEO:
               if (l_oldObject == null)
               {
                  // should never happen
                  p_entity.AttachScenePart(null);
                  break;
               }
               UnityEngine.Object.Destroy(l_oldObject);
               p_entity.TryGetBehaviour(Feature.MEDIA, out MediaBehaviour l_videoBehaviour);
               l_gameObject = (p_manager as VideoEntityManager).CreateVideoPlayer(l_videoBehaviour.path);
               l_gameObject.name = p_entity.Name;
               SceneSerializer.oldUidToNewGO[l_identityBehaviour.scenePart] = l_gameObject;
               p_entity.AttachScenePart(l_gameObject);
               break;
            default:
               // The loaded object is attached as is, and is null when the id was not in the map.
               p_entity.AttachScenePart(l_oldObject);
               break;
         }
      }
   }
}
