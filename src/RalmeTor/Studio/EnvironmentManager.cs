/*
 * Keeps one environment, picked by index from a list of prefabs, under the object manager's scene
 * root. SwitchEnvironmentType either instantiates a template, tags it and gives its rigid bodies
 * the configured collision group and contact material, or puts an empty placeholder in its place.
 * In both cases an EnvironmentSingleton component records the chosen index, and GetEnvironmentType
 * reads it back. When loading at start is enabled, imported settings and the deletion of all
 * targets reload the start environment. A physics engine change turns the environment's mesh
 * colliders on or off.
 */
using System.Collections.Generic;
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace RalmeTor.Studio
{
    public class EnvironmentManager : MonoBehaviour
    {
        /// <summary>
        /// Raised through CallEnvironmentChanged, which EnvironmentSingleton calls when a marker
        /// wakes or its TemplateId is set.
        /// </summary>
        public delegate void EnvironmentChangedHandler();
        public event EnvironmentChangedHandler EnvironmentChanged;

        private ObjectManager objectManager;
        private PhysicsEngineSettings physicsEngine;
        private ApplicationSettings applicationSettings;

        public List<GameObject> environmentTemplates = new List<GameObject>();

        [HideInInspector]
        [System.Obsolete("Use collisionGroup instead.")]
        public XdeLayersTag interactionLayer;

        /// <summary>
        /// ConfigureEnvironment applies this and xdeContactMaterial to each active XdeRigidBody of
        /// a new template, replacing the prefab's groups.
        /// </summary>
        public XdeCollisionGroup collisionGroup;

        public XdeContactMaterial xdeContactMaterial;

        [HideInInspector]
        [System.Obsolete("Use xdeContactMaterial instead.")]
        public string contactMaterial = "objects_fixed";

        /// <summary>
        /// Both are overwritten from ApplicationSettings on every import; when the flag is false,
        /// imports and target deletion leave the current environment as it is.
        /// </summary>
        public bool loadEnvironmentAtStart = true;
        public int environmentStartId = 0;

        private void Awake()
        {
            objectManager = FindObjectOfType<ObjectManager>();
            physicsEngine = FindObjectOfType<PhysicsEngineSettings>();
            applicationSettings = FindObjectOfType<ApplicationSettings>();

            // The FindObjectOfType results are used without null checks, so all three must be in
            // the scene when this wakes; OnDestroy removes each subscription.
            physicsEngine.PhysicsEngineChanged += OnEngineChanged;
            applicationSettings.SettingsImported += OnSettingsImported;
            objectManager.AllTargetDeleted += RefreshEnvironment;
        }

        private void OnSettingsImported()
        {
            loadEnvironmentAtStart = ApplicationSettings.settings.envLoadAtStart;
            environmentStartId = ApplicationSettings.settings.envStartId;

            RefreshEnvironment();
        }

        private void RefreshEnvironment()
        {
            if (loadEnvironmentAtStart)
            {
                SwitchEnvironmentType(environmentStartId);
            }
        }

        private void OnDestroy()
        {
            physicsEngine.PhysicsEngineChanged -= OnEngineChanged;
            applicationSettings.SettingsImported -= OnSettingsImported;
            objectManager.AllTargetDeleted -= RefreshEnvironment;
        }

        public int GetEnvironmentType()
        {
            EnvironmentSingleton singleton = objectManager.sceneObjects.GetComponentInChildren<EnvironmentSingleton>();

            if (singleton != null)
            {
                return singleton.TemplateId;
            }
            else
            {
                return -1;
            }
        }

        public void CallEnvironmentChanged()
        {
            EnvironmentChanged?.Invoke();
        }

        public void SwitchEnvironmentType(int templateId)
        {
            int currentId = GetEnvironmentType();

            // Both a missing environment and the empty placeholder report -1, so asking for -1
            // when nothing exists returns here and creates no placeholder.
            if (templateId == currentId)
                return;

            if (templateId >= 0 && templateId < environmentTemplates.Count && environmentTemplates[templateId] != null)
            {
                GameObject newEnv = Instantiate(environmentTemplates[templateId]);
                // Parenting must come before AddComponent: the marker's Awake runs inside
                // AddComponent, searches the scene root and destroys the first of two markers,
                // which is the previous environment because the new child is appended last.
                newEnv.transform.parent = objectManager.sceneObjects.transform;
                newEnv.AddComponent<EnvironmentSingleton>().TemplateId = templateId;

                UpdateTags(newEnv);
                ConfigureEnvironment(newEnv);

                OnEngineChanged();
            }
            else
            {
                EnvironmentSingleton singleton = objectManager.sceneObjects.GetComponentInChildren<EnvironmentSingleton>();
                if (singleton != null)
                {
                    // Destroyed immediately rather than at frame end, so the new placeholder's
                    // marker is the only one found under the root.
                    DestroyImmediate(singleton.gameObject);
                }

                GameObject emptyEnv = new GameObject("EmptyEnvironment");
                emptyEnv.transform.parent = objectManager.sceneObjects.transform;
                emptyEnv.AddComponent<EnvironmentSingleton>().TemplateId = -1;

                CallEnvironmentChanged();
            }
        }

        private void UpdateTags(GameObject go)
        {
            // Recurses through every descendant, which gets the selection tag and both cullers,
            // each added only where it is missing.
            go.tag = objectManager.selectionFilterTag;

            if (go.GetComponent<AssemblyCuller>() == null)
            {
                go.AddComponent<AssemblyCuller>();
            }

            if (go.GetComponent<KinematicsCuller>() == null)
            {
                go.AddComponent<KinematicsCuller>();
            }

            foreach (Transform child in go.transform)
            {
                UpdateTags(child.gameObject);
            }
        }

        private void ConfigureEnvironment(GameObject envGO)
        {
            var colliders = envGO.GetComponentsInChildren<XdeRigidBody>();

            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].collisionGroups.Clear();
                colliders[i].collisionGroups.Add(collisionGroup);
                colliders[i].contactMaterial = xdeContactMaterial;
            }
        }

        private void OnEngineChanged()
        {
            EnvironmentSingleton singleton = objectManager.sceneObjects.GetComponentInChildren<EnvironmentSingleton>();
            if (singleton != null)
            {
                XdeScene scene = FindObjectOfType<XdeScene>();
                // Includes inactive colliders so they can be switched back on when an engine is
                // selected again; an engine value that no solver defines means none.
                foreach (XdeMeshCollider collider in singleton.GetComponentsInChildren<XdeMeshCollider>(true))
                {
                    collider.gameObject.SetActive(System.Enum.IsDefined(typeof(xde_types.core.collision_solver), scene.engine));
                }
            }
        }
    }
}
