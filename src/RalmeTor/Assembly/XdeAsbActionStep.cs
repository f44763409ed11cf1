/*
 * Runs one action on a scenario as soon as the step activates without delay. The step marks itself
 * complete before the action runs. The action is one of four: enable the configured scenario,
 * deactivate and disable it, reinitialise it, or reset the whole scene. The scene reset waits
 * about one second, reinitialises every scenario and then returns every part to its initial
 * position. The reset paths start from async void wrappers, so Activate returns before they
 * finish. On a primary client, the scene reset runs between AcquireLock and ReleaseLock on the
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Assembly
{

    public class XdeAsbActionStep : XdeAsbStep
    {
        public enum XdeAsbActionType : int
        {
            ACTIVATE = 0,
            DEACTIVATE,
            RESET_ALL,
            RESET
        };

        public XdeAsbActionType type;

        public XdeAsbScenario scenario = default;

        public override void Activate(bool delayed = false)
        {
            base.Activate(delayed);
            // base.Activate runs first, so isActive already holds its decision. A delayed
            // activation only reaches the base class and runs no action.
            if (!delayed && isActive) {
                Complete();
                switch (type) {
                    case XdeAsbActionType.ACTIVATE: // activation de la regulation de la position de l'objet
                        ActivateScenario(scenario);
                        break;
                    case XdeAsbActionType.DEACTIVATE: // desactivation de la regulation de la position de l'objet
                        DeactivateScenario(scenario);
                        break;
                    case XdeAsbActionType.RESET: // reset du scenario specifie
                        ResetScenario(scenario);
                        break;
                    case XdeAsbActionType.RESET_ALL:  // reset de tous les scenarios
                        // RESET_ALL ignores the scenario field and resets every scenario found in
                        // the scene, after a wait of 1.0 second.
                        ResetAllScenariosInDt(1.0f);
                        break;
                    default: break;
                }
            }
        }

        private void ActivateScenario(XdeAsbScenario scenario)
        {
            scenario.enabled = true;
        }

        private void DeactivateScenario(XdeAsbScenario scenario)
        {
            scenario.Deactivate();
            scenario.enabled = false;
        }

        /// <summary>
        /// As an async void method it cannot be awaited, so Activate continues while
        /// ReinitialiseAsync is still running.
        /// </summary>
        private async void ResetScenario(XdeAsbScenario scenario)
        {
            await ResetScenarioAsync(scenario);
        }

        private async Task ResetScenarioAsync(XdeAsbScenario scenario)
        {           
            // parcours de la structure donneur d'ordre pour reinitialiser l'arbre d'execution
            await scenario.ReinitialiseAsync();
        }

        /// <summary>
        /// Works in two phases. All scenarios are reinitialised concurrently, and all of them must
        /// finish before any part is sent back to its initial position.
        /// </summary>
        private async Task ResetAllScenariosAsync()
        {
            if (clientConfig != null && clientConfig.isPrimary) {
                await scene.AcquireLock();
            }

            List<Task> tasks = new List<Task>();
            XdeAsbScenario[] scenarios = FindObjectsOfType<XdeAsbScenario>();
            foreach (var scenario in scenarios)
            {
                tasks.Add(ResetScenarioAsync(scenario));
            }
            await Task.WhenAll(tasks);
            // The same list is reused for the part tasks, so it is cleared to make the second
            // WhenAll wait only on those tasks.
            tasks.Clear();

            XdeAsbPart[] parts = FindObjectsOfType<XdeAsbPart>();
            foreach (var part in parts)
            {
                tasks.Add(part.SetAtInitialPositionAsync());
            }
            await Task.WhenAll(tasks);

            if (clientConfig != null && clientConfig.isPrimary) {
                await scene.ReleaseLock();
            }
        }

        private async void ResetAllScenariosInDt(float dt)
        {
            await ResetAllScenariosInDtAsync(dt);
        }

        private async Task ResetAllScenariosInDtAsync(float dt)
        {
            // delay to synchronize end of bolt tightening and next scenario activation
            var start = DateTime.Now;
            // Yields repeatedly until dt seconds of wall-clock time have passed. With dt = 1.0,
            // the reset starts at least one second after activation. With dt <= 0 the loop is
            // skipped.
            while ((DateTime.Now - start).TotalSeconds < dt) {
                await Task.Yield();
            }

            await ResetAllScenariosAsync();
        }
    }

}
