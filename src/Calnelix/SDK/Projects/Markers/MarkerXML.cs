/*
 * Holds one marker's numeric ID together with its position, rotation and scale; every value is set
 * once in the constructor and is read-only to callers.
 */
using Calnelix.SDK.Maths;

namespace Calnelix.SDK.Projects.Markers
{
    public class MarkerXML
    {
        public MarkerXML(int iId, Vector3D iPosition, Quaternion3D iRotation, Vector3D iScale)
        {
            ID = iId;
            Position = iPosition;
            Rotation = iRotation;
            Scale = iScale;
        }

        public Vector3D Position { get; private set; }
        public Quaternion3D Rotation { get; private set; }
        public Vector3D Scale { get; private set; }
        public int ID { get; private set; }
    }
}
