/*
 * Completes an active step a fixed time after activation. FixedUpdate starts a one-shot coroutine
 * that waits tempo seconds and then calls Complete. Deactivate, Reinitialise and UndoAsync stop
 * any pending coroutine; Reinitialise also uncompletes and deactivates the step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using System.Threading.Tasks;

namespace RalmeTor.Assembly
{

    [AddComponentMenu("XDE/Assembly/Xde Asb Delay")]
    public class XdeAsbTempo : XdeAsbStep
    {
        /// <summary>
        /// Seconds given to WaitForSeconds, so the delay follows Unity's scaled time.
        /// </summary>
        public float tempo = 1f;
        /// <summary>
        /// A null value lets FixedUpdate start a new timer.
        /// </summary>
        [SerializeField] private Coroutine coroutine;

        /// <summary>
        /// At most one timer runs per activation, and only while the step is not completed.
        /// </summary>
        protected override void FixedUpdate()
        {
            if (UpdateForbidden)
                return;
            base.FixedUpdate();
            if (isActive && !isCompleted && coroutine == null)
            {
                coroutine = StartCoroutine(CompleteInDt(tempo));
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
        }

        private IEnumerator CompleteInDt(float dt)
        {
            yield return (new WaitForSeconds(dt));
            Complete();
        }

        public override void Reinitialise()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            Uncomplete();
            Deactivate();
        }

        /// <summary>
        /// The step uncompletes but stays active, so FixedUpdate starts a full new delay.
        /// </summary>
        public override async Task UndoAsync()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }
            Uncomplete();
            await Task.FromResult(0);
        }
    }
}
