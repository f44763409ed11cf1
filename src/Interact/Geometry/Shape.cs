using UnityEngine;

namespace Interact.Geometry
{
    /// <summary>
    /// A shape found on a mesh face, in the mesh's local space. A circle has its centre, its axis and its rim in
    /// m_lines (closed, so m_lines[0] is on the rim); a half is one straight edge, its two ends in m_lines; a polygon
    /// is a many-sided outline, its corners in m_lines (closed), its centre and the face normal as axis.
    /// </summary>
    public class Shape
    {
        public enum Type
        {
            Circle,
            Half,
            Polygon
        }

        public Type m_type;
        public Vector3 m_center;
        public Vector3 m_axis;
        public Vector3[] m_lines;
    }
}
