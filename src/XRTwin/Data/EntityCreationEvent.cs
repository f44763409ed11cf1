/*
 * Collects the entities of one creation operation in three lists, all created empty so callers can
 * add to them directly, plus an AdditionMode flag that starts false.
 */
namespace XRTwin.Data
{
    using System.Collections.Generic;

    public class EntityCreationEvent : IEntityEvent
    {
        public List<SceneEntity> Entities { get; }

        public List<SceneEntity> Selected { get; }

        public List<SceneEntity> Attached { get; }

        public bool AdditionMode { get; set; }

        public EntityCreationEvent()
        {
            Entities = new List<SceneEntity>();
            Selected = new List<SceneEntity>();
            Attached = new List<SceneEntity>();
            AdditionMode = false;
        }
    }
}
