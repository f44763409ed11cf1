/*
 * Ten delegate signatures. Five pass a set of affected SceneEntity objects, one passes a creation
 * event, one a single entity, one a name, and one an entity with its old and new parent.
 * FeatureUpdatedHandler passes nothing.
 */
using System.Collections.Generic;

namespace XRTwin.Data
{
    // Events of the entity managers (IEntityManager), relayed by XRManager to the XREntityModel.
    public delegate void EntityCreationHandler(EntityCreationEvent p_event);
    public delegate void EntityDeletionHandler(IEnumerable<SceneEntity> p_entities);
    public delegate void EntityUpdateHandler(IEnumerable<SceneEntity> p_entities);
    public delegate void EntityGameObjectUpdateHandler(IEnumerable<SceneEntity> p_entities);
    public delegate void EntityTypeChangedHandler(IEnumerable<SceneEntity> p_entities);
    public delegate void EntityVisibilityChangedHandler(IEnumerable<SceneEntity> p_entities);
    public delegate void EntityUpdateDataHandler(SceneEntity p_entity);
    public delegate void EntityNameChangedHandler(string p_name);
    /// <summary>
    /// The parents are typed as Entity, not SceneEntity.
    /// </summary>
    public delegate void EntityParentChangedHandler(Entity p_entity, Entity p_oldParent, Entity p_newParent);
    public delegate void FeatureUpdatedHandler();
}
