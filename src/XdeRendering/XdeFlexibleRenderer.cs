using UnityEngine;
using xde.unity.math;

namespace XdeRendering
{
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[DisallowMultipleComponent]
public abstract class XdeFlexibleRenderer : MonoBehaviour
{
    /// <summary>
    /// Radius of the drawn tube. Setting it replaces the beam-provided value.
    /// </summary>
    public abstract float Radius { get; set; }
    /** generic interface for displaying positions as lines */
    public abstract void SetPositions(Displacement[] pos);
    public abstract void SetPositions(xde_types.core.beam_positions pos);
    /** used to hide nodes around extremities */
    public abstract void SetHiddenNodes(int hidden_start, int hidden_end);
}

}
