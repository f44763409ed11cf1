using UnityEngine;
using xde_types;

using RalmeTor.Studio.SerializerV8;

namespace XRTwin
{
    /// <summary>
    /// Writes the project's physics engine preset with the scene, once (the settings controller is a
    /// singleton): a version, then the preset as an int. Reading it applies the preset again.
    /// </summary>
    public class SettingsSerializer : ComponentSerializer<XRTwin.Settings.SettingsController>
    {
        private static int s_version = 0;

        public override bool IsSingleton()
        {
            return true;
        }

        public override int Size(XRTwin.Settings.SettingsController p_value)
        {
            int preset = p_value.PhysicPreset;
            return xde_int.size(ref s_version) + xde_int.size(ref preset);
        }

        public override int Serialize(byte[] p_dest, XRTwin.Settings.SettingsController p_value, int p_offset)
        {
            int offset = p_offset;
            p_offset += xde_int.serialize(p_dest, s_version, p_offset); // Version
            p_offset += xde_int.serialize(p_dest, p_value.PhysicPreset, p_offset); // Preset
            return p_offset - offset;
        }

        public override int Deserialize(byte[] p_src, XRTwin.Settings.SettingsController p_value, int p_offset)
        {
            int offset = p_offset;
            int version = 0;
            p_offset += xde_int.deserialize(p_src, ref version, p_offset); // Version
            if (0 != version)
            {
                Debug.LogError($"Cannot deserialize SettingsController : version {version} not supported");
                return p_offset - offset;
            }
            int preset = 0;
            p_offset += xde_int.deserialize(p_src, ref preset, p_offset); // Preset
            p_value.PhysicPreset = preset;
            return p_offset - offset;
        }
    }
}
