/*
 * Draws one sphere per actuated joint of the robot that a torque monitor reports on, then resizes
 * and recolours each sphere every frame by how close that joint's torque is to its limit.
 * Initialize finds the joint bodies, builds the spheres under a separate holder object, and fills
 * three parallel arrays (bodies, spheres, meshes) that share one index. Start and Update retry
 * Initialize until it succeeds, and Update then calls UpdateMeshes. OnDestroy removes the spheres
 * and the holder.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;

namespace RalmeTor.Studio
{

    /// <summary>
    /// Unity Component to update small spheres above the robot joints to represent
    /// the efforts applied by the robot.
    /// </summary>
    public class TorquesDisplayer : MonoBehaviour
    {
        /// <summary>
        /// Reduces the torque of the robot links by the given ratio for display purposes.
        /// </summary>
        [Range(0, 1)]
        public float reductionRatio = 0.5f;
        /// <summary>
        /// Sphere size in world units when a joint's torque equals reductionRatio times its maximum
        /// torque.
        /// </summary>
        public float sphereScale = 0.01f;
        
        /// <summary>
        /// Joint bodies in the same order as spheres, so spheres[i] follows bodies[i].
        /// </summary>
        [SerializeField, HideInInspector]
        private Core.XdeRigidBody[] bodies = new Core.XdeRigidBody[0];
        
        private Transform[] spheres = new Transform[0];

        /// <summary>
        /// The monitor that output the joint torques
        /// </summary>
        public XdeRobotTorqueMonitor monitor;

        /// <summary>
        /// Renderer of each sphere, at the same index as spheres.
        /// </summary>
        [SerializeField, HideInInspector]
        private MeshRenderer[] meshes;
        
        /// <summary>
        /// New scene root that owns every sphere. It is not parented under this component, so it
        /// has to be destroyed explicitly.
        /// </summary>
        private GameObject sphereHolder;
        
        /// <summary>
        /// Set only after Initialize succeeds; while it is false, Start and Update keep retrying.
        /// </summary>
        private bool initialized = false;
        private XdeRobot robot;
        
        public bool Initialize()
        {
            // Returns false without doing anything when the spheres are already built or there is
            // no monitor to read the robot from.
            if (initialized || monitor == null)
            {
                return false;
            }
            
            if (robot == null)
            {
                robot = monitor.Robot;
            }

            if (robot == null)
            {
                return false;
            }

            for (var i = 0; i < spheres.Length; i++)
            {
                if (spheres[i] != null)
                {
                    GameObject.Destroy(spheres[i].gameObject);
                }
            }

            if (sphereHolder != null)
            { 
                GameObject.Destroy(sphereHolder);
            }
            
            sphereHolder = new GameObject(name + "_sphereHolder");
        
            var sphereTransforms = new List<Transform>();
            var jointBodies = new List<Core.XdeRigidBody>();
            for (var index = 0; index < robot.robotBodies.Length; index++)
            {
                var child = robot.robotBodies[index].body;
                // Only bodies that carry an XdeUnitJoint get a sphere, so index i counts joints
                // rather than all robot bodies. UpdateMeshes relies on this order matching the
                // monitor's torque array and JointMaxTorques.
                if(child.GetComponent<Core.XdeUnitJoint>()!=null)
                {
                    jointBodies.Add(robot.robotBodies[index].body);
                    GameObject theSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    theSphere.name = child.name + "_tau";
                    theSphere.transform.parent = sphereHolder.transform;
                    theSphere.transform.position = child.transform.position;
                    theSphere.transform.localScale = 0.001f*Vector3.one;
                    var cc = theSphere.GetComponent<Collider>();
                    if (cc != null)
                    {
                        // Removes the primitive's collider so the marker does not interact with
                        // physics.
                        Destroy(cc);
                    }

                    sphereTransforms.Add(theSphere.transform);
                }
            }

            bodies = jointBodies.ToArray();
            spheres = sphereTransforms.ToArray();
            var meshList = new List<MeshRenderer>();
            // Every sphere was just created, so meshes ends up with the same length and order as
            // spheres.
            for (var i = 0; i < spheres.Length; i++)
            {
                if (spheres[i] != null)
                {
                    meshList.Add(spheres[i].GetComponentInChildren<MeshRenderer>());
                }
            }
            meshes = meshList.ToArray();

            initialized = true;

            return true;
        }

        private void Start()
        {
            if(!initialized)
            {
                if (!Initialize())
                {
                    return;
                }
            }
            
            var spheres = GetComponentsInChildren<SphereCollider>();
            if (spheres.Length != this.monitor.CurrentTorque.Length)
            {
                Debug.Log("Force initialization");
                for (int i = 0; i < spheres.Length; i++)
                {
                    DestroyImmediate(spheres[i]);
                }
                Initialize();
            }
        }

        private void Update()
        {
            if(!initialized)
            {
                if (!Initialize())
                {
                    return;
                }
            }
            
            UpdateMeshes();
        }
        
        public void UpdateMeshes()
        {
            for (int i = 0; i < spheres.Length; ++i)
            {
                if (spheres[i] == null)
                {
                    continue;
                }

                // f_x is the torque as a fraction of the displayed limit. With reductionRatio 0.5,
                // a maximum of 10 and a torque of -2.5, f_x = |-2.5 / 5| = 0.5. A zero maximum
                // gives 0, which hides the sphere.
                var f_x = robot.JointMaxTorques[i] != 0 ? Mathf.Abs((float)(monitor.CurrentTorque[i] / (reductionRatio*robot.JointMaxTorques[i]))) : 0;
                spheres[i].transform.position = bodies[i].transform.position;
                // Size grows linearly with f_x: sphereScale 0.01 with f_x 0.5 gives 0.005, and f_x
                // 1 gives the full sphereScale.
                spheres[i].transform.localScale = new Vector3(1, 1, 1) * sphereScale * f_x;
                // Blends from green at f_x 0 to red at f_x 1; f_x 0.5 mixes equal parts of each.
                var c =  ( 1- f_x) * Color.green + f_x * Color.red;
                if (meshes[i] != null)
                {
                    // Keeps the blended colour but fixes alpha at 0.5.
                    meshes[i].materials[0].color = new Color(c.r, c.g, c.b, 0.5f);
                }
            }
        }

        /// <summary>
        /// The holder lives outside this object's hierarchy, so the markers are destroyed here
        /// together with this component.
        /// </summary>
        private void OnDestroy()
        {
            for (int i = 0; i < spheres.Length; i++)
            {
                if (spheres[i] != null)
                {
                    GameObject.Destroy(spheres[i].gameObject);
                }
            }
            
            if(sphereHolder != null)
                GameObject.Destroy(sphereHolder);
        }
    }
}
