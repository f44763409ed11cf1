/*
 * Writes and reads the environment marker's template index as two ints, a version and then the
 * index, through the xde_int helpers. Size, Serialize and Deserialize must keep that same order.
 * Each returns the number of bytes it covered, so the caller can advance its offset.
 */
using UnityEngine;
using xde_types;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The environment marker: the index of its template in EnvironmentManager.environmentTemplates
    /// (-1 for the empty placeholder), after a version.
    /// </summary>
    public class EnvironmentSingletonSerializer : SerializerV8.ComponentSerializer<EnvironmentSingleton>
    {
        /// <summary>
        /// Format version written first; Deserialize accepts only 0.
        /// </summary>
        static int version = 0;

        public override int Size(EnvironmentSingleton env)
        {
            int templateId = env.TemplateId;
            return xde_int.size(ref version) + xde_int.size(ref templateId);
        }

        public override int Serialize(byte[] dest, EnvironmentSingleton env, int offset)
        {
            int initialOffset = offset;
            offset += xde_int.serialize(dest, version, offset);
            offset += xde_int.serialize(dest, env.TemplateId, offset);
            // Returns the bytes written, not the new offset: if the two ints take 8 bytes from
            // offset 10, it returns 8, not 18.
            return offset - initialOffset;
        }

        public override int Deserialize(byte[] src, EnvironmentSingleton env, int offset)
        {
            int initialOffset = offset;
            // templateId starts at -1 but is only stored after a supported version has been read.
            int loadedVersion = 0, templateId = -1;
            offset += xde_int.deserialize(src, ref loadedVersion, offset);
            // An unknown version stops right after the version int, so the count returned covers
            // only that int and env keeps its current TemplateId.
            if (loadedVersion != 0)
            {
                Debug.LogError("Cannot deserialize EnvironmentSingleton : version " + loadedVersion + " not supported");
                return offset - initialOffset;
            }
            offset += xde_int.deserialize(src, ref templateId, offset);
            env.TemplateId = templateId;
            return offset - initialOffset;
        }
    }
}

namespace RalmeTor.Studio.SerializerV7
{
    /// <summary>V7 scene files hold the environment marker in the same layout.</summary>
    public class EnvironmentSingletonSerializer : Studio.EnvironmentSingletonSerializer { }
}
