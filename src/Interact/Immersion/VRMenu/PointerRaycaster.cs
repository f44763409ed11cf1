/*
 * An EventSystem raycaster that casts a physics ray from a settable Position and Direction instead
 * of from a screen point. It reports sorted hits on UI-tagged or UI-layer colliders to the pointer
 * event pipeline. Hits that fall outside a parent Mask are dropped, and this masking check runs
 * only when an event camera is set. InRaycasterManager decides whether the raycaster is registered
 * with the EventSystem: Unity's own OnEnable and OnDisable register it only while that flag is
 * set, and changing the flag registers or unregisters it directly.
 */
using Interact.Immersion.VRMenu;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Interact.Immersion.VRMenu
{
    public class PointerRaycaster : BaseRaycaster, IPointer
    {
        private Camera m_eventCamera;
        private Vector3 m_position = Vector3.zero;
        private Vector3 m_direction = Vector3.forward;
        /// <summary>
        /// Ray length in world units for Raycast, 2 by default.
        /// </summary>
        private float m_interactionDistance = 2.0f;
        private bool m_inRaycasterManager = false;
        private bool m_isActive = true;

        public bool IsActive { get => m_isActive; set => m_isActive = value; }

        /// <summary>
        /// The maximum distance to consider for raycasts.
        /// </summary>
        public float InteractionDistance
        {
            get
            {
                return m_interactionDistance;
            }
            set
            {
                m_interactionDistance = value;
            }
        }

        public bool InRaycasterManager
        {
            get
            {
                return m_inRaycasterManager;
            }

            // Calls the base OnEnable or OnDisable only when the flag actually changes. Those add
            // the raycaster to the EventSystem's raycaster list or remove it.
            set
            {
                if (value == m_inRaycasterManager)
                {
                    return;
                }
                if (value)
                {
                    base.OnEnable();
                }
                else
                {
                    base.OnDisable();
                }
                m_inRaycasterManager = value;
            }
        }

        public Vector3 Position
        {
            get
            {
                return m_position;
            }

            set
            {
                m_position = value;
            }
        }

        public Vector3 Direction
        {
            get
            {
                return m_direction;
            }

            set
            {
                m_direction = value;
            }
        }

        public GameObject Creator { get; set; }

        /// <summary>
        /// Casts a ray against all graphics on the canvas then appends sorted list of the hits.
        /// </summary>
        /// <param name="p_eventData">The pointer event data, containing information on the line cast position.</param>
        /// <param name="p_resultAppendList">The result list to add in the results.</param>
        public override void Raycast(PointerEventData p_eventData, List<RaycastResult> p_resultAppendList)
        {
            // With an event camera, only layers in that camera's culling mask are hit; without
            // one, all layers are.
            Ray ray = new Ray(m_position, m_direction);
            RaycastHit[] hits;
            if (m_eventCamera != null)
            {
                hits = Physics.RaycastAll(ray, m_interactionDistance, m_eventCamera.cullingMask);
            }
            else
            {
                hits = Physics.RaycastAll(ray, m_interactionDistance);
            }
            // Sorts hits nearest first, for example distances 1.5 and 0.4 become 0.4 then 1.5, so
            // UI results are appended in distance order.
            if (hits.Length > 1)
                Array.Sort(hits, (r1, r2) => r1.distance.CompareTo(r2.distance));
            if (hits.Length != 0)
            {
                for (int i = 0, imax = hits.Length; i < imax; ++i)
                {
                    // Only colliders tagged UIFramework or on the UI layer become results; other
                    // hits are ignored but can lie in front of UI hits.
                    if(hits[i].collider.CompareTag("UIFramework") || hits[i].collider.gameObject.layer == LayerMask.NameToLayer("UI"))
                    {
                        // The index is the list's count at that moment, so a hit dropped by
                        // masking takes no index. The first result appended to a list of three
                        // gets index 3.
                        RaycastResult result = new RaycastResult
                        {
                            gameObject = hits[i].collider.gameObject,
                            module = this,
                            distance = hits[i].distance,
                            index = p_resultAppendList.Count,
                            worldPosition = hits[i].point,
                            worldNormal = hits[i].normal,
                        };
                        if (!CheckMasking(result))
                        {
                            p_resultAppendList.Add(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps Unity's enable and disable from registering the raycaster unless
        /// InRaycasterManager is set.
        /// </summary>
        protected override void OnEnable()
        {
            if (InRaycasterManager)
            {
                base.OnEnable();
            }
        }

        protected override void OnDisable()
        {
            if (InRaycasterManager)
            {
                base.OnDisable();
            }
        }

        public override Camera eventCamera { get => m_eventCamera; }

        public void SetEventCamera(Camera p_cam)
        {
            m_eventCamera = p_cam;
        }

        /// <summary>
        /// Checks if 'result' is masked or should be masked (with mask components from parents). If so returns true, else returns false.
        /// </summary>
        /// <param name="result">Result to perform masking check on.</param>
        /// <returns>'true' if result should be masked.</returns>
        private bool CheckMasking(RaycastResult result)
        {
            // Without an event camera nothing counts as masked. Graphics found neither on the hit
            // object nor on its Selectable's target graphic, and non-maskable ones, are never
            // masked.
            if(eventCamera == null) return false;
            MaskableGraphic maskableGraphic = result.gameObject.GetComponent<MaskableGraphic>();
            if(maskableGraphic == null)
            {
                Selectable selectable = result.gameObject.GetComponent<Selectable>();
                if(selectable != null && selectable.targetGraphic != null) maskableGraphic = selectable.targetGraphic.GetComponent<MaskableGraphic>();
            }
            if (maskableGraphic != null)
            {
                if (!maskableGraphic.maskable) return false;
            }
            else return false;
            // The nearest parent Mask decides. The hit point is projected to screen space, and the
            // hit is masked when it lies outside the mask's rectangle.
            Mask mask = result.gameObject.GetComponentInParent<Mask>();
            if (mask != null)
            {
                Vector3 pnt = eventCamera.WorldToScreenPoint(result.worldPosition);
                if (!RectTransformUtility.RectangleContainsScreenPoint(mask.rectTransform, pnt, eventCamera))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
