/*
 * Draws the joints of a multi-Kinect skeleton device as instanced spheres: one point list for the
 * fused body and one list for each unfused body. ResetTemplate builds one material per colour and
 * borrows a sphere mesh. Update turns the point lists into TRS matrices and draws them every
 * frame, picking a material for each unfused body by its index. The point lists are public and
 * hidden from the inspector, and nothing in this class fills them. The behaviour registers with
 * its component through injection, only when the object is enabled in the hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RalmeTor.Core;
using Zenject;

namespace RalmeTor.Human.Monitoring
{
    [AddComponentMenu("XDE/Human/Multi Kinect Skeleton Device Monitor")]
    [RequireComponent(typeof(XdeMultiKinectSkeletonDevice))]
    public class XdeMultiKinectSkeletonDeviceMonitor : XdeBehaviour
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCMultiKinectSkeletonDeviceMonitor m_component;

        /// <summary>
        /// Reset fills this from the XdeMultiKinectSkeletonDevice that RequireComponent places on
        /// the same GameObject.
        /// </summary>
        public XdeMultiKinectSkeletonDevice device;

        /// <summary>
        /// Sphere positions for the fused body; Update reads the list fresh each frame.
        /// </summary>
        [HideInInspector]
        public List<Vector3> fused_body = new List<Vector3>();
        /// <summary>
        /// One point list per unfused body; body k is drawn with unfusedMaterials[k] when that
        /// entry exists.
        /// </summary>
        [HideInInspector]
        public List<List<Vector3>> unfused_bodies = new List<List<Vector3>>();

        public int bodyId;
        public Material fusedMaterial;
        public Color fusedColor = Color.white;
        /// <summary>
        /// Six default colours, so ResetTemplate makes six unfused materials unless more are added.
        /// </summary>
        public List<Color> unfusedColors = new List<Color>(new Color[] 
        {
            Color.red,
            Color.green,
            Color.blue,
            Color.yellow,
            Color.cyan,
            Color.black
        });

        public bool showFusedBody = true;
        public bool showUnfusedBodies = true;
        public List<Material> unfusedMaterials = new List<Material>();

        /// <summary>
        /// Uniform scale applied to the unit primitive sphere, so the default 0.05 draws spheres
        /// 0.05 units across.
        /// </summary>
        public float pointScale = 0.05f;

        /// <summary>
        /// Stays null until ResetTemplate runs, and Update draws nothing while it is null.
        /// </summary>
        private Mesh pointMesh;

        /// <summary>
        /// Reused every frame: cleared and refilled rather than reallocated.
        /// </summary>
        private List<Matrix4x4> fused_body_points = new List<Matrix4x4>();
        /// <summary>
        /// Grows to the largest number of unfused bodies seen and is never shrunk; the lists of
        /// bodies that have disappeared are simply left empty.
        /// </summary>
        private List<List<Matrix4x4>> unfused_body_points = new List<List<Matrix4x4>>();

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            // A disabled object is never handed to the component.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /**************** ACCESSORS ***************/
        public Component.UCMultiKinectSkeletonDeviceMonitor Component
        {
            get
            {
                return m_component;
            }
        }

        public override Core.Component.IUnityComponent UnityComponent
        {
            get
            {
                return m_component;
            }
        }

        void Reset()
        {
            if (device == null)
            {
                // A device assigned in the inspector is kept; only an empty field is filled.
                device = GetComponent<XdeMultiKinectSkeletonDevice>();
            }
            // Running this from Reset creates the materials when the component is reset in the
            // editor, not only at Start.
            ResetTemplate();
        }

        void ResetTemplate()
        {
            //Create Materials
            if (fusedMaterial == null)
            {
                var shaderAsset = Resources.Load("ContactArrowShader") as Shader;
                // If the shader is not found in Resources, fusedMaterial stays null.
                if (shaderAsset != null)
                {
                    fusedMaterial = new Material(shaderAsset);
                    fusedMaterial.SetColor("_Color", fusedColor);
                    // Graphics.DrawMeshInstanced needs a material with instancing enabled.
                    fusedMaterial.enableInstancing = true;
                }
            }
            // Pads unfusedMaterials with nulls up to the colour count, then creates only the
            // missing materials. Existing materials keep their colour even if unfusedColors
            // changes.
            for (int i = 0; i < unfusedColors.Count; i++)
            {
                if (i >= unfusedMaterials.Count)
                {
                    unfusedMaterials.Add(null);
                }
                if (unfusedMaterials[i] == null)
                {
                    var shaderAsset = Resources.Load("ContactArrowShader") as Shader;
                    if (shaderAsset != null)
                    {
                        unfusedMaterials[i] = new Material(shaderAsset);
                        unfusedMaterials[i].SetColor("_Color", unfusedColors[i]);
                        unfusedMaterials[i].enableInstancing = true;
                    }
                }
            }
            // The temporary primitive only supplies its shared sphere mesh and is destroyed at
            // once; pointMesh keeps the mesh reference.
            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pointMesh = sphere.GetComponent<MeshFilter>().sharedMesh;
            DestroyImmediate(sphere);
        }

        void Start()
        {
            ResetTemplate();
        }

        private void Update()
        {
            if (pointMesh == null)
            {
                return;
            }
            // Clearing first makes each frame draw only the current points instead of adding them
            // to the last frame's.
            fused_body_points.Clear();
            for (int i = 0; i < unfused_body_points.Count; i++)
            {
                unfused_body_points[i].Clear();
            }

            //Body points
            if (showFusedBody)
            {
                for (int p = 0; p < fused_body.Count; p++)
                {
                    // The rotation is identity because only position and uniform size matter for a
                    // sphere.
                    fused_body_points.Add(Matrix4x4.TRS(fused_body[p], Quaternion.identity, pointScale * Vector3.one));
                }
            }
            if (showUnfusedBodies)
            {
                for (int k = 0; k < unfused_bodies.Count; k++)
                {
                    //Create reference list if not defined
                    if (unfused_body_points.Count <= k)
                    {
                        unfused_body_points.Add(new List<Matrix4x4>());
                    }
                    for (int p = 0; p < unfused_bodies[k].Count; p++)
                    {
                        unfused_body_points[k].Add(Matrix4x4.TRS(unfused_bodies[k][p], Quaternion.identity, pointScale * Vector3.one));
                    }
                }
            }

            // When showFusedBody is false, the fused list is empty at this point.
            Graphics.DrawMeshInstanced(pointMesh, 0, fusedMaterial, fused_body_points);
            for (int i = 0; i < unfused_body_points.Count; i++)
            {
                // Example: with the six default materials, body index 6 has no material of its
                // own, so it takes the next branch and is drawn with unfusedMaterials[0].
                if (i < unfusedMaterials.Count)
                {
                    Graphics.DrawMeshInstanced(pointMesh, 0, unfusedMaterials[i], unfused_body_points[i]);
                }
                else if(unfusedMaterials.Count > 0)
                {
                    // With no unfused materials at all, unfused bodies are not drawn.
                    Graphics.DrawMeshInstanced(pointMesh, 0, unfusedMaterials[0], unfused_body_points[i]);
                }
            }
        }

        public void ShowOrHideBodies()
        {
            // Each flag is flipped on its own. If one is on and the other off, they swap rather
            // than both turning on.
            showFusedBody = !showFusedBody;
            showUnfusedBodies = !showUnfusedBodies;
        }
    }
}
