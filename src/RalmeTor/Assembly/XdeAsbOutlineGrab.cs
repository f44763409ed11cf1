/*
 * Outlines the assembly parts that the operator's hands touch or hold, through the outline
 * renderer inherited from XdeAsbOutline. Every frame, Update compares each hand's current touched
 * and attached parts with the values it stored on the previous frame. A new touch outlines the
 * part's movable ancestor and starts a blink coroutine. Ending the touch removes that outline. A
 * grab stops the blink and outlines the held part. While both hands hold, only the right-hand part
 * stays outlined. The blink coroutines flip the renderer on and off every blinkingPeriod until
 * Update clears their loop flag.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Outline Grab")]
    public class XdeAsbOutlineGrab : XdeAsbOutline
    {
        /// <summary>
        /// Near-white, slightly transparent line colour that Reset applies.
        /// </summary>
        static private Color defaultGrabColor = new Color(0.95f, 0.95f, 0.95f, 0.9f);
        public XdeAsbOperatorHands operatorHands;
        /// <summary>
        /// Seconds between blink toggles, so one full on-off cycle lasts twice this value, 0.66 s
        /// by default.
        /// </summary>
        public float blinkingPeriod = 0.33f;
        /// <summary>
        /// Current blink phase for each hand, flipped after each wait in the blink coroutines.
        /// </summary>
        private bool outlineLeft;
        private bool outlineRight;
        /// <summary>
        /// Parts attached or touched on the previous frame. Update compares them with the current
        /// frame to detect when a touch or grab starts, ends or moves to another part.
        /// </summary>
        private XdeAsbPart previousAttachedLeft;
        private XdeAsbPart previousAttachedRight;
        private XdeAsbPart previousTouchedLeft;
        private XdeAsbPart previousTouchedRight;
        private bool previousBothHands;
        /// <summary>
        /// A loop flag keeps its blink coroutine running, and clearing it ends that coroutine after
        /// its current wait.
        /// </summary>
        private bool coroutineRH = false;
        private bool loopCoroutineRH = false;
        private bool coroutineLH = false;
        private bool loopCoroutineLH = false;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the Inspector, so new
        /// instances start with the grab colour.
        /// </summary>
        void Reset()
        {
            LineColor = defaultGrabColor;
        }

        /// <summary>
        /// If an awaited HighlightParentAsync does not finish at once, the rest of this body
        /// resumes later, and the next frame's Update can start before then while reading and
        /// writing the same stored fields.
        /// </summary>
        async void Update()
        {
            if (operatorHands != null)
            {
                //Right hand
                XdeAsbPart attachedRight = operatorHands.AttachedRight;
                Transform touchedRight = operatorHands.TouchedRight;
                XdeAsbPart touchedRightAsb = touchedRight?.GetComponent<XdeAsbPart>();

                //Left hand
                XdeAsbPart attachedLeft = operatorHands.AttachedLeft;
                Transform touchedLeft = operatorHands.TouchedLeft;
                XdeAsbPart touchedLeftAsb = touchedLeft?.GetComponent<XdeAsbPart>();


                // Touch handling for a hand runs only while that hand holds nothing; grabs are
                // handled further down.
                if (attachedRight == null)
                {
                    if (touchedRight != null && previousTouchedRight == null) //Beginning to touch
                    {
                        // Only parts with at least one non-fixed joint in their chain get an
                        // outline and a blink. The outline goes on the ancestor that
                        // HighlightParentAsync picks, and that ancestor is also stored as the
                        // touched part.
                        if (touchedRightAsb != null && !CheckIfFixed(touchedRightAsb))
                        {
                            AddPartOutlineGrab(await HighlightParentAsync(touchedRightAsb));
                            previousTouchedRight = await HighlightParentAsync(touchedRightAsb);
                            loopCoroutineRH = true;
                            StartCoroutine(RightHandBlinkOnContact());
                        }
                    }
                    else if (touchedRight == null && previousTouchedRight != null) //Stopping to touch
                    {
                        // If the other hand holds the part this hand was touching, the outline is
                        // added again instead of removed, so the held part stays outlined.
                        if (attachedLeft != previousTouchedRight)
                        {
                            loopCoroutineRH = false;
                            DestroyPartOutlineGrab(previousTouchedRight);
                        }
                        else 
                        {
                            AddPartOutlineGrab(attachedLeft);
                        }
                        previousTouchedRight = null;
                    }
                    else if (touchedRight != null && previousTouchedRight != null && previousTouchedRight != touchedRightAsb) // Continuing to touch but stating to touch something else
                    {
                        // When the new contact resolves to a different target, the old one is
                        // cleared here so the beginning-to-touch branch picks up the new part on
                        // the next frame. A null target leaves the old state in place.
                        if(await HighlightParentAsync(touchedRightAsb) != null)
                        {
                            if (previousTouchedRight != await HighlightParentAsync(touchedRightAsb)) //If it's not me it's fine, not a problem.
                            {
                                loopCoroutineRH = false;
                                DestroyPartOutlineGrab(previousTouchedRight);
                                previousTouchedRight = null;
                            }
                        }
                    }
                }

                if (attachedLeft == null)
                {
                    if (touchedLeft != null && previousTouchedLeft == null) //Beginning to touch
                    {
                        if (touchedLeftAsb != null && !CheckIfFixed(touchedLeftAsb))
                        {
                            AddPartOutlineGrab(await HighlightParentAsync(touchedLeftAsb));
                            previousTouchedLeft = await HighlightParentAsync(touchedLeftAsb);
                            loopCoroutineLH = true;
                            StartCoroutine(LeftHandBlinkOnContact());
                        }
                    }
                    else if (touchedLeft == null && previousTouchedLeft != null) //Stopping to touch
                    {
                        if (previousTouchedLeft != null)
                        {
                            if (attachedRight != previousTouchedLeft)
                            {
                                loopCoroutineLH = false;
                                DestroyPartOutlineGrab(previousTouchedLeft);
                            }
                            else
                            {
                                AddPartOutlineGrab(attachedRight);
                            }
                            previousTouchedLeft = null;
                        }
                    }
                    else if (touchedLeft != null && previousTouchedLeft != null && previousTouchedLeft != touchedLeftAsb) // Continuing to touch but stating to touch something else
                    {
                        if(await HighlightParentAsync(touchedLeftAsb) != null)
                        {
                            if (previousTouchedLeft != await HighlightParentAsync(touchedLeftAsb)) //If it's not me it's fine, not a problem.
                            {
                                loopCoroutineLH = false;
                                DestroyPartOutlineGrab(previousTouchedLeft);
                                previousTouchedLeft = null;
                            }
                        }
                    }
                }

                // While both hands hold, both blinks stop and only the right-hand part is
                // outlined. Both held parts are recorded so the exit branch can undo it.
                if (operatorHands.BothHands)
                {
                    loopCoroutineLH = false;
                    loopCoroutineRH = false;
                    AddPartOutlineGrab(attachedRight);
                    previousAttachedLeft = attachedLeft;
                    previousAttachedRight = attachedRight;
                    previousBothHands = true;
                }
                else if (!operatorHands.BothHands && previousBothHands)
                {
                    // Clearing both records makes any part still held count as a fresh grab on the
                    // next frame, so it gets outlined again by the single-hand branches.
                    DestroyPartOutlineGrab(previousAttachedRight);
                    previousAttachedLeft = null;
                    previousAttachedRight = null;
                    previousBothHands = false;
                }
                else
                {
                    // A grab stops this hand's blink and outlines the held part. Switching to
                    // another held part outlines the new one without removing the old outline.
                    if (attachedLeft != null && previousAttachedLeft == null) //Grabbing part
                    {
                        loopCoroutineLH = false;
                        AddPartOutlineGrab(attachedLeft);
                        previousAttachedLeft = attachedLeft;
                    }
                    else if (attachedLeft == null && previousAttachedLeft != null) //Ungrabbing part
                    {
                        DestroyPartOutlineGrab(previousAttachedLeft);
                        previousAttachedLeft = null;
                    }
                    else if (attachedLeft != null && previousAttachedLeft != null && previousAttachedLeft != attachedLeft) //Grabbing a part when already holding on
                    {
                        AddPartOutlineGrab(attachedLeft);
                        previousAttachedLeft = attachedLeft;
                    }


                    if (attachedRight != null && previousAttachedRight == null) //Grabbing part
                    {
                        loopCoroutineRH = false;
                        AddPartOutlineGrab(attachedRight);
                        previousAttachedRight = attachedRight;
                    }
                    else if (attachedRight == null && previousAttachedRight != null) //ungrabbing part
                    {
                        DestroyPartOutlineGrab(previousAttachedRight);
                        previousAttachedRight = null;
                    }
                    else if (attachedRight != null && previousAttachedRight != null && previousAttachedRight != attachedRight) //grabbing a part when already holding on
                    {
                        AddPartOutlineGrab(attachedRight);
                        previousAttachedRight = attachedRight;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the part that should carry the outline. It walks up GetParentBody while the
        /// parent has an XdeAsbPart and is neither hand, collecting the chain upward. A part with
        /// no parent is returned as it is, and a topmost part with a non-fixed joint is returned
        /// directly. Otherwise the chain is searched from the top down for the first part that is
        /// not welded, giving null if all are welded. Example: touched A under B under fixed C,
        /// with C welded and B not, gives B.
        /// </summary>
        private async Task<XdeAsbPart> HighlightParentAsync(XdeAsbPart part)
        {
            if(part == null)
            {
                return null;
            }
            else
            {
                //Going up the hierarchy
                System.Collections.Generic.List<XdeAsbPart> listParts = new System.Collections.Generic.List<XdeAsbPart>();
                listParts.Add(part);
                if (part.GetParentBody() != null)
                {
                    while (part.GetParentBody() != null && part.GetParentBody().GetComponent<XdeAsbPart>() != null && part.GetParentBody() != operatorHands.humanRightHand && part.GetParentBody() != operatorHands.humanLeftHand)
                    {
                        part = part.GetParentBody().GetComponent<XdeAsbPart>();
                        listParts.Add(part);
                    }
                }
                else
                {
                    return part;
                }

                if (part.XdeJointType != XdeAsbPart.JointType.Fixed)
                {
                    return part;
                }
                else
                {
                    for (int i = listParts.Count - 1; i >= 0; i--)
                    {
                        if (!await listParts[i].IsWeldedAsync())
                        {
                            return listParts[i];
                        }
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// True for a null part, or when the part and every ancestor on the same upward walk,
        /// stopping at the hands, use a fixed joint. It returns false at the first non-fixed joint
        /// it meets.
        /// </summary>
        private bool CheckIfFixed(XdeAsbPart part)
        {
            if(part == null)
            {
                return true;
            }
            else
            {
                if (part.XdeJointType != XdeAsbPart.JointType.Fixed)
                {
                    return false;
                }
                else
                {
                    while (part.GetParentBody() != null && part.GetParentBody().GetComponent<XdeAsbPart>() != null && part.GetParentBody() != operatorHands.humanRightHand && part.GetParentBody() != operatorHands.humanLeftHand)
                    {
                        part = part.GetParentBody().GetComponent<XdeAsbPart>();
                        if (part.XdeJointType != XdeAsbPart.JointType.Fixed)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Blinks by switching the renderer on or off every blinkingPeriod while the loop flag
        /// stays set. The first pass uses the current phase, and the flag is checked only after
        /// each wait, so a stop takes effect within one period.
        /// </summary>
        public IEnumerator RightHandBlinkOnContact()
        {
            if (!coroutineRH)
            {
                while (loopCoroutineRH)
                {
                    SetOutlineGrab(previousTouchedRight, outlineRight);
                    yield return new WaitForSeconds(blinkingPeriod);
                    outlineRight = !outlineRight;
                }
                coroutineRH = false;
            }
        }

        public IEnumerator LeftHandBlinkOnContact()
        {
            if (!coroutineLH)
            {
                // Marks the left blink as running, so a second LeftHandBlinkOnContact started
                // meanwhile exits at once instead of toggling the same phase too.
                coroutineLH = true;
                while (loopCoroutineLH)
                {
                    SetOutlineGrab(previousTouchedLeft, outlineLeft);
                    yield return new WaitForSeconds(blinkingPeriod);
                    outlineLeft = !outlineLeft;
                }
                coroutineLH = false;
            }
        }

        public override void UpdateVisualGuide(XdeAsbStep step)
        {
            //Pass
        }

        public override void Clear(XdeAsbStep step)
        {

        }

        /// <summary>
        /// Returns false for a null part or a missing renderer, and otherwise whatever the
        /// renderer's AddOutline reports.
        /// </summary>
        public bool AddPartOutlineGrab(XdeAsbPart part)
        {
            if (part == null)
            {
                return false;
            }
            if(outlineRenderer == null)
            {
                return false;
            }
            return (outlineRenderer.AddOutline(part.gameObject));
        }

        /// <summary>
        /// Ignores a null part or a missing renderer, so callers can pass cleared records without
        /// checking them first.
        /// </summary>
        public void DestroyPartOutlineGrab(XdeAsbPart part)
        {
            if(part == null)
            {
                return;
            }
            if(outlineRenderer == null)
            {
                return;
            }
            outlineRenderer.RemoveOutline(part.gameObject);
        }

        /// <summary>
        /// The part is only checked for null. Enable switches the whole renderer, so every outlined
        /// part, held ones included, blinks together.
        /// </summary>
        public void SetOutlineGrab(XdeAsbPart part, bool enabled)
        {

            if(part == null)
            {
                return;
            }
            if(outlineRenderer == null)
            {
                return;
            }
            outlineRenderer.Enable(enabled);
        }
    }
}
