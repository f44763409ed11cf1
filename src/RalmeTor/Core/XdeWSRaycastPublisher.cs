/*
 * Casts a ray from this object and posts whether it hits anything as JSON to a web service. It
 * posts when the result changes between frames and on every simulation state change, but only
 * while the simulation is ACTIVE and permission passes. A LineRenderer draws the ray, and the
 * colour of its shared material shows hit or miss.
 */
using System;
using UnityEngine;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Webservice/Xde WS Raycast Publisher")]
    [RequireComponent(typeof(LineRenderer))]
    public class XdeWSRaycastPublisher : XdeWSDataPoster
    {
        #region members
        private XdeScene xdeScene = null;
        private RaycastHit m_hit;
        #endregion

        #region init monobehaviour
        private void Reset()
        {
            InitLineRenderer();
        }

        protected override void Awake()
        {
            base.Awake();
            // Always overwrites webservicePoster with the first XdeWebServicePost found, even one
            // set in the inspector.
            webservicePoster = GameObject.FindObjectOfType<XdeWebServicePost>();
            xdeScene = GameObject.FindObjectOfType<XdeScene>();
            // Awake expects an XdeScene in the scene. OnDestroy unsubscribes from the same
            // instance.
            xdeScene.SimulationStateChangedEvent += SimulationStateChangedEvent;
            InitLineRenderer();
        }

        private void OnDestroy()
        {
            xdeScene.SimulationStateChangedEvent -= SimulationStateChangedEvent;
        }
        #endregion

        #region event handling
        private void SimulationStateChangedEvent(SIMULATION_STATE state) {
            // Forces a post. The ACTIVE check in PostData still means a change to a non-ACTIVE
            // state posts nothing.
            PostData(true);
        }
        #endregion

        #region line rendered
        public void InitLineRenderer()
        {
            LineRenderer lr = GetComponent<LineRenderer>();
            lr.startWidth = 0.002f;
            lr.endWidth = 0.002f;
            // Line positions are in the object's local space, so they follow its position and
            // rotation.
            lr.useWorldSpace = false;
            if (lr.sharedMaterial == null)
            {
                // A material is created only when none is set, so an assigned material is kept.
                lr.sharedMaterial = new Material(Shader.Find("Diffuse"));
            }
            // Two points are set: the ray's start and its end.
            lr.positionCount = 2;
            UpdateLineRenderer();
        }

        public void UpdateLineRenderer()
        {
            // The direction is normalized and then stretched to raycastLength. A zero direction
            // normalizes to a zero vector and gives a zero-length line.
            Vector3 dir = raycastDirection;
            dir.Normalize();
            dir *= raycastLength;
            LineRenderer lr = GetComponent<LineRenderer>();
            lr.SetPosition(0, Vector3.zero);
            // Divides by lossyScale to cancel the transform's scale in local space. Example:
            // length 0.05 forward with scale 2 gives a local end of (0, 0, 0.025), which is 0.05
            // in world space.
            lr.SetPosition(1, new Vector3(dir.x / transform.lossyScale.x, dir.y / transform.lossyScale.y, dir.z / transform.lossyScale.z));
            // Setting the colour on sharedMaterial changes every renderer that shares that
            // material.
            lr.sharedMaterial.color = currentState ? raycastColorHit : raycastColor;
        }
        #endregion

        #region update
        public float raycastLength = 0.05f;
        public Vector3 raycastDirection = Vector3.forward;
        public Color32 raycastColor = Color.green;
        public Color32 raycastColorHit = Color.red;
        public bool currentState = false;
        private bool previousState = false;

        private void Update()
        {
            PostData(false);
        }

        private void PostData(bool forceRefresh = false)
        {
            if (!CheckPermission()) return;
            if (xdeScene.SimulationState != SIMULATION_STATE.ACTIVE) return;
            // Casts in world space along the object's rotated direction, using the same length the
            // line draws.
            currentState = Physics.Raycast(transform.position, transform.rotation * raycastDirection, out m_hit, raycastLength);
            if (forceRefresh || (currentState != previousState))
            {
                // The colour changes only on a change or a forced refresh, and the line's geometry
                // is not updated here.
                GetComponent<LineRenderer>().sharedMaterial.color = currentState ? raycastColorHit : raycastColor;
                webservicePoster.PostHttp(JsonContent(currentState));
            }
            // Updated even when nothing was posted, so a steady hit or miss posts only once.
            previousState = currentState;
        }
        #endregion
    }

}
