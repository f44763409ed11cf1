// Stand-in for the Unity Splines package: Spline, the curve type named by Interact's spline-change callbacks.
namespace UnityEngine.Splines
{
    public class Spline
    {
    }
}
