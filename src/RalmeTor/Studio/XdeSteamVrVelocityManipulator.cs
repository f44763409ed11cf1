using UnityEngine;
using RalmeTor.Core;
using xde_types;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The velocity device of a SteamVR manipulator: which velocity degree of freedom each
    /// controller axis drives (slots 0 to 3: left X, left Y, right X, right Y), and the linear and
    /// angular gains applied to them. The controllers themselves are a device this machine
    /// doesn't have: the velocity stays the one written to the provider.
    /// </summary>
    public class XdeSteamVrVelocityManipulator : XdeVelocityProvider
    {
        public enum VelocityDoF { NONE, TX, TY, TZ, RX, RY, RZ }

        public VelocityDoF[] VelocityDoFs = new VelocityDoF[4];
        public float linearScale = 1.0f;
        public float angularScale = 1.0f;
    }

    /// <summary>The gains then the four axis assignments, after a version.</summary>
    public class XdeSteamVrVelocityManipulatorSerializer : SerializerV8.ComponentSerializer<XdeSteamVrVelocityManipulator>
    {
        static int version = 0;

        public override int Size(XdeSteamVrVelocityManipulator m)
        {
            int size = xde_int.size(ref version) + xde_float.size(ref m.linearScale) + xde_float.size(ref m.angularScale);
            for (int i = 0; i < 4; i++)
            {
                int dof = (int)m.VelocityDoFs[i];
                size += xde_int.size(ref dof);
            }
            return size;
        }

        public override int Serialize(byte[] dest, XdeSteamVrVelocityManipulator m, int offset)
        {
            int initialOffset = offset;
            offset += xde_int.serialize(dest, version, offset);
            offset += xde_float.serialize(dest, m.linearScale, offset);
            offset += xde_float.serialize(dest, m.angularScale, offset);
            for (int i = 0; i < 4; i++)
                offset += xde_int.serialize(dest, (int)m.VelocityDoFs[i], offset);
            return offset - initialOffset;
        }

        public override int Deserialize(byte[] src, XdeSteamVrVelocityManipulator m, int offset)
        {
            int initialOffset = offset;
            int loadedVersion = 0;
            offset += xde_int.deserialize(src, ref loadedVersion, offset);
            if (loadedVersion != 0)
            {
                Debug.LogError("Cannot deserialize XdeSteamVrVelocityManipulator : version " + loadedVersion + " not supported");
                return offset - initialOffset;
            }
            offset += xde_float.deserialize(src, ref m.linearScale, offset);
            offset += xde_float.deserialize(src, ref m.angularScale, offset);
            for (int i = 0; i < 4; i++)
            {
                int dof = 0;
                offset += xde_int.deserialize(src, ref dof, offset);
                m.VelocityDoFs[i] = (XdeSteamVrVelocityManipulator.VelocityDoF)dof;
            }
            return offset - initialOffset;
        }
    }
}

namespace RalmeTor.Studio.SerializerV7
{
    /// <summary>V7 scene files hold the SteamVR manipulator in the same layout.</summary>
    public class XdeSteamVrVelocityManipulatorSerializer : Studio.XdeSteamVrVelocityManipulatorSerializer { }
}
