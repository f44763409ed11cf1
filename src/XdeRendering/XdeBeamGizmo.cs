/*
 * Draws scene-view gizmos for the sibling circular beam: at each graphical node, three red, green
 * and blue lines, each running from the node's position to the node's displacement applied to the
 * matching scaled world axis.
 */
using UnityEngine;
using RalmeTor.Core;

namespace XdeRendering
{
[RequireComponent(typeof(XdeCircularBeam))]
public class XdeBeamGizmo : MonoBehaviour
{
    public float frameSize = 0.1f;

    private XdeCircularBeam beam;
    
    public void OnDrawGizmos()
    {
        if (beam == null)
        {
            beam = GetComponent<XdeCircularBeam>();
        }

        if (beam == null)
        {
            return;
        }

        var positions = beam.GraphicalPositions;
        // Beams with fewer than two positions draw nothing.
        if (positions == null || positions.Length < 2)
        {
            return;
        }
        
        var X = frameSize * Vector3.right;
        var Y = frameSize * Vector3.up;
        var Z = frameSize * Vector3.forward;

        foreach (var d in positions)
        {
            var p = d.position;
            Gizmos.color = Color.red;
            Gizmos.DrawLine(p, d * X);
            Gizmos.color = Color.green;
            Gizmos.DrawLine(p, d * Y);
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(p, d * Z);
        }
    }
}
}
