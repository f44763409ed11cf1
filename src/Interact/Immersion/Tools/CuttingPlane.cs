/*
 * Drives up to three global shader cutting planes from scene objects. Each instance's position in
 * the shared static list of all CuttingPlane components decides which of the three global flag and
 * equation property pairs it owns. Update pushes the owner's plane equation every frame. OnEnable
 * and OnDisable switch the owned flag, and OnDestroy removes the instance and raises the flags
 * again for the planes that remain. The plane transform is parented under this object in Awake,
 * and Detach and Attach move it out and back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.Tools
{
    [ExecuteInEditMode]
    public class CuttingPlane : MonoBehaviour
    {
        public static readonly int CUTTING_ON = Shader.PropertyToID("_cuttingOn");
        public static readonly int CUTTING_ON2 = Shader.PropertyToID("_cuttingOn2");
        public static readonly int CUTTING_ON3 = Shader.PropertyToID("_cuttingOn3");

        [SerializeField]
        private Transform m_plane = null;
        private static readonly int PLANE_EQUATION = Shader.PropertyToID("_planeEquation");
        private static readonly int PLANE_EQUATION2 = Shader.PropertyToID("_planeEquation2");
        private static readonly int PLANE_EQUATION3 = Shader.PropertyToID("_planeEquation3");

        public static List<CuttingPlane> s_cuttingPlaneObjects;

        public Transform Plane
        {
            get { return m_plane; }
        }

        void Awake()
        {
            // Each instance's Awake replaces the shared list with every CuttingPlane currently
            // loaded, sorted by instance ID and then reversed. List positions, and with them slot
            // ownership, come from whichever Awake ran last.
            s_cuttingPlaneObjects = FindObjectsByType<CuttingPlane>(FindObjectsSortMode.InstanceID).ToList();
            s_cuttingPlaneObjects.Reverse();

            // With no plane assigned, an instance of the CuttingPlane/CuttingPlane prefab from
            // Resources is used, and the cast requires that resource to be a GameObject.
            if (!m_plane)
            {
                m_plane = ((GameObject)Instantiate(Resources.Load("CuttingPlane/CuttingPlane"))).transform;
            }
            // The plane starts at this object's pose, with zero local offset and rotation.
            m_plane.transform.parent = transform;
            m_plane.localPosition = Vector3.zero;
            m_plane.transform.localEulerAngles = Vector3.zero;

            // Raises one flag per listed plane, up to three. With two planes, _cuttingOn and
            // _cuttingOn2 become 1 and _cuttingOn3 is left as it was.
            for (int i = 0; i < s_cuttingPlaneObjects.Count; i++)
            {
                if(i == 0)
                    Shader.SetGlobalInt(CUTTING_ON, 1);
                if (i == 1)
                    Shader.SetGlobalInt(CUTTING_ON2, 1);
                if (i == 2)
                    Shader.SetGlobalInt(CUTTING_ON3, 1);
            }
        }

        void Update()
        {
            if (s_cuttingPlaneObjects == null)
                return;
            // Only the first three list entries own an equation slot. An instance at index 3 or
            // later writes nothing.
            if(this == s_cuttingPlaneObjects[0])
                Shader.SetGlobalVector(PLANE_EQUATION, GetPlaneEquation());
            else if (this == s_cuttingPlaneObjects[1])
                Shader.SetGlobalVector(PLANE_EQUATION2, GetPlaneEquation());
            else if (this == s_cuttingPlaneObjects[2])
                Shader.SetGlobalVector(PLANE_EQUATION3, GetPlaneEquation());
        }

        /// <summary>
        /// Packs the plane as (n.x, n.y, n.z, d), where n is the plane's down vector and d =
        /// n·position. A plane at (0, 2, 0) with up (0, 1, 0) gives (0, -1, 0, -2). The world
        /// position is used, so a detached plane still yields a valid equation.
        /// </summary>
        private Vector4 GetPlaneEquation()
        {
            Vector3 planeNormal = -m_plane.up;

            Vector4 planeEquation = new Vector4(planeNormal.x, planeNormal.y, planeNormal.z,
                Vector3.Dot(planeNormal, m_plane.position));
            return planeEquation;
        }

        public void Attach()
        {
            m_plane.SetParent(transform);
        }

        public void Detach()
        {
            m_plane.SetParent(null);
        }

        /// <summary>
        /// Clears only the flag of this instance's slot; the list and the other slots are left
        /// unchanged.
        /// </summary>
        public void DisableCutShader()
        {
            if(s_cuttingPlaneObjects != null)
            {
                if (this == s_cuttingPlaneObjects[0])
                    StopCrossSection(CUTTING_ON);
                else if (this == s_cuttingPlaneObjects[1])
                    StopCrossSection(CUTTING_ON2);
                else if (this == s_cuttingPlaneObjects[2])
                    StopCrossSection(CUTTING_ON3);
            }

        }

        public void EnableCutShader()
        {
            if (s_cuttingPlaneObjects != null)
            {
                if (this == s_cuttingPlaneObjects[0])
                    StartCrossSection(CUTTING_ON);
                else if (this == s_cuttingPlaneObjects[1])
                    StartCrossSection(CUTTING_ON2);
                else if (this == s_cuttingPlaneObjects[2])
                    StartCrossSection(CUTTING_ON3);
            }
        }

        void OnDestroy()
        {
            if (s_cuttingPlaneObjects != null)
            {
                // After removal the remaining planes shift down one index. All three flags are
                // therefore cleared and then raised again for the new count, up to three.
                s_cuttingPlaneObjects.Remove(this);
                StopCrossSection(CUTTING_ON3);
                StopCrossSection(CUTTING_ON2);
                StopCrossSection(CUTTING_ON);

                for (int i = 0; i < s_cuttingPlaneObjects.Count; i++)
                {
                    if (i == 0)
                        StartCrossSection(CUTTING_ON);
                    if (i == 1)
                        StartCrossSection(CUTTING_ON2);
                    if (i == 2)
                        StartCrossSection(CUTTING_ON3);
                }

                // DestroyImmediate removes the plane at once, which also works in edit mode, where
                // this component runs.
                if (m_plane != null)
                    DestroyImmediate(m_plane.gameObject);
            }

        }

        void OnDisable()
        {
            DisableCutShader();
        }

        void OnEnable()
        {
            EnableCutShader();
        }

        private static void StopCrossSection(int p_cuttingOnID)
        {
            Shader.SetGlobalInt(p_cuttingOnID, 0);
        }

        private static void StartCrossSection(int p_cuttingOnID)
        {
            Shader.SetGlobalInt(p_cuttingOnID, 1);
        }
    }
}
