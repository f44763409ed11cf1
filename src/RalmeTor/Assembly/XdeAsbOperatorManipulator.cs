/*
 * Tracks which assembly part each of the left and right manipulators holds, by listening to their
 * attach and detach events. On attach it registers itself in the part's manipulators list (and in
 * its root's) and, on the primary client only, unwelds the part or the nearest suitable ancestor.
 * With pullToDisassemble set, a dismountable part is not freed at attach; FixedUpdate frees it
 * once the tracked body drifts far enough from the physic body. On detach it can re-weld the part
 * and then removes its registrations. Handlers are subscribed in Start and removed in OnDestroy,
 * so the manipulator fields must be assigned before Start runs.
 */
using System.Collections.Generic;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace RalmeTor.Assembly
{
    /**
     * Component detaching parts from their parents when they are grasped by manipulators.
     */
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator Manipulator")]
    public class XdeAsbOperatorManipulator : MonoBehaviour
    {
        /// <summary>
        /// Distance in world units between a tracked body and its physic body above which
        /// FixedUpdate unwelds the held part. The test is strictly greater, so a gap of exactly
        /// 0.25 does nothing.
        /// </summary>
        public float disassembleThreshold = 0.25f;
        /// <summary>
        /// When true, attaching makes the physic body the grasped part's own transform and
        /// detaching sets it to null, so the pull distance is measured from the part itself.
        /// </summary>
        protected bool updatePhysicBodiesAtAttach = true;
        
        [FormerlySerializedAs("graspManipulatorLeft")] public XdeManipulator manipulatorLeft;
        [FormerlySerializedAs("graspManipulatorRight")]
        public XdeManipulator manipulatorRight;
        /// <summary>
        /// On detach, gives the part no parent and welds it again, unless both hands hold the same
        /// part.
        /// </summary>
        public bool weldOnDetach = false;
        public bool pullToDisassemble = false;

        [FormerlySerializedAs("physicPalmLeft")] public Transform physicBodyLeft;
        [FormerlySerializedAs("trackedPalmLeft")] public Transform trackedBodyLeft;
   
        [FormerlySerializedAs("physicPalmRight")] public Transform physicBodyRight;
        [FormerlySerializedAs("trackedPalmRight")] public Transform trackedBodyRight;

        /// <summary>
        /// Null means that hand holds no assembly part. FixedUpdate and the detach handlers rely on
        /// this.
        /// </summary>
        protected XdeAsbPart attachedPartLeft = null;
        protected XdeAsbPart attachedPartRight = null;
        
        /// <summary>
        /// When this is null or not primary, no unwelding happens, either at attach or when
        /// pulling.
        /// </summary>
        [Inject] protected XdeNetwork.ClientConfig clientConfig;
        protected XdeScene scene;

        public XdeAsbPart AttachedPartLeft => attachedPartLeft;
        public XdeAsbPart AttachedPartRight => attachedPartRight;

        protected virtual void Start()
        {
            attachedPartLeft = attachedPartRight = null;
            scene = FindObjectOfType<XdeScene>();
            RegisterEvents();
        }

        protected virtual void OnDestroy()
        {
            UnregisterEvents();
        }

        public virtual void RegisterEvents()
        {
            // Each hand is optional. A missing manipulator is simply not subscribed, and
            // UnregisterEvents applies the same check.
            if (manipulatorLeft != null)
            {
                manipulatorLeft.AttachedEvent += (AttachementLeftEvent);
                manipulatorLeft.DetachedEvent += (DetachementLeftEvent);
            }

            if (manipulatorRight != null)
            {
                manipulatorRight.AttachedEvent += (AttachementRightEvent);
                manipulatorRight.DetachedEvent += (DetachementRightEvent);
            }
        }

        public virtual void UnregisterEvents()
        {
            if (manipulatorLeft != null)
            {
                manipulatorLeft.AttachedEvent -= (AttachementLeftEvent);
                manipulatorLeft.DetachedEvent -= (DetachementLeftEvent);
            }

            if (manipulatorRight != null)
            {
                manipulatorRight.AttachedEvent -= (AttachementRightEvent);
                manipulatorRight.DetachedEvent -= (DetachementRightEvent);
            }
        }

        protected virtual void FixedUpdate()
        {
            if (clientConfig != null && clientConfig.isPrimary && pullToDisassemble)
            {
                if (attachedPartLeft != null)
                {
                    // Both bodies must be assigned while a part is held. For example, tracked at
                    // (0,0,0) and physic at (0,0.3,0) gives 0.3 > 0.25, so the part is unwelded
                    // with pulling true. This repeats on every fixed step while the gap lasts.
                    if (Vector3.Distance(trackedBodyLeft.position, physicBodyLeft.position) >
                        disassembleThreshold)
                        UnweldIfPossible(attachedPartLeft, true);
                }

                if (attachedPartRight != null)
                {
                    if (Vector3.Distance(trackedBodyRight.position, physicBodyRight.position) >
                        disassembleThreshold)
                        UnweldIfPossible(attachedPartRight, true);
                }
            }
        }

        private void AttachementLeftEvent(XdeRigidBody rigidBody)
        {
            // Ignores a repeated attach event for the part already held. The comparison is between
            // the held part and the rigid body's part.
            if (attachedPartLeft != rigidBody.GetComponent<XdeAsbPart>())
            {

                var attachedPart = rigidBody.GetComponent<XdeAsbPart>();
                // Rigid bodies without an XdeAsbPart are ignored, and the hand's attached part
                // stays as it was.
                if (attachedPart != null) 
                {
                    attachedPart.manipulators.Add(this);
                    // Runs after this component is registered on the part and before the part is
                    // recorded as held.
                    UnweldIfPossible(attachedPart);
                    attachedPartLeft = attachedPart;
                    if (updatePhysicBodiesAtAttach)
                        physicBodyLeft = attachedPart.transform;
                   
                    // The root is registered too unless the part is its own root. The detach
                    // handlers remove it under the same condition.
                    var attachedRoot = attachedPart.GetRoot()?.GetComponent<XdeAsbPart>();
                    if (attachedRoot != null && attachedRoot != attachedPart)
                        attachedRoot.manipulators.Add(this);
                }
            }
        }

        private void AttachementRightEvent(XdeRigidBody rigidBody)
        {
            // Mirrors the left handler, using the right-hand fields.
            if (attachedPartRight != rigidBody.GetComponent<XdeAsbPart>()) {
                var attachedPart = rigidBody.GetComponent<XdeAsbPart>(); 
                if (attachedPart != null)
                {
                    attachedPart.manipulators.Add(this);
                    UnweldIfPossible(attachedPart);
                    attachedPartRight = attachedPart;
                    if (updatePhysicBodiesAtAttach)
                        physicBodyRight = attachedPart.transform;
                    
                    var attachedRoot = attachedPart.GetRoot()?.GetComponent<XdeAsbPart>();

                    if (attachedRoot != null && attachedRoot != attachedPart)
                        attachedRoot.manipulators.Add(this);
                }
            }
        }


        // unweld the part, or else the first dismountable parent up to the root
        private void UnweldIfPossible(XdeAsbPart part, bool pulling = false)
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                if (part != null)
                {
                    // if dismountable, unweld it
                    if (part.Dismountable && (!pullToDisassemble || pulling))
                    {
                        // With pullToDisassemble, this branch runs only for calls from FixedUpdate
                        // (pulling true). At attach, a dismountable part falls through to the
                        // parent search instead.
                        part.Unweld();
                        part.isPlaced = false; //reinitialize placement
                    }
                    else //check recursively for parent   
                    {
                        // Moves up one parent body per call, carrying the same pulling flag, until
                        // a part is freed or a part with no parent part is reached.
                        var parent = part.GetParentBody()?.GetComponent<XdeAsbPart>();
                        if (parent != null)
                        {
                            UnweldIfPossible(parent, pulling);
                        }
                        else
                        {
                            // Ends the search at the top part, which is freed only if it is not
                            // placed. For example, with non-dismountable A under B under an
                            // unplaced C, C is unwelded.
                            if (!part.isPlaced)
                                part.Unweld();
                        }
                    }
                }
            }
        }

        private void DetachementLeftEvent(XdeRigidBody rigidBody)
        {
            if (rigidBody != null)
            {
                var part = rigidBody.GetComponent<XdeAsbPart>();
                // Detach events for any part other than the one this hand holds are ignored.
                if (part != null && part == attachedPartLeft)
                {
                    // Skipped when both hands hold the same part, so the hand still grasping it
                    // keeps it free.
                    if (weldOnDetach && attachedPartRight != attachedPartLeft)
                    {
                        // The parent is cleared before welding, so the part is welded on its own
                        // rather than under its former parent.
                        attachedPartLeft.SetParentBody(null);
                        attachedPartLeft.Weld();
                    }
                    attachedPartLeft.manipulators.Remove(this);
                    attachedPartLeft = null;

                    var partRoot = part.GetRoot()?.GetComponent<XdeAsbPart>();
                    if (partRoot != null && partRoot != part)
                        partRoot.manipulators.Remove(this);
                    
                    // Clears the physic body so the next attach sets it to the new part.
                    if (updatePhysicBodiesAtAttach)
                        physicBodyLeft = null;
                }
            }
        }

        private void DetachementRightEvent(XdeRigidBody rigidBody)
        {
            if (rigidBody != null)
            {
                var part = rigidBody.GetComponent<XdeAsbPart>();
                // Mirrors the left handler. The same-part check uses both hands' fields, so it
                // behaves the same from either side.
                if (part != null && part == attachedPartRight)
                {
                    if (weldOnDetach && attachedPartRight != attachedPartLeft)
                    {
                        attachedPartRight.SetParentBody(null);
                        attachedPartRight.Weld();
                    }
                    attachedPartRight.manipulators.Remove(this);
                    attachedPartRight = null;
                    
                    var partRoot = part.GetRoot()?.GetComponent<XdeAsbPart>();
                    if (partRoot != null && partRoot != part)
                        partRoot.manipulators.Remove(this);
                    
                    if (updatePhysicBodiesAtAttach)
                        physicBodyRight = null;
                }
            }
        }
    }
}
