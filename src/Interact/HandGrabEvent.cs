/*
 * Turns the pose of a tracked hand into open and closed events. Each frame it measures the angle
 * between the palm's direction and each fingertip's direction and averages those angles. When the
 * average stays at or above grabThreshold for longer than grabTimer seconds, onHandClosed fires.
 * When it stays below for that long, onHandOpened fires. The grabbed and ungrabbed flags make each
 * event fire once per transition, and a non-empty clientId limits the check to the client whose
 * injected config id matches.
 */
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Interact
{
    public class HandGrabEvent : MonoBehaviour
    {
        /// <summary>
        /// Angle in degrees that the averaged palm-to-fingertip angle is compared against; values
        /// at or above it count as closed.
        /// </summary>
        [Range(0f, 180f)]
        public int grabThreshold = 110;
        /// <summary>
        /// Seconds the angle must stay on one side of the threshold before an event fires; opening
        /// and closing use the same delay.
        /// </summary>
        public float grabTimer = .1f;

        /// <summary>
        /// Local axes, rotated by the palm and fingertip rotations, whose angle is measured.
        /// </summary>
        public Vector3 palmDir = Vector3.right;
        public Vector3 fingertipsDir = Vector3.right;

        [Tooltip("Client id which triggers the events.")]
        public string clientId = string.Empty;

        public UnityEvent onHandOpened;
        public UnityEvent onHandClosed;

        [Inject]
        private XdeNetwork.ClientConfig xdeClient;

        /// <summary>
        /// Time spent so far on the closed side and on the open side; each is reset to zero
        /// whenever the angle crosses to the other side.
        /// </summary>
        private float grabTime;
        private float ungrabTime;

        /// <summary>
        /// Each flag is set once its event has fired and stays set until the angle crosses back, so
        /// an event is not repeated every frame.
        /// </summary>
        private bool grabbed;
        private bool ungrabbed;

        public Transform palm;
        public Transform[] fingertips;

        // Update is called once per frame
        void Update()
        {
            if (this.clientId.Length > 0)
            {
                if (this.xdeClient.desc.id != this.clientId)
                {
                    return;
                }
            }

            if (this.palm == null)
                return;

            float angle = 0;
            int count = 0;
            for (int i = 0; i < this.fingertips.Length; i++)
            {
                if (this.fingertips[i] != null)
                {
                    angle += Vector3.Angle(this.palm.rotation * this.palmDir, this.fingertips[i].rotation * this.fingertipsDir);
                    count++;
                }
            }

            // With no non-null fingertips the angle stays 0, which is below any positive threshold
            // and so reads as an open hand.
            if (count != 0)
            {
                angle /= count;
            }

            // Example: fingertip angles of 100 and 130 degrees average 115, which is at or above
            // the default 110 and counts as closed.
            if (angle >= this.grabThreshold)
            {
                this.ungrabTime = 0f;
                this.ungrabbed = false;

                if (this.grabbed)
                {
                    return;
                }

                // With deltaTime 0.02 and grabTimer 0.1, the sum first exceeds 0.1 on the sixth
                // frame, and onHandClosed fires then.
                this.grabTime += Time.deltaTime;
                if (this.grabTime > this.grabTimer)
                {
                    this.onHandClosed?.Invoke();
                    this.grabbed = true;
                }
            }
            else if (angle < this.grabThreshold)
            {
                // Crossing to the open side resets the closing timer, so a closed pose must be
                // held without a break to fire.
                this.grabTime = 0f;
                this.grabbed = false;

                if (this.ungrabbed)
                {
                    return;
                }

                this.ungrabTime += Time.deltaTime;
                if (this.ungrabTime > this.grabTimer)
                {
                    this.onHandOpened?.Invoke();
                    this.ungrabbed = true;
                }
            }
        }
    }
}
