/*
 * Marks the root of the current environment and stores its template index; waking or setting the
 * index notifies the EnvironmentManager.
 */
using UnityEngine;

namespace RalmeTor.Studio
{
    public class EnvironmentSingleton : MonoBehaviour
    {
        private ObjectManager objectManager;
        private EnvironmentManager envManager;

        private int templateId;
        public int TemplateId {
            get
            {
                return templateId;
            }
            set
            {
                templateId = value;

                // Looks the manager up again if Awake found none; if it is still absent, the
                // notification is skipped.
                if (envManager == null) envManager = FindObjectOfType<EnvironmentManager>();
                envManager?.CallEnvironmentChanged();
            }
        }

        private void Awake()
        {
            objectManager = FindObjectOfType<ObjectManager>();
            envManager = FindObjectOfType<EnvironmentManager>();
            if (objectManager == null || envManager == null)
                return;

            EnvironmentSingleton[] envs = objectManager.sceneObjects.GetComponentsInChildren<EnvironmentSingleton>();

            // When two or more markers exist, only the first one found in hierarchy order is
            // destroyed.
            if (envs.Length > 1)
            {
                DestroyImmediate(envs[0].gameObject);
            }            
            
            envManager.CallEnvironmentChanged();
        }
    }
}
