using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Tells the Studio managers when the scene's collision engine changes (the environment's
    /// mesh colliders are switched off when there is none).
    /// </summary>
    public class PhysicsEngineSettings : MonoBehaviour
    {
        public delegate void PhysicsEngineChangedHandler();
        public event PhysicsEngineChangedHandler PhysicsEngineChanged;

        private XdeScene xdeScene;
        private xde_types.core.collision_solver engine;

        private void Awake()
        {
            xdeScene = FindObjectOfType<XdeScene>();
            if (xdeScene != null)
                engine = xdeScene.engine;
        }

        private void Update()
        {
            if (xdeScene != null && xdeScene.engine != engine)
            {
                engine = xdeScene.engine;
                PhysicsEngineChanged?.Invoke();
            }
        }
    }
}
