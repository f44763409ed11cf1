/*
 * Tints the mesh renderers of each body watched by an XdeCollisionMonitor with a collision color
 * while that body has colliders, and restores their saved colors when it has none. Each frame it
 * also draws one small instanced sphere at every contact point. Start captures the renderers and
 * their colors in the order of monitor.bodies, and Update reads monitor.BodyColliders by the same
 * index, so both lists must line up. ResetTemplate supplies the point material and sphere mesh; it
 * runs on editor Reset and again at Start.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
#pragma warning disable 618
namespace RalmeTor.Core.Monitoring
{
#pragma warning restore 618 


    /// <summary>
    /// Display collision point and body in collision in the collision color
    /// </summary>
    [Obsolete("Deprecated: you should use XdeColliderViewer instead.")]
    [AddComponentMenu("")]
    public class XdeCollisionViewer : MonoBehaviour
    {


        /// <summary>
        /// One renderer array per entry of monitor.bodies, all children included; index i here must
        /// match index i of monitor.BodyColliders.
        /// </summary>
        List<MeshRenderer[]> bodyMeshes = new List<MeshRenderer[]>();
        /// <summary>
        /// Original material colors, parallel to bodyMeshes element by element, used to restore a
        /// body once its contacts end.
        /// </summary>
        List<List<Color>> bodyMeshesColor = new List<List<Color>>();

        /// <summary>
        /// The xde collisions monitor component that  this viewer is attach to.
        /// </summary>
        public XdeCollisionMonitor monitor;


        /// <summary>
        /// Colorize body in collision ?
        /// </summary>
        public bool showContactColor = true;

        /// <summary>
        /// Collision color of the body.
        /// </summary>
        public Color collisionColor = Color.red;
        /// <summary>
        /// The contact point shape material
        /// </summary>
        public Material pointMaterial;

        /// <summary>
        /// Show contact point in the solver frame ?
        /// </summary>
        public bool showContactPoints = true;

        /// <summary>
        /// Scale of the contact point shapes.
        /// </summary>
        public float pointScale = .02f;

        /// <summary>
        /// Rebuilt from scratch every frame, one matrix per contact point.
        /// </summary>
        List<Matrix4x4> contact_points_matrix = new List<Matrix4x4>();
        Mesh pointMesh;

        bool supportsInstancing = true;

        void Reset()
        {
            monitor = GetComponent<XdeCollisionMonitor>();
            ResetTemplate();
        }


        void ResetTemplate()
        {
            // A material is only created when none is assigned; if the shader resource is not
            // found, pointMaterial stays null.
            if (pointMaterial == null)
            {
                Shader defaultShader = Resources.Load("ContactArrowShader") as Shader;
                if (defaultShader != null)
                {
                    pointMaterial = new Material(defaultShader);
                    pointMaterial.SetColor("_Color", Color.yellow);
                    pointMaterial.enableInstancing = true;
                }
            }

            // Only the primitive's shared mesh is kept; the temporary GameObject is destroyed at
            // once so nothing is left in the scene.
            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            pointMesh = sphere.GetComponent<MeshFilter>().sharedMesh;
            DestroyImmediate(sphere);
        }

        void Start()
        {
            supportsInstancing = SystemInfo.supportsInstancing;

            //get MeshRenderer of Collided body
            bodyMeshes.Clear();
            bodyMeshesColor.Clear();

            for (int i = 0; i < monitor.bodies.Count; i++)
            {
                bodyMeshes.Add(monitor.bodies[i].GetComponentsInChildren<MeshRenderer>());
                bodyMeshesColor.Add(new List<Color>());
                for (int j = 0; j < bodyMeshes[i].Length; j++)
                {
                    // Reading Renderer.material gives each renderer its own material instance, and
                    // later color writes go to those instances.
                    bodyMeshesColor[i].Add((bodyMeshes[i][j]).material.color);
                }
            }
            // pointMesh is a private, unserialized field, so it is null at play time and must be
            // rebuilt here.
            ResetTemplate();
        }

        void Update()
        {
            //color
            if (showContactColor)
            {
                for (int i = 0; i < bodyMeshes.Count; i++)
                {
                    if (bodyMeshes[i] != null)
                    {
                        // Any collider at all counts as colliding; the color is rewritten every
                        // frame in either branch.
                        if (monitor.BodyColliders[i].colliders.Count > 0)//colliding
                        {
                            for (int j = 0; j < bodyMeshes[i].Length; j++)
                            {
                                bodyMeshes[i][j].material.color = collisionColor;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < bodyMeshes[i].Length; j++)
                            {
                                bodyMeshes[i][j].material.color = bodyMeshesColor[i][j];
                            }
                        }
                    }
                }
            }

            //points
            if (pointMesh == null || !supportsInstancing || !showContactPoints) return;

            contact_points_matrix.Clear();

            for (int i = 0; i < monitor.BodyColliders.Count; i++)
            {
                foreach (List<XdeCollisionMonitor.XdeBodyColliderData> colliders in monitor.BodyColliders[i].collidersData.Values)
                {
                    for (int j = 0; j < colliders.Count; j++)
                    {
                        // Identity rotation and a uniform scale; with pointScale 0.02 the
                        // unit-diameter sphere is drawn 0.02 units across at the contact point.
                        this.contact_points_matrix.Add(Matrix4x4.TRS(colliders[j].contactPoint, Quaternion.identity,
                            pointScale * Vector3.one));
                    }
                }
            }
            // A single instanced call on submesh 0 draws every collected point.
            Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, this.contact_points_matrix);

        }
    }
}
