using System;
using System.Collections.Generic;
using UnityEngine;
using xde_types.core;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// This component draws arrows for each contact computed by XDE.
    /// This components also uses a Xde Collision Groups Monitors to collect colliding meshes.
    /// </summary>
    [RequireComponent(typeof(XdeCollisionGroupsMonitor))]
    [AddComponentMenu("XDE/Collision/Xde Contacts Display")]
    public class XdeContactsDisplay : MonoBehaviour
    {
        /// <summary>
        /// Arrow sizing method
        /// </summary>
        public enum ArrowSizingMethod
        {
            /// <summary>
            /// size is fixed by <see cref="scaleViolated"/>, <see cref="scaleActive"/>, <see cref="scaleInactive"/>
            /// </summary>
            Fixed,
            /// <summary>
            /// size is based on the penalty force or contact override force
            /// </summary>
            ForceBased
        }

        /// <summary>
        /// DrawMeshInstanced accepts at most 1023 instances per call, so longer lists are split
        /// into batches of this size.
        /// </summary>
        private const int maxBatchSize = 1023;

        /// <summary>
        /// contact tolerance distance, should be set to Gauss Seidel tolerance.
        /// </summary>
        [Tooltip("contact tolerance distance, should be set to Gauss Seidel tolerance.")]
        public float tolerance = 0.00001f;
        /// <summary>
        /// scale of arrows for currently active contact in violation with the <see cref="tolerance"/> distance
        /// </summary>
        [Tooltip("scale of arrows for currently active contact in violation with the tolerance distance")]
        public float scaleViolated = 0.05f;
        /// <summary>
        /// Scale of arrows for currently active contacts within the <see cref="tolerance"/> distance
        /// </summary>
        [Tooltip("Scale of arrows for currently active contacts within the tolerance distance")]
        public float scaleActive = 0.05f;
        /// <summary>
        /// Scale of contact arrows for inactive contacts
        /// </summary>
        [Tooltip("Scale of contact arrows for inactive contacts")]
        public float scaleInactive = 0.05f;

        [InspectorButton("ResetToScale", BUTTON_CONDITION.NONE)]
        public bool affectObsoleteScaleToDedicatedOnes = false;

        /// <summary>
        /// If all scales are to be the same, set them all.
        /// </summary>
        public float Scale
        {
            // Write-only shortcut: sets the violated, active and inactive scales to the same
            // value.
            set { scaleViolated = value; scaleActive = value; scaleInactive = value; }
        }

        public bool showI = true;
        public bool showJ = true;

        public ArrowSizingMethod size;

        /// <summary>
        /// The material of arrows for currently active contact in violation with the <see cref="tolerance"/> distance
        /// </summary>
        public Material materialViolated;
        /// <summary>
        /// The material of arrows for currently active contacts within the <see cref="tolerance"/> distance
        /// </summary>
        public Material materialActive;
        /// <summary>
        /// The material of arrows for inactive contacts
        /// </summary>
        public Material materialInactive;

        /// <summary>
        /// If all materials are the same, set them all.
        /// </summary>
        public Material Materials
        {
            set {
                // Each field gets its own copy, so recoloring one material later leaves the other
                // two unchanged.
                materialViolated = new Material(value);
                materialActive = new Material(value);
                materialInactive = new Material(value);
            }
        }

        private bool supportsInstancing = true;

        private List<Matrix4x4> mArrowIViolated = new List<Matrix4x4>();
        private List<Matrix4x4> mArrowIActive = new List<Matrix4x4>();
        private List<Matrix4x4> mArrowIInactive = new List<Matrix4x4>();
        private List<Matrix4x4> mArrowJViolated = new List<Matrix4x4>();
        private List<Matrix4x4> mArrowJActive = new List<Matrix4x4>();
        private List<Matrix4x4> mArrowJInactive = new List<Matrix4x4>();
        private Mesh arrowMesh;
        public Shader arrowShader;
        private XdeScene scene = null;

        private XdeCollisionGroupsMonitor collisionMonitor;

        //change color of mesh
        public void ResetMaterial()
        {
            // An inspector-assigned shader takes precedence; the Resources default is loaded only
            // when none is set.
            if (arrowShader == null)
                arrowShader = Resources.Load("ContactArrowShader") as Shader;

            if (arrowShader != null)
            {
                materialViolated = new Material(arrowShader);
                materialActive = new Material(arrowShader);
                materialInactive = new Material(arrowShader);

                // Red means penetration beyond tolerance, yellow means within tolerance, green
                // means separated.
                materialViolated.SetColor("_Color", Color.red);
                materialActive.SetColor("_Color", Color.yellow);
                materialInactive.SetColor("_Color", Color.green);

                // Instancing must be enabled on the material or DrawMeshInstanced will not render
                // with it.
                materialViolated.enableInstancing = true;
                materialActive.enableInstancing = true;
                materialInactive.enableInstancing = true;
            }
            else Debug.LogError("No shader specified for contact display, and default shader 'ContactArrowShader' could not be found", this);
        }

        void Reset()
        {
            ResetMaterial();
        }

        // Use this for initialization
        void Start()
        {
            scene = FindObjectOfType<XdeScene>();
            collisionMonitor = GetComponent<XdeCollisionGroupsMonitor>();

            // initialize values
            supportsInstancing = SystemInfo.supportsInstancing;

            // Only materialViolated is checked; if it is set, the other two materials are assumed
            // to be set as well.
            if (materialViolated == null)
            {
                ResetMaterial();
            }

            GameObject m = Resources.Load("ContactArrow") as GameObject;
            // Throws if the "ContactArrow" prefab is missing from Resources or has no MeshFilter.
            arrowMesh = m.GetComponent<MeshFilter>().sharedMesh;

            if (collisionMonitor == null)
            {
                Debug.LogWarning("XdeCollisionArrows : no collision monitor specified");
                return;
            }
        }

        /// <summary>
        /// Draws separately colorized arrows.
        /// </summary>
        private void Draw(List<Matrix4x4> list, Material material)
        {
            // Worked example: 2500 arrows are drawn as 1023 + 1023 + 454.
            if (list.Count < maxBatchSize)
                Graphics.DrawMeshInstanced(arrowMesh, 0, material, list);
            else
            {
                int count = list.Count;
                int index = 0;
                // The loop runs while more than one batch remains, so the final GetRange always
                // gets 1 to 1023 items, never zero.
                while (count > maxBatchSize)
                {
                    var portion = list.GetRange(index, maxBatchSize);
                    count -= maxBatchSize;
                    index += maxBatchSize;
                    Graphics.DrawMeshInstanced(arrowMesh, 0, material, portion);
                }
                var final_portion = list.GetRange(index, count);
                Graphics.DrawMeshInstanced(arrowMesh, 0, material, final_portion);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // wait until everything is initialized.
            if (collisionMonitor == null || !supportsInstancing)
                return;

            var cps = collisionMonitor.ContactPoints;
            // Skips the frame when the monitor has no contacts yet or both sides are hidden,
            // leaving nothing to draw.
            if (cps == null || (!showI && !showJ)) // if there are no monitored meshes in the most recent frame
                return;

            // clear contact arrows
            Vector3 vScale = new Vector3();
            mArrowIViolated.Clear();
            mArrowIActive.Clear();
            mArrowIInactive.Clear();
            mArrowJViolated.Clear();
            mArrowJActive.Clear();
            mArrowJInactive.Clear();

            // This is the code that applies all of the computed contact information in the XDE layer
            for (int i = 0; i < cps.group_pairs.Count; i++)
            {
                var group = cps.group_pairs[i];
                for (int j = 0; j < group.body_pairs.Count; j++)
                {
                    var body = group.body_pairs[j];
                    foreach (contact_point p in body.points)
                    {
                        float factor = 1.0f;
                        if (size == ArrowSizingMethod.ForceBased)
                        {
                            // With PROX_SI the solver's normal force is used; otherwise the force
                            // is estimated as penetration depth times penalty stiffness, and is
                            // zero when the gap is positive. Example: gap -0.002 with stiffness
                            // 500 gives 1.
                            float force = scene.engine == collision_solver.LMD ? p.n_force : (p.gap < 0 ? -p.gap * (float)scene.contactPenaltyStiffness : 0);
                            // Clamped so the force-based arrow is never larger than its fixed
                            // scale. A force of 0 gives a zero-size arrow.
                            factor = Mathf.Clamp(force, 0, 1);
                            // A NaN force would make NaN matrices, so that contact is skipped.
                            if (float.IsNaN(force))
                                continue;
                        }

                        List<Matrix4x4> mArrow = mArrowIActive;
                        // A gap above +tolerance means separated (inactive); a gap within
                        // ±tolerance means touching (active); below -tolerance means penetrating
                        // beyond tolerance (violated).
                        if (p.gap > tolerance)
                        {
                            mArrow = mArrowIInactive;
                            vScale = new Vector3(scaleInactive * factor, scaleInactive * factor, scaleInactive * factor);
                        }
                        else if (p.gap > -tolerance)
                        {
                            vScale = new Vector3(scaleActive * factor, scaleActive * factor, scaleActive * factor);
                        }
                        else
                        {
                            mArrow = mArrowIViolated;
                            vScale = new Vector3(scaleViolated * factor, scaleViolated * factor, scaleViolated * factor);
                        }

                        if (showI)
                            mArrow.Add(Matrix4x4.TRS(p.a_i, Quaternion.LookRotation(p.n_j), vScale));
                        if (showJ)
                            mArrow.Add(Matrix4x4.TRS(p.a_j, Quaternion.LookRotation(p.n_i), vScale));
                    }
                }
            }

            Draw(mArrowIViolated, materialViolated);
            Draw(mArrowJViolated, materialViolated);
            Draw(mArrowIActive, materialActive);
            Draw(mArrowJActive, materialActive);
            Draw(mArrowIInactive, materialInactive);
            Draw(mArrowJInactive, materialInactive);
        }
    }
}
