/*
 * Draws guiding lines for assembly placing steps: each unplaced part gets a Bezier laser beam from
 * a marker at its interest point (or its own mesh centre) to a marker at its assigned keypoint,
 * and the operator's hands can each get a beam pointing at one of those interest-point markers.
 * UpdateVisualGuide and the Clear overloads create, retarget and destroy beams and record which
 * placing step the hand beams serve. Update then shows, hides and orients the beams every frame.
 * Hand beams are built once in Start and only have their destinations changed afterwards. Marker
 * transforms are named children that later calls find and reuse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Guiding Line")]
    public class XdeAsbGuidingLine : XdeAsbVisualGuide
    {
        #region Consts

        /// <summary>
        /// Name of the marker child placed under an interest point (or a part) where a part beam
        /// starts; UpdateVisualGuide finds it by name to reuse it, and UpdateHandGuidance finds it
        /// as the hand beams' target.
        /// </summary>
        public const string originName = "GuidingLineOrigin";
        /// <summary>
        /// Name of the marker child under a keypoint where a part beam ends; UpdateVisualGuide
        /// finds it by name so the marker is made only once per keypoint.
        /// </summary>
        public const string destinationName = "GuidingLineDestination";

        #endregion

        #region Attributes & Parameters

        #region Exposed

        public Color color = defaultVisualGuideColor;

        /// <summary>
        /// Part beams made by UpdateVisualGuide; the two hand beams are never added, so Update
        /// toggles and orients the two groups separately.
        /// </summary>
        private List<XdeAsbBezierLaserBeam> guidingLines = new List<XdeAsbBezierLaserBeam>();
        /// <summary>
        /// Applied only to hand beams in CreateGuidingLine; part beams get a fixed 0.015 width and
        /// the Resources material.
        /// </summary>
        public float lineWidth = 0.015f;

        /// <summary>
        /// Created in Start and null when that hand was not resolved; their destinations are set by
        /// UpdateHandGuidance and nulled by ClearHandGuidance.
        /// </summary>
        private XdeAsbBezierLaserBeam guidingHandLeftLine;
        private XdeAsbBezierLaserBeam guidingHandRightLine;

        /// <summary>
        /// When assigned, Update takes its grasp branch, which hides hand beams while either hand
        /// holds an attached part.
        /// </summary>
        public XdeAsbOperatorGraspManipulator operatorGraspManipulator;

        [Tooltip("Origin of the guiding line. The line exits following the local right axis.")]
        public Transform operatorHandLeft;

        [Tooltip("Origin of the guiding line. The line exits following the local right axis.")]
        public Transform operatorHandRight;

        public Material material;

        /// <summary>
        /// Placing step whose interest-point markers the hand beams currently target; null means no
        /// hand guidance, which hides the hand beams in the grasp branch of Update.
        /// </summary>
        private XdeAsbPlacing placingHandGuided;

        #endregion

        #endregion

        #region Unity Overrides

        /// <summary>
        /// Hands must be resolved before the beams are built, because CreateGuidingLine returns
        /// null for a null parent and that hand then stays without a beam for the component's
        /// lifetime.
        /// </summary>
        private void Start()
        {
            SetOperatorHandsFromGraspManipulator();

            guidingHandLeftLine = CreateGuidingLine(operatorHandLeft);
            guidingHandRightLine = CreateGuidingLine(operatorHandRight);
        }

        /// <summary>
        /// Fills only hand transforms left unset in the inspector, taking the manipulator's palm
        /// bodies; FindPalms is asked to locate them first when either palm is still missing.
        /// </summary>
        public void SetOperatorHandsFromGraspManipulator()
        {
            if (operatorGraspManipulator != null)
            {
                if (operatorGraspManipulator.physicBodyLeft == null || operatorGraspManipulator.physicBodyRight == null)
                {
                    operatorGraspManipulator.FindPalms();
                }

                if (operatorHandLeft == null)
                {
                    operatorHandLeft = operatorGraspManipulator.physicBodyLeft;
                }

                if (operatorHandRight == null)
                {
                    operatorHandRight = operatorGraspManipulator.physicBodyRight;
                }
            }
        }

        /// <summary>
        /// Builds a hand beam on a new child of the given hand, using the inspector material or the
        /// "LaserBeam" resource, plus the color and lineWidth; returns null and creates nothing
        /// when parent is null.
        /// </summary>
        private XdeAsbBezierLaserBeam CreateGuidingLine(Transform parent)
        {
            if (parent != null)
            {
                GameObject guidingUser = new GameObject("Asb Guiding User");

                LineRenderer guidingLine = guidingUser.AddComponent<LineRenderer>();
                if (material == null)
                {
                    guidingLine.material = Resources.Load<Material>("LaserBeam");
                }
                else
                {
                    guidingLine.material = material;
                }
                guidingLine.material.color = color;
                guidingLine.widthMultiplier = lineWidth;

                XdeAsbBezierLaserBeam laser = guidingUser.AddComponent<XdeAsbBezierLaserBeam>();
                laser.line = guidingLine;
                laser.lineResolution = 50;

                guidingUser.transform.SetParent(parent);
                guidingUser.transform.localPosition = Vector3.zero;
                // Yaws the child -90 degrees about the hand's up axis; in the grasp branch
                // UpdateHandLinesOrientations overwrites this rotation once a target is far enough
                // away.
                guidingUser.transform.localRotation = Quaternion.AngleAxis(-90, Vector3.up);
                // The beam's origin is this child itself, so the beam starts at the hand and
                // follows it; the destination stays unset until UpdateHandGuidance picks a target.
                laser.origin = guidingUser.transform;

                return laser;
            }

            return null;
        }

        /// <summary>
        /// Without a grasp manipulator, both hand beams are hidden together once either hand is
        /// close to its target, and part beams are always refreshed. With one, hand beams and part
        /// beams take turns: part beams show while no placing is hand-guided or a part is held;
        /// otherwise hand beams show and part beams are hidden.
        /// </summary>
        private void Update()
        {
            if (operatorGraspManipulator == null)
            {
                bool disableLeftOut = false;
                if (operatorHandLeft != null &&
                    guidingHandLeftLine != null && guidingHandLeftLine.origin != null &&
                    guidingHandLeftLine.destination != null)
                {
                    Vector3 distance = guidingHandLeftLine.origin.position - guidingHandLeftLine.destination.position;
                    // Squared distance 0.1 means about 0.316 units: origin and destination 0.3
                    // apart give 0.09, hiding both hand beams, while 0.4 apart gives 0.16 and
                    // shows them.
                    if (distance.sqrMagnitude <= 0.1f)
                    {
                        disableLeftOut = true;

                        guidingHandLeftLine.gameObject.SetActive(false);

                        if (guidingHandRightLine != null)
                        {
                            guidingHandRightLine.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        guidingHandLeftLine.gameObject.SetActive(true);

                        if (guidingHandRightLine != null)
                        {
                            guidingHandRightLine.gameObject.SetActive(true);
                        }
                    }
                }

                // Skipped when the left check already hid both beams, so the right hand cannot
                // switch them back on in the same frame.
                if (!disableLeftOut &&
                    operatorHandRight != null &&
                    guidingHandRightLine != null && guidingHandRightLine.origin != null &&
                    guidingHandRightLine.destination != null)
                {
                    Vector3 distance = guidingHandRightLine.origin.position - guidingHandRightLine.destination.position;
                    if (distance.sqrMagnitude <= 0.1f)
                    {
                        guidingHandRightLine.gameObject.SetActive(false);

                        if (guidingHandLeftLine != null)
                        {
                            guidingHandLeftLine.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        guidingHandRightLine.gameObject.SetActive(true);

                        if (guidingHandLeftLine != null)
                        {
                            guidingHandLeftLine.gameObject.SetActive(true);
                        }
                    }
                }

                // Hand beam orientations are not updated in this branch, only shown or hidden.
                UpdateLinesOrientations();
            }
            else
            {
                // Holding a part with either hand takes priority over hand guidance and switches
                // back to part beams.
                if (placingHandGuided == null || operatorGraspManipulator.AttachedPartLeft != null || operatorGraspManipulator.AttachedPartRight != null)
                {
                    UpdateLinesOrientations();

                    // Either hand line may be missing when its hand was not resolved by
                    // Start.
                    guidingHandLeftLine?.gameObject.SetActive(false);
                    guidingHandRightLine?.gameObject.SetActive(false);
                }
                else
                {
                    guidingHandLeftLine?.gameObject.SetActive(true);
                    guidingHandRightLine?.gameObject.SetActive(true);

                    // Part beams are hidden every frame here; UpdateLinesOrientations turns them
                    // back on whenever the other branch runs.
                    foreach (XdeAsbBezierLaserBeam line in guidingLines)
                    {
                        line?.gameObject.SetActive(false);
                    }

                    UpdateHandLinesOrientations();
                }
            }
        }

        /// <summary>
        /// Activates every complete part beam, then points the origin marker toward the destination
        /// and the destination marker back at the origin.
        /// </summary>
        private void UpdateLinesOrientations()
        {
            foreach (XdeAsbBezierLaserBeam line in guidingLines)
            {
                if (line != null && line.destination != null && line.origin != null)
                {
                    line.gameObject.SetActive(true);

                    Vector3 distanceVector = line.destination.position - line.origin.position;
                    // Skips markers closer than 0.1 units (squared 0.01), so LookRotation never
                    // gets a zero vector; e.g. markers 0.05 apart give 0.0025 and keep their
                    // previous rotations.
                    if (distanceVector.sqrMagnitude > 0.01f)
                    {
                        line.origin.rotation = Quaternion.LookRotation(distanceVector);
                        line.destination.rotation = Quaternion.LookRotation(-distanceVector);
                    }
                }
            }
        }

        /// <summary>
        /// Same aiming as UpdateLinesOrientations, for the hand beams; origin is not tested because
        /// CreateGuidingLine always sets it to the beam's own child.
        /// </summary>
        private void UpdateHandLinesOrientations()
        {
            if (guidingHandLeftLine != null && guidingHandLeftLine.destination != null)
            {
                Vector3 distanceVector = guidingHandLeftLine.destination.position - guidingHandLeftLine.origin.position;
                if (distanceVector.sqrMagnitude > 0.01f)
                {
                    guidingHandLeftLine.origin.rotation = Quaternion.LookRotation(distanceVector);
                    guidingHandLeftLine.destination.rotation = Quaternion.LookRotation(-distanceVector);
                }
            }

            if (guidingHandRightLine != null && guidingHandRightLine.destination != null)
            {
                Vector3 distanceVector = guidingHandRightLine.destination.position - guidingHandRightLine.origin.position;
                if (distanceVector.sqrMagnitude > 0.01f)
                {
                    guidingHandRightLine.origin.rotation = Quaternion.LookRotation(distanceVector);
                    guidingHandRightLine.destination.rotation = Quaternion.LookRotation(-distanceVector);
                }
            }
        }

        #endregion

        #region Visual guidance

        /// <summary>
        /// Acts only on an incomplete placing step that is not an XdeAsbEndlessPlacing. Each part
        /// with an unused keypoint gets or keeps a beam, and other parts lose theirs. Hand guidance
        /// is then refreshed; the interest-point markers it targets are created in this same loop
        /// first.
        /// </summary>
        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            XdeAsbPlacing placing = step as XdeAsbPlacing;
            XdeAsbEndlessPlacing endlessPlacing = step as XdeAsbEndlessPlacing;

            if (placing != null && endlessPlacing == null)
            {
                if (placing.IsCompleted)
                {
                    return;
                }

                for (int i = 0; i < placing.Parts.Count; i++)
                {
                    XdeAsbPart part = placing.Parts[i];
                    if (part == null)
                    {
                        // A null part stops the loop, so no part after it is processed on this
                        // call.
                        break;
                    }

                    if (part.assignedKeypoint != null && !part.assignedKeypoint.isUsed)
                    {
                        // Keypoints validated by joint state get no beam, and any beam already on
                        // that part is left as it is.
                        if (part.assignedKeypoint.validationTarget != XdeAsbKeypoint.ValidationTarget.JointState)
                        {
                            // An existing beam under the part is reused, so repeated calls for the
                            // same step do not stack beams.
                            XdeAsbBezierLaserBeam laser = part.GetComponentInChildren<XdeAsbBezierLaserBeam>();
                            Vector3 scaleOrigin = Vector3.zero;

                            if (laser == null)
                            {
                                GameObject guidingLine = new GameObject("Asb Guiding Line");
                                LineRenderer line = guidingLine.AddComponent<LineRenderer>();
                                line.material = Resources.Load<Material>("LaserBeam");
                                line.material.color = color;
                                line.widthMultiplier = 0.015f;

                                laser = guidingLine.AddComponent<XdeAsbBezierLaserBeam>();
                                laser.line = line;

                                guidingLines.Add(laser);

                                guidingLine.transform.SetParent(part.transform);
                            }

                            XdeAsbInterestPoint interestPoint = part.assignedKeypoint.assignedInterestPoint;
                            if (interestPoint != null)
                            {
                                // Reuses the interest point's marker if one exists; otherwise
                                // creates it at the centre of the interest point's visible meshes.
                                Transform originTransform = interestPoint.transform.Find(originName);
                                if (originTransform != null)
                                {
                                    laser.origin = originTransform;
                                }
                                else
                                {
                                    GameObject origin = new GameObject(originName);
                                    // World position is set before parenting, and SetParent keeps
                                    // it by default, so the marker stays at the mesh centre.
                                    origin.transform.position = GetCenter(interestPoint.transform);
                                    origin.transform.SetParent(interestPoint.transform);

                                    laser.origin = origin.transform;
                                }

                                // Offset of the origin marker from the interest point, scaled into
                                // world size but left in the interest point's local axes.
                                scaleOrigin = Vector3.Scale(laser.origin.localPosition, interestPoint.transform.lossyScale);
                            }
                            else
                            {
                                // Without an interest point a new origin marker is created under
                                // the part at its mesh centre on each pass through this branch.
                                GameObject origin = new GameObject(originName);
                                origin.transform.position = GetCenter(part.transform);
                                origin.transform.SetParent(part.transform);

                                laser.origin = origin.transform;

                                scaleOrigin = Vector3.Scale(laser.origin.localPosition, part.transform.lossyScale);
                            }

                            if (placing.Parts[i].assignedKeypoint != null)
                            {
                                // The destination is replaced only when it is neither the
                                // keypoint's named marker nor the keypoint itself, so a beam
                                // already aimed at the keypoint keeps its target.
                                if (laser.destination == null ||
                                    (laser.destination != placing.Parts[i].assignedKeypoint.transform.Find(destinationName) &&
                                    laser.destination != placing.Parts[i].assignedKeypoint.transform))
                                {
                                    Transform targetTransform = placing.Parts[i].assignedKeypoint.transform.Find(destinationName);
                                    if (targetTransform != null)
                                    {
                                        laser.destination = targetTransform;
                                    }
                                    else
                                    {
                                        GameObject target = new GameObject(destinationName);
                                        target.transform.SetParent(placing.Parts[i].assignedKeypoint.transform);
                                        Vector3 lossyScale = placing.Parts[i].assignedKeypoint.transform.lossyScale;
                                        // Dividing by the keypoint's lossyScale puts the marker at
                                        // the same world-size offset as the origin; e.g.
                                        // scaleOrigin (0.2,0,0) with keypoint scale 4 gives
                                        // localPosition (0.05,0,0), which is 0.2 world units along
                                        // the keypoint's x axis. Each keypoint scale component
                                        // must be nonzero.
                                        target.transform.localPosition = new Vector3(scaleOrigin.x / lossyScale.x, scaleOrigin.y / lossyScale.y, scaleOrigin.z / lossyScale.z);

                                        laser.destination = target.transform;
                                    }
                                }
                            }
                            else if (placing.keypoints[0] != null)
                            {
                                GameObject target = new GameObject(destinationName);
                                target.transform.SetParent(placing.keypoints[0].transform);
                                Vector3 lossyScale = placing.Parts[i].assignedKeypoint.transform.lossyScale;
                                target.transform.localPosition = new Vector3(scaleOrigin.x / lossyScale.x, scaleOrigin.y / lossyScale.y, scaleOrigin.z / lossyScale.z);

                                laser.destination = target.transform;
                            }
                        }
                    }
                    else
                    {
                        // A part with no keypoint, or a used one, no longer needs guidance, so its
                        // beam is removed from the list and destroyed.
                        XdeAsbBezierLaserBeam laser = part.GetComponentInChildren<XdeAsbBezierLaserBeam>();
                        if (laser != null)
                        {
                            guidingLines.Remove(laser);
                            Destroy(laser.gameObject);
                        }
                    }
                }

                // If this step already owns hand guidance, any incomplete active placing of the
                // scenario may take it over, the first one that yields a target winning; with
                // none, hand guidance is cleared. Any other step only tries to claim it.
                if (placingHandGuided == placing)
                {
                    bool noHandGuidanceAvailable = false;

                    XdeAsbScenario scenario = GetComponent<XdeAsbScenario>();
                    if (scenario != null)
                    {
                        for (int i = 0; i < scenario.ActiveStepsCount; i++)
                        {
                            XdeAsbPlacing currentPlacing = scenario.GetActiveStep(i) as XdeAsbPlacing;
                            if (currentPlacing != null && !currentPlacing.IsCompleted && UpdateHandGuidance(currentPlacing))
                            {
                                noHandGuidanceAvailable = true;
                                break;
                            }
                        }
                    }

                    if (!noHandGuidanceAvailable)
                    {
                        ClearHandGuidance();
                    }
                }
                else
                {
                    UpdateHandGuidance(placing);
                }
            }
        }

        /// <summary>
        /// Points both hand beams at the origin marker of every interest point whose part still has
        /// an unused keypoint, so the last such interest point in the list ends up as the target.
        /// Returns true and records the step as hand-guided if any target was found; otherwise
        /// leaves the previous targets untouched.
        /// </summary>
        private bool UpdateHandGuidance(XdeAsbPlacing placing)
        {
            bool handGuidanceAvailable = false;

            if (placing != null)
            {
                for (int i = 0; i < placing.interestPoints.Count; i++)
                {
                    if (operatorHandLeft != null && guidingHandLeftLine != null &&
                        placing.interestPoints[i].Part.assignedKeypoint != null && !placing.interestPoints[i].Part.assignedKeypoint.isUsed)
                    {
                        // The marker exists only after UpdateVisualGuide has created it for this
                        // interest point; interest points without one are skipped.
                        Transform target = placing.interestPoints[i].transform.Find(originName);
                        if (target != null)
                        {
                            guidingHandLeftLine.destination = target;

                            placingHandGuided = placing;
                            handGuidanceAvailable = true;
                        }
                    }

                    if (operatorHandRight != null && guidingHandRightLine != null &&
                        placing.interestPoints[i].Part.assignedKeypoint != null && !placing.interestPoints[i].Part.assignedKeypoint.isUsed)
                    {
                        Transform target = placing.interestPoints[i].transform.Find(originName);
                        if (target != null)
                        {
                            guidingHandRightLine.destination = target;

                            placingHandGuided = placing;
                            handGuidanceAvailable = true;
                        }
                    }
                }
            }

            return handGuidanceAvailable;
        }

        /// <summary>
        /// The exact type comparison skips any subclass of XdeAsbPlacing. Beams are removed only
        /// for parts whose assigned keypoint belongs to this step. Origin and destination markers
        /// are parented elsewhere, survive, and are reused later.
        /// </summary>
        public override void Clear(XdeAsbStep step)
        {
            System.Type myType = step.GetType();
            if (myType == typeof(XdeAsbPlacing))
            {
                XdeAsbPlacing placing = step as XdeAsbPlacing;
                for (int i = 0; i < placing.Parts.Count; i++)
                {
                    if (placing.Parts[i] != null && placing.keypoints.Contains(placing.Parts[i].assignedKeypoint))
                    {
                        XdeAsbBezierLaserBeam laser = placing.Parts[i].GetComponentInChildren<XdeAsbBezierLaserBeam>();
                        if (laser != null)
                        {
                            guidingLines.Remove(laser);
                            Destroy(laser.gameObject);
                        }
                    }
                }

                // Hand guidance is dropped only when this step owned it.
                if (placingHandGuided == placing)
                {
                    ClearHandGuidance();
                }
            }
        }

        /// <summary>
        /// Removes beams from every non-null part of each non-endless placing step in the scenario
        /// on this GameObject, then drops hand guidance; with no scenario component, only hand
        /// guidance is cleared.
        /// </summary>
        public override void Clear()
        {
            XdeAsbScenario scenario = GetComponent<XdeAsbScenario>();
            if (scenario != null)
            {
                foreach (XdeAsbStep step in scenario.steps)
                {
                    XdeAsbPlacing placing = step as XdeAsbPlacing;
                    XdeAsbEndlessPlacing endlessPlacing = step as XdeAsbEndlessPlacing;

                    if (placing != null && endlessPlacing == null)
                    {
                        for (int i = 0; i < placing.Parts.Count; i++)
                        {
                            if (placing.Parts[i] != null)
                            {
                                XdeAsbBezierLaserBeam laser = placing.Parts[i].GetComponentInChildren<XdeAsbBezierLaserBeam>();
                                if (laser != null)
                                {
                                    guidingLines.Remove(laser);
                                    Destroy(laser.gameObject);
                                }
                            }
                        }
                    }
                }
            }

            ClearHandGuidance();
        }

        /// <summary>
        /// Unity's bool conversion also treats destroyed beams as absent; clearing the step makes
        /// the grasp branch of Update hide the hand beams.
        /// </summary>
        private void ClearHandGuidance()
        {
            if (guidingHandRightLine)
            {
                guidingHandRightLine.destination = null;
            }

            if (guidingHandLeftLine)
            {
                guidingHandLeftLine.destination = null;
            }

            placingHandGuided = null;
        }

        /// <summary>
        /// Returns the centre of the combined bounds of enabled mesh renderers on t and its active
        /// children, or t.position when none is found.
        /// </summary>
        private static Vector3 GetCenter(Transform t)
        {
            MeshRenderer[] renderers = t.GetComponentsInChildren<MeshRenderer>(false);
            Bounds b = new Bounds(t.position, Vector3.zero);
            foreach (Renderer r in renderers)
            {
                if (r.enabled)
                {
                    // The zero-size starting bounds are replaced by the first renderer's bounds,
                    // so t.position is not included; e.g. boxes centred at (0,0,0) and (2,0,0),
                    // each 1 wide, give a centre of (1,0,0).
                    if (b.size == Vector3.zero)
                    {
                        b = r.bounds;
                    }
                    else
                    {
                        b.Encapsulate(r.bounds);
                    }
                }
            }
            return b.center;
        }
        #endregion
    }
}
