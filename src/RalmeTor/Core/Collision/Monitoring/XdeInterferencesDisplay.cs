/*
 * Tints the meshes of interfering colliders with kColor and restores their colors when the
 * interference ends. DrawInterferences is attached lazily from Update to the monitor's
 * OnNewInterference. On each batch it clears every known collider's flag, flags beam bodies and
 * listed meshes again, then lets each entry apply or undo the tint. Entries accumulate in
 * colliders_map and are never removed, so each collider's colors are captured once, when it is
 * first seen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    [RequireComponent(typeof(XdeCollisionGroupsMonitor))]
    [AddComponentMenu("XDE/Monitoring/Xde Interferences Display")]
    public class XdeInterferencesDisplay : MonoBehaviour
    {
        /// <summary>
        /// Per-collider state: the renderer's materials and their colors at first registration,
        /// index-aligned, whether the collider interferes now, and whether the tint is currently
        /// applied.
        /// </summary>
        private class ColliderData
        {
            public Material[] materials;
            public bool in_interference;
            public List<Color> ref_color = new List<Color>();

            private bool interference_drawn;

            /// <summary>
            /// Without a MeshRenderer both lists stay null and UpdateColor does nothing for this
            /// collider.
            /// </summary>
            public ColliderData(UnityEngine.Component collider, bool interference)
            {
                MeshRenderer mesh_renderer = collider.GetComponent<MeshRenderer>();

                if (mesh_renderer == null)
                {
                    materials = null;
                    ref_color = null;
                }
                else
                {
                    materials = mesh_renderer.materials;
                    ref_color = new List<Color>();
                    if (materials != null)
                    {
                        foreach (Material m in materials)
                        {
                            ref_color.Add(m.color);
                        }
                    }
                }

                in_interference = interference;
            }

            public void UpdateColor(ref Color interference_color)
            {
                if (materials == null)
                    return;

                // Colors change only when in_interference differs from interference_drawn, so a
                // collider that stays in interference is not repainted each batch and its colors
                // are restored exactly once.
                if (in_interference && !interference_drawn)
                {
                    foreach (Material m in materials)
                    {
                        m.color = interference_color;
                    }
                    interference_drawn = true;
                }
                if (!in_interference && interference_drawn)
                {
                    for (int i = 0; i < materials.Length; ++i)
                    {
                        materials[i].color = ref_color[i];
                    }
                    interference_drawn = false;
                }
            }

            public void Reset()
            {
                // Only clears the flag; colors change at the next UpdateColor.
                in_interference = false;
            }
        };

        private Dictionary<UnityEngine.Component, ColliderData> colliders_map = new Dictionary<UnityEngine.Component, ColliderData>();
        public Color kColor = Color.red;

        private XdeCollisionGroupsMonitor collisionMonitor;
        private bool initialized;

        private void RegisterElement(UnityEngine.Component collider, bool in_interference)
        {
            if (!colliders_map.ContainsKey(collider))
            {
                // A new entry records the collider's current colors as the ones to restore later.
                colliders_map[collider] = new ColliderData(collider, in_interference);
            }
            else
            {
                colliders_map[collider].in_interference = in_interference;
            }
        }

        // Use this for initialization
        void Start()
        {
            collisionMonitor = GetComponent<XdeCollisionGroupsMonitor>();
            if (collisionMonitor == null)
            {
                Debug.LogWarning("XdeInterferenceDisplay : no collision monitor");
                return;
            }
        }

        private void RegisterEvents()
        {
            if (initialized || collisionMonitor == null)
                return;

            collisionMonitor.OnNewInterference += DrawInterferences;

            initialized = true;
        }

        private void UnregisterEvents()
        {
            if (!initialized || collisionMonitor == null)
                return;

            collisionMonitor.OnNewInterference -= DrawInterferences;
        }

        void Update()
        {
            RegisterEvents();
        }

        void OnDestroy()
        {
            UnregisterEvents();
        }

        public void ClearInterferences()
        {
            // Clears flags without repainting, so tints stay until the next interference batch
            // updates colors.
            foreach (ColliderData i in colliders_map.Values)
            {
                i.Reset();
            }
        }

        private void DrawInterferences(XSMList<XdeCollisionGroupsMonitor.InterferenceInfo> data)
        {
            //Reset stuff
            foreach (ColliderData p in colliders_map.Values)
            {
                p.Reset();
            }

            // A null list leaves every flag cleared, so all tinted colliders get restored.
            for (int i = 0; data != null && i < data.Count; i++)
            {
                XdeCollisionGroupsMonitor.InterferenceInfo I = data[i];
                // The two bodies are registered only when they are XdeCircularBeam; other bodies
                // are covered only through the meshes listed in the entry.
                if (I.body1 is XdeCircularBeam)
                    RegisterElement(I.body1, true);

                if (I.body2 is XdeCircularBeam)
                    RegisterElement(I.body2, true);

                for (int j = 0; j < I.meshes.Count; j++)
                {
                    RegisterElement(I.meshes[j], true);
                }
            }

            // Applied after every flag is set, so a collider listed by several entries is painted
            // once.
            foreach (ColliderData p in colliders_map.Values)
            {
                p.UpdateColor(ref kColor);
            }
        }
    }
}
