/*
 * Draws three small spheres each frame at a position-based manipulator's target, desired and
 * device attach points. The attach point displacements are written from outside and only read
 * here. ResetTemplate prepares the sphere mesh and, when none is set, a red instancing material.
 * Update builds one matrix per point and issues an instanced draw for each.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;
using Zenject;

namespace RalmeTor.Core.Monitoring
{
    [RequireComponent(typeof(XdePositionBasedManipulator))]
    [AddComponentMenu("XDE/Bodies/Xde Position Based Manipulator Monitor")]
    public class XdePositionBasedManipulatorMonitor : XdeBehaviour
    {
        [Inject]
        private RalmeTor.Core.Component.UCPositionBasedManipulatorMonitor m_component;
        public RalmeTor.Core.Component.UCPositionBasedManipulatorMonitor Component { get { return m_component; } }

        [Inject]
        private void Register()
        {
            if(EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);
        }
        
        public XdePositionBasedManipulator manipulator;
        public Material pointMaterial;

        [HideInInspector]
        public Displacement target_attach_point = Displacement.identity;
        [HideInInspector]
        public Displacement desired_attach_point = Displacement.identity;
        [HideInInspector]
        public Displacement device_attach_point = Displacement.identity;
        //to avoid update lag, we keep those variables updated every frame

        public bool showAttachPoints = true;
        /// <summary>
        /// Uniform scale applied to the unit sphere, so 0.02 draws spheres 0.02 units across.
        /// </summary>
        public float pointScale = 0.02f;
        /// <summary>
        /// Single-element lists are reused across frames so that Update does not allocate new
        /// lists.
        /// </summary>
        List<Matrix4x4> target_attach_matrix = new List<Matrix4x4>();
        List<Matrix4x4> desired_attach_matrix = new List<Matrix4x4>();
        List<Matrix4x4> device_attach_matrix = new List<Matrix4x4>();
        private Mesh pointMesh;
        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        /// <summary>
        /// Runs in the editor when the component is added or reset, filling the manipulator from
        /// the same object.
        /// </summary>
        private void Reset()//default
        {
            if (manipulator == null)
                manipulator = GetComponent<XdePositionBasedManipulator>();
            ResetTemplate();
        }
        void ResetTemplate()
        {
            // If the shader resource is missing, pointMaterial stays null.
            if (pointMaterial == null)
            {
                var shader = Resources.Load("ContactArrowShader") as Shader;
                if (shader != null)
                {
                    pointMaterial = new Material(shader);
                    pointMaterial.SetColor("_Color", Color.red);
                    pointMaterial.enableInstancing = true;
                }
            }
            // A sphere primitive is created only to borrow its shared mesh and is destroyed at
            // once, so it never stays in the scene.
            var udo = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pointMesh = udo.GetComponent<MeshFilter>().sharedMesh;
            GameObject.DestroyImmediate(udo);
        }

        private void Start()//called once all properties are set in the inspector
        {
            // pointMesh is not serialized, so it must be rebuilt at runtime before Update can
            // draw.
            ResetTemplate();
        }

        private void Update()
        {
            // Nothing is drawn while hidden or before a mesh exists.
            if (!showAttachPoints || pointMesh == null) return;
            target_attach_matrix.Clear();
            desired_attach_matrix.Clear();
            device_attach_matrix.Clear();
            target_attach_matrix.Add(Matrix4x4.TRS(target_attach_point.position, target_attach_point.rotation, pointScale * Vector3.one));
            desired_attach_matrix.Add(Matrix4x4.TRS(desired_attach_point.position, desired_attach_point.rotation, pointScale* Vector3.one));
            device_attach_matrix.Add(Matrix4x4.TRS(device_attach_point.position, device_attach_point.rotation, pointScale* Vector3.one));
            UnityEngine.Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, target_attach_matrix);
            UnityEngine.Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, desired_attach_matrix);
            UnityEngine.Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, device_attach_matrix);
        }
    }
}
