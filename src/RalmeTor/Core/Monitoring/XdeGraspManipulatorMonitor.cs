/*
 * Tints the renderers of every body listed by the sibling XdeGraspManipulator and draws small
 * instanced spheres at two sets of attach points each frame. Awake subscribes to the manipulator's
 * GraspBodiesChangedEvent, and Start builds the sphere mesh and material, gives both attach point
 * sets empty position lists and runs the recolor once. Each recolor restores the colors saved last
 * time, snapshots the current colors of the new grasp bodies into graspMeshes, whose entries line
 * up by index with manipulator.graspBodies, and then paints coupled bodies with coupledColor and
 * the rest with graspColor. The attach point positions are only read here.
 */
using System.Collections.Generic;

using UnityEngine;

namespace RalmeTor.Core.Monitoring
{

[RequireComponent(typeof(XdeGraspManipulator))]
[AddComponentMenu("XDE/Bodies/Xde Grasp Manipulator Monitor")]
public class XdeGraspManipulatorMonitor : XdeBehaviour
{
    // ********  UC component ********
    [Zenject.Inject]
    private RalmeTor.Core.Component.UCGraspManipulatorMonitor m_component;

    // Injection method to set by framework
    [Zenject.Inject]
    void Register(){
        // Registration happens once at injection and only while this component is active in the
        // hierarchy.
        if( EnabledInHierarchy(this)){
            m_component.RegisterBehaviour( this);
        }
    }

    // Public Access
    public RalmeTor.Core.Component.UCGraspManipulatorMonitor Component { get => m_component; }

    public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get => m_component; }

// ******** End UC management ********

    // Attach Points
    [HideInInspector]
    public xde_types.vector_displacementd  coupled_body_attach_points = new xde_types.vector_displacementd();
    [HideInInspector]
    public xde_types.vector_displacementd  grasp_body_attach_points = new xde_types.vector_displacementd();

    public bool showAttachPoints = true;
    public float pointScale = 0.02f;

    /// <summary>
    /// Per-frame instance matrices, cleared and refilled in Update so the lists are reused rather
    /// than reallocated.
    /// </summary>
    private List<Matrix4x4> cbAp = new List<Matrix4x4>();
    private List<Matrix4x4> gbAp = new List<Matrix4x4>();

    // Grasp Contact

    public bool showGraspBodies = true;
    public Color graspColor = Color.red;
    public Color coupledColor = Color.blue;
    public XdeGraspManipulator manipulator;
    public Material pointMaterial;

    private Mesh                pointMesh;

    private struct BodyMesh {
        public MeshRenderer         mesh;
        public List<Color>          colors;
    }

    private struct BodyMeshes {
        public List<BodyMesh>           meshes;
    }

    /// <summary>
    /// One entry per grasp body, in the order of manipulator.graspBodies when last saved; each
    /// holds the body's renderers and their original material colors by material index.
    /// </summary>
    private List<BodyMeshes> graspMeshes = new List<BodyMeshes>();

    void Reset() {
        if( manipulator == null) {
            manipulator = GetComponent<XdeGraspManipulator>();
        }
        ResetTemplate();
    }

    void ResetTemplate() {
        if( this.pointMaterial == null) {
            // Instancing is enabled on the material because Update draws it with
            // Graphics.DrawMeshInstanced; if the shader cannot be loaded, pointMaterial is left as
            // it was.
            Shader shader = Resources.Load( "ContactArrowShader") as Shader;
            if( shader != null) {
                this.pointMaterial = new Material( shader);
                pointMaterial.SetColor( "_Color", Color.red);
                pointMaterial.enableInstancing = true;
            }
        }

        // A temporary sphere is created only to borrow Unity's built-in sphere mesh; the shared
        // mesh outlives the destroyed GameObject.
        var go = GameObject.CreatePrimitive( PrimitiveType.Sphere);
        this.pointMesh = go.GetComponent<MeshFilter>().sharedMesh;
        GameObject.DestroyImmediate( go);
    }

    void Awake() {
        manipulator.GraspBodiesChangedEvent += GraspBodiesChangedEvent;
    }

    // Start is called before the first frame update
    void Start()
    {
        ResetTemplate();
        this.coupled_body_attach_points.positions = new XSMList<xde.unity.math.Displacementd>();
        this.grasp_body_attach_points.positions = new XSMList<xde.unity.math.Displacementd>();
        // Runs the recolor once so bodies already listed before the first change event are tinted.
        GraspBodiesChangedEvent();
    }

    // Update is called once per frame
    void Update() {
        if( !showAttachPoints || this.pointMesh == null)
            return;
        // update contact
        cbAp.Clear();
        gbAp.Clear();
        for( int i=0; i<coupled_body_attach_points.positions.Count; i++) {
            xde.unity.math.Displacement dp = coupled_body_attach_points.positions.Data[i];
            // Each point takes the attach displacement's position and rotation with a uniform
            // scale, so pointScale 0.02 turns Unity's unit-diameter sphere into one 0.02 units
            // across.
            cbAp.Add( Matrix4x4.TRS( dp.position, dp.rotation, pointScale*Vector3.one));
        }
        for( int i=0; i<grasp_body_attach_points.positions.Count; i++) {
            xde.unity.math.Displacement dp = grasp_body_attach_points.positions.Data[i];
            gbAp.Add( Matrix4x4.TRS( dp.position, dp.rotation, pointScale*Vector3.one));
        }
        // Both sets are drawn with the same material, so coupled and grasp attach points look
        // alike.
        Graphics.DrawMeshInstanced( pointMesh, 0, pointMaterial, cbAp);
        Graphics.DrawMeshInstanced( pointMesh, 0, pointMaterial, gbAp);
    }

    void GraspBodiesChangedEvent() {
        if( showGraspBodies) {
            // Restoring before saving matters: otherwise the snapshot would capture the highlight
            // colors and the original ones would be lost.
            RestoreMeshColors();
            SaveMeshColors();
            SetMeshColors();
        }
    }

    void SaveMeshColors() {
        graspMeshes.Clear();
        // Populate ref colors
        for( int gi = 0; gi<manipulator.graspBodies.Count; ++gi) {
            var body = manipulator.graspBodies[gi];
            var meshes = body.GetComponentsInChildren<MeshRenderer>();
            BodyMeshes bmeshes = new BodyMeshes {
                meshes = new List<BodyMesh>()
            };
            for( int i = 0; i<meshes.Length; i++) {
                BodyMesh bm = new BodyMesh {
                    mesh = meshes[i],
                    colors = new List<Color>()
                };
                if( bm.mesh != null) {
                    // Reading MeshRenderer.materials gives this renderer its own material
                    // instances, so the tint changes only this renderer and not the shared asset.
                    for( int mi = 0; mi <bm.mesh.materials.Length; mi++) {
                        if( bm.mesh.materials[mi] != null) {
                            bm.colors.Add( bm.mesh.materials[mi].color);
                        } else {
                            // A black placeholder keeps colors[mi] aligned with material index mi
                            // when a slot is empty.
                            bm.colors.Add( Color.black);
                        }
                    }
                }
                bmeshes.meshes.Add( bm);
            }
            graspMeshes.Add( bmeshes);
        }

    }

    void SetMeshColors() {
        var coupledBodies = manipulator.coupledGraspBodies;
        for( int gi = 0; gi<graspMeshes.Count; ++gi) {
            if( graspMeshes[gi].meshes != null) {
                // graspMeshes[gi] is matched to manipulator.graspBodies[gi], which holds because
                // SaveMeshColors has just rebuilt the list from that same collection.
                Color col = coupledBodies.Contains(manipulator.graspBodies[gi]) ? this.coupledColor : this.graspColor;
                for( int i = 0; i<graspMeshes[gi].meshes.Count; i++) {
                    if( graspMeshes[gi].meshes[i].mesh != null) {
                        for( int mi = 0; mi <graspMeshes[gi].meshes[i].mesh.materials.Length; mi++) {
                            if( graspMeshes[gi].meshes[i].mesh.materials[mi] != null) {
                                graspMeshes[gi].meshes[i].mesh.materials[mi].color = col;
                            }
                        }
                    }
                }
            }
        }
    }


    void RestoreMeshColors() {
        for( int gi=0; gi<graspMeshes.Count; gi++) {
            if( graspMeshes[gi].meshes != null) {
                for( int i = 0; i<graspMeshes[gi].meshes.Count; i++) {
                    if( graspMeshes[gi].meshes[i].mesh != null) {
                        for( int mi = 0; mi <graspMeshes[gi].meshes[i].mesh.materials.Length; mi++) {
                            if( graspMeshes[gi].meshes[i].mesh.materials[mi] != null) {
                                // Skips material slots that did not exist when colors were saved,
                                // since there is no original color for them.
                                if( mi < graspMeshes[gi].meshes[i].colors.Count) {
                                    graspMeshes[gi].meshes[i].mesh.materials[mi].color = graspMeshes[gi].meshes[i].colors[mi];
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

}
