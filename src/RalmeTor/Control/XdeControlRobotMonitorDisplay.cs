/*
 * Shows a robot monitor's quantities as scene indicators: manipulability and mass shapes, effort,
 * projected mass, kinetic energy, tool-frame velocity and a force polytope mesh. Every indicator
 * is optional. For each one that is set, Update switches it on or off each frame, places it at the
 * tool frame (or else at the body), orients and scales it from the monitor's values, and colours
 * it from the monitor's danger flags. The monitor is the only data source, and nothing updates
 * while it is null.
 */
using UnityEngine;
#pragma warning disable 0618

namespace RalmeTor.Control
{
    public class XdeControlRobotMonitorDisplay : MonoBehaviour {

        /// <summary>
        /// Supplies every value drawn here: eigen data, efforts, energies, velocity and polytope
        /// geometry.
        /// </summary>
        public XdeControlRobotMonitor monitor;

        /// <summary>
        /// Master switch; it is ANDed with each indicator's own flag, so both must be true for an
        /// indicator to show.
        /// </summary>
        public bool showDisplay;

        [HideInInspector]
        public MeshRenderer manipIndicator;
        [HideInInspector]
        public float manipScale = 1.0f;

        [HideInInspector]
        public MeshRenderer massIndicator;
        [HideInInspector]
        public float massScale = 0.01f;

        [HideInInspector]
        public MeshRenderer effortIndicator;
        /// <summary>
        /// Used both for the effort indicator's size and to scale the force polytope's vertices.
        /// </summary>
        [HideInInspector]
        public float effortScale = 0.01f;

        [HideInInspector]
        public MeshRenderer projectedMassIndicator;
        [HideInInspector]
        public float projectedMassScale = 0.01f;

        [HideInInspector]
        public MeshRenderer kineticEnergyIndicator;
        [HideInInspector]
        public float kineticEnergyScale = 0.01f;

        [HideInInspector]
        public MeshRenderer toolFrameVelocityIndicator;
        [HideInInspector]
        public float toolFrameVelocityScale = 1.0f;

        [HideInInspector]
        public MeshRenderer forcePolytopeIndicator;
        /// <summary>
        /// Looked up on the polytope indicator the first time it is used, then cached.
        /// </summary>
        MeshFilter forcePolytopeMesh;

        [HideInInspector]
        public bool manipDisplay = false;
        [HideInInspector]
        public bool massDisplay = false;
        [HideInInspector]
        public bool effortDisplay = false;
        [HideInInspector]
        public bool projectedMassDisplay = false;
        [HideInInspector]
        public bool kineticEnergyDisplay = false;
        [HideInInspector]
        public bool toolFrameVelocityDisplay = false;

        [HideInInspector]
        public Color32 manipColor    = new Color(1f, 1f, 0f, 0.5f);
        [HideInInspector]
        public Color32 manipSingularColor = new Color(1f, 0f, 0f, 0.5f);
        [HideInInspector]
        public Color32 massColor    = new Color(1f, 0f, 1f, 0.5f);
        [HideInInspector]
        public Color32 projectedMassColor    = new Color(1f, 0f, 1f, 0.5f);
        [HideInInspector]
        public Color32 effortSafetyColor    = new Color(0f, 0f, 1f, 0.5f);
        [HideInInspector]
        public Color32 effortDangerousColor = new Color(1f, 0f, 0f, 0.5f);
        [HideInInspector]
        public Color32 energySafetyColor    = new Color(0f, 1f, 0f, 0.5f);
        [HideInInspector]
        public Color32 energyDangerousColor = new Color(1f, 0f, 0f, 0.5f);
        [HideInInspector]
        public Color32 speedSafetyColor    = new Color(0f, 1f, 0f, 0.5f);
        [HideInInspector]
        public Color32 speedDangerousColor = new Color(1f, 0f, 0f, 0.5f);

        void Update()
        {
            if(monitor == null) {
                return;
            }
            // Tool frame first, then the body's transform, then null; Unity's object bool test
            // also treats destroyed objects as null.
            Transform frame = monitor.toolFrame ? monitor.toolFrame : monitor.body ? monitor.body.transform : null;

            //==========================================================================================
            // manipulating ellipsoid
            if(manipIndicator) {
                // Visibility is set every frame, so changes to the flags take effect at runtime;
                // positioning still runs while hidden.
                manipIndicator.gameObject.SetActive(showDisplay && manipDisplay);
                if(frame) {
                    manipIndicator.transform.position = frame.position;
                    // LookAt sets local z along the first eigenvector and local y along the second
                    // (both rotated into world), so the scale below gives z the first eigenvalue,
                    // y the second and x the third.
                    manipIndicator.transform.LookAt(frame.transform.position + frame.transform.rotation * monitor.manipulatibilityEigenVectors[0],
                                         frame.transform.rotation * monitor.manipulatibilityEigenVectors[1]);
                    manipIndicator.transform.localScale = new Vector3((float)monitor.manipulatibilityEigenValues[2],
                                                               (float)monitor.manipulatibilityEigenValues[1],
                                                               (float)monitor.manipulatibilityEigenValues[0])*manipScale;
                }
                // The colour is set even when there is no frame; red-tinted near a singularity.
                manipIndicator.material.color = monitor.isCloseToSingularity ? manipSingularColor : manipColor;
            }

            // mass ellipsoid
            if(massIndicator) {
                massIndicator.gameObject.SetActive(showDisplay && massDisplay);
                if(frame) {
                    massIndicator.transform.position = frame.position;
                    massIndicator.transform.LookAt(frame.transform.position + frame.transform.rotation * monitor.massEigenVectors[0],
                                         frame.transform.rotation * monitor.massEigenVectors[1]);
                    var s = new Vector3((float)monitor.massEigenValues[2],
                                                               (float)monitor.massEigenValues[1],
                                                               (float)monitor.massEigenValues[0])*massScale;
                    // A NaN in any mass eigenvalue keeps the previous scale instead of applying an
                    // invalid one.
                    if(!float.IsNaN(s.x) && !float.IsNaN(s.y) && !float.IsNaN(s.z)) {
                        massIndicator.transform.localScale = s;
                    }
                }
                massIndicator.material.color = massColor;
            }
	    
            // effort ellispoid
            if(effortIndicator) {
                effortIndicator.gameObject.SetActive(showDisplay && effortDisplay);
                if(frame) {
                    effortIndicator.transform.position = frame.position;
                    // Points the indicator along the effort, which is treated as being in frame
                    // coordinates; size is uniform, e.g. magnitude 50 times 0.01 gives 0.5.
                    effortIndicator.transform.LookAt(frame.transform.position + frame.transform.rotation * monitor.effectiveEffort);
                    effortIndicator.transform.localScale = monitor.effectiveEffort.magnitude * Vector3.one*effortScale;
                }
                effortIndicator.material.color = monitor.isEffortDangerous ? effortDangerousColor : effortSafetyColor;
            }

            // projected mass ellipsoid
            if(projectedMassIndicator) {
                projectedMassIndicator.gameObject.SetActive(showDisplay && projectedMassDisplay);
                // This indicator also needs a sensor frame, and it faces along the sensor's world
                // forward without the tool-frame rotation.
                if(frame && monitor.sensorFrame) {
                    projectedMassIndicator.transform.position = frame.position;
                    projectedMassIndicator.transform.LookAt(frame.transform.position + monitor.sensorFrame.forward);
                    var s = (float)monitor.effectiveMass * Vector3.one*projectedMassScale;
                    // Same NaN guard as the mass indicator; a NaN effective mass leaves the scale
                    // unchanged.
                    if(!float.IsNaN(s.x) && !float.IsNaN(s.y) && !float.IsNaN(s.z)) {
                        projectedMassIndicator.transform.localScale = s;
                    }
                }
                projectedMassIndicator.material.color = projectedMassColor;
            }

            // kinetic energy indicator
            if(kineticEnergyIndicator) {
                kineticEnergyIndicator.gameObject.SetActive(showDisplay && kineticEnergyDisplay);
                if(frame) {
                    kineticEnergyIndicator.transform.position = frame.position; 
                    // A uniform scale proportional to kinetic energy; there is no orientation
                    // because all axes are equal.
                    kineticEnergyIndicator.transform.localScale = (float)monitor.kineticEnergy * Vector3.one*kineticEnergyScale;
                }
                kineticEnergyIndicator.material.color = monitor.isEnergyDangerous ? energyDangerousColor : energySafetyColor;
            }

            // tool frame velocity indicator
            if(toolFrameVelocityIndicator) {
                toolFrameVelocityIndicator.gameObject.SetActive(showDisplay && toolFrameVelocityDisplay);
                if(frame) {
                    toolFrameVelocityIndicator.transform.position = frame.position; 
                    // The linear velocity is rotated by the frame, so it is read as being in
                    // tool-frame coordinates.
                    toolFrameVelocityIndicator.transform.LookAt(frame.transform.position + frame.transform.rotation * monitor.toolFrameVelocity.linearVelocity);
                    toolFrameVelocityIndicator.transform.localScale = monitor.toolFrameVelocity.linearVelocity.magnitude * Vector3.one*toolFrameVelocityScale;
                }
                toolFrameVelocityIndicator.material.color = monitor.isSpeedDangerous ? speedDangerousColor : speedSafetyColor;
            }

            // Effort Polytope Visualization
            if(forcePolytopeIndicator) {
                // Shares effortDisplay with the effort indicator, so the two toggle together.
                forcePolytopeIndicator.gameObject.SetActive(showDisplay && effortDisplay);
                if(frame) {
                    forcePolytopeIndicator.transform.position = frame.position;
                    // Copying the rotation lets the polytope vertices stay in frame-local
                    // coordinates.
                    forcePolytopeIndicator.transform.rotation = frame.rotation;
                }
                if(forcePolytopeMesh == null) {
                    forcePolytopeMesh = forcePolytopeIndicator.GetComponent<MeshFilter>();
                }
                // MeshFilter.mesh gives this renderer its own mesh instance, so clearing it does
                // not touch a shared asset.
                var mesh = forcePolytopeMesh.mesh;
                // Clearing first prevents old triangle indices from pointing past a smaller new
                // vertex array.
                mesh.Clear();
                // On a vertices:
                var vertices = new Vector3[monitor.forcePolytopeVertices.Count];
                for(int i=0 ; i<monitor.forcePolytopeVertices.Count ; i++) {
                    vertices[i] = monitor.forcePolytopeVertices[i];
                    vertices[i]  = effortScale*vertices[i];
                }
                // On a triangles:
                var triangles = new int[3*monitor.forcePolytopeFacets.Count];
                for(int i=0 ; i <monitor.forcePolytopeFacets.Count ; i++) {
                    triangles[3*i]    = (int)monitor.forcePolytopeFacets[i].i;
                    triangles[3*i +1] = (int)monitor.forcePolytopeFacets[i].j;
                    triangles[3*i +2] = (int)monitor.forcePolytopeFacets[i].k;

                }
                // Vertices are assigned before triangles so that every index is in range when
                // triangles are set.
                mesh.vertices  = vertices;
                mesh.triangles = triangles;
                // Normals, bounds and tangents are recomputed every frame because the geometry is
                // rebuilt every frame.
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                mesh.RecalculateTangents();
                forcePolytopeIndicator.material.color = effortSafetyColor;
            }
        }
    }
}
