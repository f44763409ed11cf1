using System;
using System.Collections.Generic;
using UnityEngine;
using Xde = RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Check if an unwanted contact occured and launch another step, and then go back if necessary.
    /// </summary>
    /// @cond
    [AddComponentMenu("XDE/Assembly/Xde Asb Fail And Retry")]
    public class XdeAsbFailAndRetry : MonoBehaviour
    {
        /// <summary>
        /// Manipulated parts to check in collision
        /// </summary>
        [Tooltip("Manipulated parts to check in collision")]
        public XdeAsbPart[] manipulatedParts;

        /// <summary>
        /// Bodies to check in collision.
        /// </summary>
        [Tooltip("Bodies to check in collision.")]
        public Xde.XdeRigidBody[] doNotTouchBodies;

        /// <summary>
        /// The scenario to check completion
        /// </summary>
        [Tooltip("The scenario to check completion")]
        public XdeAsbScenario scenario;

        /// <summary>
        /// Go to this step if failed, i.e. in collision
        /// </summary>
        [Tooltip("Go to this step if failed, i.e. in collision")]
        public XdeAsbStep retryStep;

        /// <summary>
        /// Do not go to this step if this scenario was completed
        /// </summary>
        [Tooltip("Do not go to this step if this scenario was completed")]
        public XdeAsbStep successStep;

        /// <summary>
        /// If set, both hands release their parts before going back to the retry step.
        /// </summary>
        [Tooltip("operator's hands")]
        public XdeAsbOperatorHands operatorHands;

        /// <summary>
        /// (optional) Color markers where collision occured
        /// </summary>
        [Tooltip("(optional) Color markers where collision occured")]
        public GameObject contactPointRef;
        /// <summary>
        /// Markers are parented to this object and destroyed on reset or whenever the simulation is
        /// not running.
        /// </summary>
        List<GameObject> contactPointInstances;

        /// <summary>
        /// Distance between two xde bodies to define if they are in collision
        /// </summary>
        [Tooltip("Distance between two xde bodies to define if they are in collision")]
        public float tolerance = 0.01f;

        /// <summary>
        /// Maximum authorized number of retry steps for the current scenario
        /// </summary>
        [Tooltip("Maximum authorized number of retry steps for the current scenario")]
        public int nbMaxRetry = -1;

        /// <summary>
        /// Injected client config instance.
        /// </summary>
        [Zenject.Inject]
        private XdeNetwork.ClientConfig clientConfig;

        /// <summary>
        /// Injected scene manager instance.
        /// </summary>
        [Zenject.Inject]
        private Xde.XsmSceneManager sceneManager;

        /// <summary>
        /// One monitor per manipulated part and forbidden body pair, indexed i *
        /// doNotTouchBodies.Length + j.
        /// </summary>
        Xde.Collision.Monitoring.XdeContactsMonitor[] contactsMonitors;

        Xde.XdeScene scene;

        /// <summary>
        /// Previous number of manipulated parts
        /// </summary>
        private int nbManipulatedParts = 0;

        /// <summary>
        /// Previous number of not to be touched bodies
        /// </summary>
        private int nbDoNotTouchBodies = 0;

        /// <summary>
        /// Number of retry stepss done since the lest success
        /// </summary>
        private int retryCount = 0;

        /// Events

        /// <summary>
        /// Called when the retry step becomes active. Useful to disable controls and such
        /// </summary>
        public UnityEngine.Events.UnityEvent retry;

        /// Private methods

        void Awake()
        {
            // Resets cached monitors and markers when the application quits.
            Application.quitting += Quit;
        }

        // Start is called before the first frame update
        void Start()
        {
            scene = UnityEngine.GameObject.FindObjectOfType<RalmeTor.Core.XdeScene>();
            contactPointInstances = new List<GameObject>();
            CreateContactsMonitors();

            if (this.scenario != null)
            {
                this.scenario.deactivationEvent.AddListener(this.Reinitialise);
                // Monitors cleared by Reinitialise are rebuilt when the scenario runs again.
                this.scenario.activationEvent.AddListener(step => CreateContactsMonitors());
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Pause or Edit Mode
            if (scene != null && scene.SimulationState != RalmeTor.Core.SIMULATION_STATE.ACTIVE)
            {
                // Monitors are rebuilt while paused or editing when the array sizes changed, and
                // after a reset.
                CreateContactsMonitors();
                // Also resets retryCount, so pausing gives the operator a fresh count.
                DestroyContactPointInstances();
            }
            // A completed success step restores the full retry allowance.
            if (successStep != null && successStep.IsCompleted)
                retryCount = 0;
        }

        void OnDestroy()
        {
            Application.quitting -= Quit;
        }

        void CreateContactsMonitors()
        {
            // Runs only on the primary client, so contacts are detected and retries started in one
            // place.
            if (manipulatedParts != null && doNotTouchBodies != null
                && (manipulatedParts.Length != nbManipulatedParts || doNotTouchBodies.Length != nbDoNotTouchBodies)
                && clientConfig != null && clientConfig.isPrimary && manipulatedParts.Length != 0)
            {
                DestroyContactMonitors();
                // --> Create new monitors
                contactsMonitors = new Xde.Collision.Monitoring.XdeContactsMonitor[doNotTouchBodies.Length * manipulatedParts.Length];
                for (int i = 0; i < manipulatedParts.Length; i++)
                {
                    if (manipulatedParts[i] != null && manipulatedParts[i].RigidBody != null)
                    {
                        for (int j = 0; j < doNotTouchBodies.Length; j++)
                        {
                            // Example: with 3 forbidden bodies, part 1 and body 2 use slot 5.
                            // Slots of null parts stay null.
                            int k = i * doNotTouchBodies.Length + j;
                            contactsMonitors[k] = gameObject.AddComponent<Xde.Collision.Monitoring.XdeContactsMonitor>();
                            contactsMonitors[k].monitor = scene.GetComponent<Xde.Collision.Monitoring.XdeCollisionGroupsMonitor>();
                            contactsMonitors[k].mode = Xde.Collision.Monitoring.XdeContactsMonitor.MonitorMode.Body;
                            contactsMonitors[k].bodyA = manipulatedParts[i].RigidBody;
                            contactsMonitors[k].bodyB = doNotTouchBodies[j];
                            contactsMonitors[k].OnBodyCollision += new Xde.Collision.Monitoring.XdeContactsMonitor.BodyPairCollisionHandler(OnContact);
                        }
                    }
                }
                // Stored counts make the check above skip rebuilding until a list length changes.
                nbManipulatedParts = manipulatedParts.Length;
                nbDoNotTouchBodies = doNotTouchBodies.Length;
            }
        }

        void DestroyContactMonitors()
        {
            // --> Destroy Old Monitors
            if (contactsMonitors != null)
            {
                foreach (Xde.Collision.Monitoring.XdeContactsMonitor monitor in contactsMonitors)
                {
                    // Destroy is deferred during play; outside play DestroyImmediate is needed.
                    if (Application.isPlaying)
                        Destroy(monitor);
                    else
                        DestroyImmediate(monitor);
                }
            }
            // Monitors are destroyed on reset and the stored counts are cleared, so they are
            // rebuilt afterwards.
            contactsMonitors = null;
            nbManipulatedParts = 0;
            nbDoNotTouchBodies = 0;

        }

        void DestroyContactPointInstances()
        {
            foreach (GameObject instance in contactPointInstances)
            {
                Destroy(instance);
            }
            contactPointInstances.Clear();
            retryCount = 0;
        }

        /// <summary>
        /// The step argument is unused, which lets this be added directly as a deactivation
        /// listener.
        /// </summary>
        public void Reinitialise(XdeAsbStep scenario)
        {
            // Clear cache
            if (clientConfig != null && clientConfig.isPrimary)
                DestroyContactMonitors();
            DestroyContactPointInstances();
        }

        void Quit()
        {
            Reinitialise(null);
        }

        /// <summary>
        /// async void means the caller does not wait; exceptions are raised on the Unity context
        /// and not returned to it.
        /// </summary>
        public async void OnContact(xde_types.core.contact_bodypair p)
        {
            if (successStep == null || !successStep.IsCompleted)
            {
                // A non-positive nbMaxRetry (default -1) means retries are unlimited.
                if (nbMaxRetry > 0 && retryCount >= nbMaxRetry)
                    return;

                // Check the closest contact, i.e. min gap
                int minIndex = -1;
                // Chooses the deepest contact; an empty point list leaves minGap at
                // float.MaxValue, which skips the response.
                float minGap = float.MaxValue;
                for (int i = 0; i < p.points.Count; i++)
                    if (minGap > (float)p.points[i].gap)
                    {
                        minGap = (float)p.points[i].gap;
                        minIndex = i;
                    }

                if (minGap < tolerance && manipulatedParts[0] != null)
                {
                    // The scene lock covers the step change and marker creation; it is released
                    // even if an exception occurs.
                    await scene.AcquireLock();
                    try
                    {

                    if (retryStep != null && scenario != null)
                    {
                        if (operatorHands != null)
                            operatorHands.DetachBothHands();
                        // The scenario goes back to the retry step before the retry event fires.
                        await scenario.GoToPreviousStepAsync(retryStep);
                    }
                    if (retry != null)
                        retry.Invoke();

                    retryCount++;

                    // Get the closest contact point, stored in a body order : ContactPoint p_j is always expessed for body i only
                    Vector3 pos = p.points[minIndex].a_j;
                    GameObject go;
                    if (contactPointRef)
                    {
                        go = Instantiate(contactPointRef);
                        go.SetActive(true);
                    }
                    else
                    {
                        go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        // The fallback marker is a 2 cm red sphere.
                        go.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
                        Material red = new Material(Shader.Find("Standard"));
                        red.SetColor(("_Color"), Color.red);
                        go.GetComponent<MeshRenderer>().sharedMaterial = red;
                    }
                    go.transform.position = pos;
                    // The marker faces opposite to the contact normal.
                    go.transform.rotation = Quaternion.LookRotation(-p.points[minIndex].n_j);
                    go.transform.parent = transform;
                    contactPointInstances.Add(go);

                    // Get the body in collision
                    xde.client.core.Body body_j = sceneManager.Client.getComponent(p.body_j) as xde.client.core.Body;
                    sceneManager.GetBody(body_j).GetComponentsInChildren<Xde.XdeMeshCollider>();
                    }
                    finally
                    {
                    await scene.ReleaseLock();
                    }
                }
            }
        }
    }
    /// @endcond
}
