/*
 * Step that switches a Cartesian coupling on or off. On the first FixedUpdate where the step is
 * active, uncompleted and the simulation is ACTIVE, it records the coupling's enabled flag,
 * applies robotMode and completes. UndoAsync restores the recorded flag. In Standby the flag is
 * re-recorded every tick and the step never completes.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Step")]
    public class XdeAsbRobotStep : XdeAsbStep
    {
        public enum RobotMode : int
        {
            Standby = 0,
            CouplingEnabled,
            CouplingDisabled
        };

        [HideInInspector]
        public RobotMode robotMode = RobotMode.Standby;

        public XdeCartesianPDcoupling robotCoupling = default;

        protected bool initialCartesianCouplingActivation;

        protected override void FixedUpdate()
        {
            // The check comes before base.FixedUpdate, so a forbidden update also skips the base
            // class's own update.
            if (UpdateForbidden) { return; }
            
            base.FixedUpdate();

            if (isActive && !isCompleted && simulationState == RalmeTor.Core.SIMULATION_STATE.ACTIVE)
            {
                if (robotCoupling == null) {
                    return;
                }
                // Memoriser les modalites avant l'etape
                initialCartesianCouplingActivation = robotCoupling.CouplingEnabled;

                // Application etape
                if(robotMode == RobotMode.CouplingEnabled)
                {
                    robotCoupling.EnableCoupling(true);
                    Complete();                    
                }
                else if (robotMode == RobotMode.CouplingDisabled)
                {
                    robotCoupling.EnableCoupling(false);
                    Complete();
                }
            }
        }

        public override async Task UndoAsync()
        {
            // on revient dans l'etat initial
            if (robotCoupling != null) {
                // The flag is restored on every client, not only the primary one.
                robotCoupling.EnableCoupling(initialCartesianCouplingActivation);
            }
            Uncomplete();

            // this function isn't asynchronous, but we need an "await" in this function
            await Task.FromResult(0);
        }
    }
}
