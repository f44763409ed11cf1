using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// A visual guide of the scenario that the plain step refreshes leave out (XdeAsbScenario.StepUpdate);
    /// it keeps the base guide's behaviour.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Alignment Animation")]
    public class XdeAsbAlignmentAnimation : XdeAsbVisualGuide
    {
    }
}
