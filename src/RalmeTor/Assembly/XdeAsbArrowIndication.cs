using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Arrow guide for placing steps: it floats in front of the camera, looks at the part to place
    /// next and fades out while the step's parts are in the view frustum or held.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Arrow Indication")]
    public class XdeAsbArrowIndication : XdeAsbVisualGuide
    {
        [SerializeField]
        protected Color arrowColor = defaultVisualGuideColor;
        [SerializeField]
        protected float fadeSpeed = 0.6f;
        /// <summary>
        /// Arrow GameObject.
        /// </summary>
        [HideInInspector]
        public GameObject arrow = null;
        /// <summary>
        /// The main camera (of the headset).
        /// </summary>
        [SerializeField]
        public Camera mainCamera = null;
        /// <summary>
        /// Fade Arrow
        /// </summary>
        [HideInInspector]
        public bool fadeArrow = true;
        /// <summary>
        /// The operator grasp manipulator.
        /// </summary>
        [SerializeField]        
        protected XdeAsbOperatorGraspManipulator operatorGraspManipulator = null;

        // Private

        // Step data.
        private List<XdeAsbPart> parts = null;
        private List<XdeAsbKeypoint> keypoints = null;

        // Arrow data.
        private XdeAsbPart indicatedPart = null;

        // Visibility data.
        private bool isVisible = true;

        // Fade data.
        private float currentAlpha = 1.0f;

        //our visibility checkers

        // The frustum of the camera pyramid
        private Plane[] cameraFrustum;
        // The type of renderer on the gameObject
        private Renderer rendrer;

        // Material.
        private Material arrowMaterial;

        /// <summary>
        /// Called before the first frame update.
        /// Finds the camera if none is set and creates the arrow.
        /// </summary>
        public void Start()
        {
            if (mainCamera == null)
            {
                if (Camera.main != null)
                {
                    mainCamera = Camera.main;
                }
                else
                {
                    mainCamera = FindObjectOfType<Camera>();
                }
            }

            // The prefab must exist under a Resources folder as "ArrowIndication"; if it is
            // missing the cast yields null and Instantiate throws, so Start stops before the
            // material is set.
            arrow = Instantiate((GameObject)Resources.Load("ArrowIndication"));
            // The shared material is edited, so the color and alpha changes reach every renderer
            // that shares this material, not only this arrow.
            arrowMaterial = arrow.GetComponentInChildren<Renderer>().sharedMaterial;
            arrowMaterial.color = arrowColor;
        }


        /// <summary>
        /// Called once per frame.
        /// </summary>
        public void Update()
        {
            // Start may have found no camera; without one there is nothing to place the arrow
            // against, so the frame is skipped.
            if (arrow == null || mainCamera == null)
            {
                return;
            }

            // Deactivate arrow in case of grasped part.
            if (parts != null && isGraspedPart(parts))
            {
                arrow.SetActive(false);
            }
            else if (parts != null && !isGraspedPart(parts))
            {
                arrow.SetActive(true);
            }
            //check the arrow looking for the closest part and set the indication only if part is not placed
            //If no closest part is found, indicate the first part that is not placed
            if (parts != null)
            {
                // Search for closest one.
                XdeAsbPart closestPart = FindClosestPart(parts, keypoints);

                // Indicate closest if it exists.
                if (closestPart != null)
                {
                    // The closest unplaced part to any keypoint wins; when no keypoints are given
                    // the first unplaced part in list order is used instead.
                    indicatedPart = closestPart;
                }
                else
                {
                    foreach (XdeAsbPart part in parts)
                    {
                        if (!part.isPlaced)
                        {
                            indicatedPart = part;
                            break;
                        }
                    }
                }

            }

            // Update visibility of the parts.
            if (parts != null)
            {
                isVisible = IsPartsVisible(parts);
            }

            // Once every part is placed, indicatedPart keeps the last part it held and the arrow
            // keeps pointing there.
            if (indicatedPart != null)
            {
                ArrowIndication(indicatedPart.transform, mainCamera, arrow);
            }


            //if part visible fade out, if not fade in, use a min max to not overfade/fade above 100%
            if (isVisible)
            {
                // Alpha moves by fadeSpeed per second and stays clamped to 0..1; with 0.6 a full
                // fade takes about 1.7 seconds.
                currentAlpha -= fadeSpeed * Time.deltaTime;
                currentAlpha = Mathf.Clamp01(currentAlpha);
            }
            else
            {
                currentAlpha += fadeSpeed * Time.deltaTime;
                currentAlpha = Mathf.Clamp01(currentAlpha);
            }

            // With fadeArrow off, currentAlpha is still tracked, so turning it back on resumes
            // from the tracked value rather than jumping to full.
            if (fadeArrow)
            {
                SetAlpha(currentAlpha);
            }

        }

        /// <summary>
        /// Update the visual guides.
        /// </summary>
        /// <param name="step"> Current assembly step. </param>
        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            // Only a placing step feeds the arrow; other step types keep the previous step's parts
            // and keypoints.
            if (arrow == null || mainCamera == null)
            {
                //ArrowIndication will error if not idicating something
                //can't indicate nulls
                return;
            }

            //check the type of component of the step to split the behaviour according to the existing types
            if (step.GetType() == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing placing = step as XdeAsbPlacing;

                //keep the parts and keypoints of the step for the arrow
                parts = placing.Parts;
                // The lists are kept by reference, so placement changes made to these parts show
                // up on the next frame without another call.
                keypoints = placing.keypoints;

            }

        }


       /// <summary>
       /// Returns true if one of the parts is currently grasped by the operator
       /// </summary>
       /// <param name="parts"></param>
       /// <returns></returns>
        public bool isGraspedPart(List<XdeAsbPart> parts) 
        {
            // Both hand manipulators must be set; with either one missing no part counts as
            // grasped even if the other hand holds one.
            if (operatorGraspManipulator == null || operatorGraspManipulator.manipulatorRight == null || operatorGraspManipulator.manipulatorLeft == null || (operatorGraspManipulator.AttachedPartRight == null && operatorGraspManipulator.AttachedPartLeft == null))
            {
                return false;
            }

            foreach (XdeAsbPart part in parts)
            {
                if(part == operatorGraspManipulator.AttachedPartRight || part == operatorGraspManipulator.AttachedPartLeft)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Indicate the position of the arrow depending on the Player's position
        /// </summary>
        /// <param name="targetObject"></param>
        /// <param name="camera"></param>
        /// <param name="arrow"></param>
        private void ArrowIndication(Transform targetObject, Camera mainCamera, GameObject arrow)
        {
            //simple function to calculate arrow rotation according to the player position/camera rotation
            Vector3 targetPosition = targetObject.position;
            // The flattened toTarget is computed but not used below; the arrow aims with LookAt at
            // the full target position, height included.
            Vector3 toTarget = targetPosition - mainCamera.transform.position;

            toTarget.y = 0f;

            // The arrow sits half a unit along the camera's forward axis, so it follows head
            // turns.
            Vector3 positionInFrontOfCamera = mainCamera.transform.position + mainCamera.transform.forward * 0.5f;
            arrow.transform.position = positionInFrontOfCamera;


            arrow.transform.LookAt(targetPosition);
        }


        /// <summary>
        /// A simple private method to get the closest part of the keypoint
        /// looks for the most close keypoint from all the parts
        /// </summary>
        /// <param name="parts"></param>
        /// <param name="keypoints"></param>
        /// <returns></returns>
        private XdeAsbPart FindClosestPart(List<XdeAsbPart> parts, List<XdeAsbKeypoint> keypoints)
        {
            // Infinity lets the first unplaced part always become the candidate; placed parts are
            // never returned, and null comes back when all are placed.
            float minDistance = Mathf.Infinity;
            XdeAsbPart closestPart = null;

            if(parts != null && keypoints != null)
            {
                foreach (XdeAsbKeypoint keypoint in keypoints)
                {
                    foreach (XdeAsbPart part in parts)
                    {
                        if (!part.isPlaced)
                        {
                            float distance = Vector3.Distance(part.transform.position, keypoint.transform.position);
                            // Strict less-than keeps the earlier part on ties, in keypoint then
                            // part order.
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                closestPart = part;
                            }                       
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("Keypoint or/and parts is/are null");
            }

            return closestPart;
        }

        /// <summary>
        /// simple visivility check for the parts
        /// Only checks if the part bounds are inside the camera frustum
        /// There is no ray check if the part is obstructed
        /// Two cases: the part has renderers or it has none
        /// </summary>
        /// <param name="parts"></param>
        /// <returns></returns>
        private bool IsPartsVisible(List<XdeAsbPart> parts)
        {
            // A held part counts as visible, so the arrow fades out while the operator holds it.
            if (isGraspedPart(parts))
            {
                return true;
            }

            if (parts != null)
            {
                //for loop to iterate through all the parts of the step
                for (int i = 0; i < parts.Count; i++)
                {
                    XdeAsbPart part = parts[i];
                    // Parts without renderers fall back to a box from the transform's position and
                    // localScale.
                    if (part.GetComponentsInChildren<Renderer>().Length == 0)
                    {
                        //we dont have a mesh "renderer" in the part
                        Bounds bounds = new Bounds(part.transform.position, part.transform.localScale);
                        //we need to resize the bounds
                        //the extents are scaled down to a hundredth of the localScale
                        bounds.extents = Vector3.Scale(bounds.extents, new Vector3(0.01f, 0.01f, 0.01f));


                        //get the frustum of the player camera so we can check if object is inside it and making the calculations to know if its visible
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(mainCamera);

                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, bounds))
                        {
                            return true;
                        }
                        
                    }
                    else
                    {
                        //we have a mesh "renderer" in the part
                        //renderers can hold more then one mesh
                        //the renderer should be the bigger mesh in the part that will represent it in, eg: not a nut on a bolt but the bolt as it has the bigger area
                        Renderer[] renderers = part.GetComponentsInChildren<Renderer>();

                        //search for the biggest renderer, if none was found use the first element of the array
                        Renderer biggestRenderer = null;
                        // Starting at zero means a renderer with empty bounds never wins; if all
                        // are empty the first renderer is used below.
                        float biggestSize = 0f;

                        foreach (Renderer renderer in renderers)
                        {
                            float size = renderer.bounds.size.magnitude;
                            if (size > biggestSize)
                            {
                                biggestSize = size;
                                biggestRenderer = renderer;
                            }
                        }

                        if (biggestRenderer == null)
                        {
                            biggestRenderer = renderers[0];
                        }

                        //now we have our part renderer need to get their bounds so we can calculata if they are visible generally we need to pass to the camera the bounding box of the part it uses this to calculate the dimensions (frustumPlanes)
                        rendrer = part.GetComponent<Renderer>();
                        Bounds myA = biggestRenderer.bounds;
                        //we need to resize the bounds
                        //the extents of the biggest renderer bounds are scaled down to a hundredth
                        myA.extents = Vector3.Scale(myA.extents, new Vector3(0.01f, 0.01f, 0.01f));

                        //get the frustum of the player camera so we can check if object is inside it and making the calculations to know if its visible
                        cameraFrustum = GeometryUtility.CalculateFrustumPlanes(mainCamera);

                        //if it passes the test planes aabb means that it will be visible to the player so we can return true, not continue the for it just take to much fps
                        if (GeometryUtility.TestPlanesAABB(cameraFrustum, myA))
                        {
                            // One part in view is enough; the remaining parts are not tested.
                            return true;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("No parts in the current step!!");
            }
            return false;
        }

        /// <summary>
        /// Set alpha of the colors.
        /// </summary>
        /// <param name="alpha"> Alpha value. </param>
        private void SetAlpha(float alpha)
        {
            Color color = this.arrowMaterial.color;
            color.a = alpha;
            this.arrowMaterial.color = color;
        }

        /// <summary>
        /// The arrow is hidden and the step's parts are dropped; fading and tracking keep running in Update.
        /// </summary>
        public override void AssemblyEnd()
        {
            //hides the arrow
            parts = null;
            arrow.SetActive(false);
        }
    }
}
