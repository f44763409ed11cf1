/*
 * Acts as a scenario step whose completion is a logical function of its dependencies' completion.
 * On each FixedUpdate where updates are allowed, it recomputes isCompleted with the chosen test.
 * It then calls Complete or Undo when that value differs from the one last acted on.
 */
using UnityEngine;
using UnityEngine.Events;
using RalmeTor.Core;
using XdeNetwork;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Logical Operator")]
    public class XdeAsbLogicalOperator : XdeAsbStep
    {
        public enum LogicTest { AND=0, OR=1, XOR=2, NOR=3, XNOR=4, NAND=5, NOT=6 }

        public XdeAsbLogicalOperator.LogicTest logicTest = XdeAsbLogicalOperator.LogicTest.AND;

        /// <summary>
        /// Completion value last acted on; Start seeds it so the first tick does not fire for the
        /// initial state.
        /// </summary>
        private bool previousState;

        protected override void Start()
        {
            base.Start();
            // Marked active here, since CheckDependenciesForActivation never activates it.
            isActive = true;
            previousState = isCompleted;
        }

        protected override void FixedUpdate()
        {
            //Don't update if the client has not control
            if (UpdateForbidden) return;

            TestDependenciesForCompletion();
            if (previousState != isCompleted)
            {
                if(isCompleted)
                {
                    this.Complete();
                } else
                {
                    this.Undo();
                }
                previousState = isCompleted;
            }
        }

        /// <summary>
        /// Sets isCompleted and returns whether it differs from previousState; FixedUpdate updates
        /// previousState only after calling Complete or Undo.
        /// </summary>
        public bool TestDependenciesForCompletion()
        {
            if(logicTest==LogicTest.AND)
            {
                isCompleted = true;
                foreach (var dependency in dependencies)
                {
                    if (!dependency.IsCompleted)
                    {
                        isCompleted = false;
                        break;
                    }
                }
            } else if(logicTest == LogicTest.OR)
            {
                isCompleted = false;
                foreach (var dependency in dependencies)
                {
                    if (dependency.IsCompleted)
                    {
                        isCompleted = true;
                        break;
                    }
                }
            } else if(logicTest == LogicTest.XOR)
            {
                // XOR means exactly one dependency completed, not odd parity: of three
                // dependencies, one completed gives true but three give false.
                isCompleted = false;
                int completedCount = 0;
                foreach (var dependency in dependencies)
                {
                    if (dependency.IsCompleted)
                    {
                        completedCount++;
                    }
                }
                if(completedCount==1)
                {
                    isCompleted = true;
                }
            } else if(logicTest == LogicTest.NOR || logicTest == LogicTest.NOT)
            {
                // NOT is treated as NOR: true only when no dependency is completed.
                isCompleted = true;
                foreach (var dependency in dependencies)
                {
                    if (dependency.IsCompleted)
                    {
                        isCompleted = false;
                    }
                }
            } else if(logicTest == LogicTest.XNOR)
            {
                isCompleted = false;
                int completedCount = 0;
                foreach (var dependency in dependencies)
                {
                    if (dependency.IsCompleted)
                    {
                        completedCount++;
                    }
                }
                // True when all or none are completed; with no dependencies both hold, so the
                // result is true.
                if (completedCount == 0 || completedCount== dependencies.Count)
                {
                    isCompleted = true;
                }
            }else if(logicTest==LogicTest.NAND)
            {
                // True once any dependency is incomplete; with no dependencies it stays false,
                // whereas AND gives true and OR false.
                isCompleted = false;
                foreach (var dependency in dependencies)
                {
                    if (!dependency.IsCompleted)
                    {
                        isCompleted = true;
                        break;
                    }
                }
            }
            if (previousState != isCompleted) return true;
            else return false;
        }

        public override bool CheckDependenciesForActivation()
        {
            return false;
        }
    }
}
