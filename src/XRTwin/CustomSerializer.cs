/*
 * Registers this plugin's component serializers by component type: image, audio and video steps,
 * settings and the combined mesh. It registers no global or frame recorders.
 */
using System;
using System.Collections.Generic;

using RalmeTor.Studio;
using RalmeTor.Studio.SerializerV8;

namespace XRTwin
{
    public class CustomSerializer : PluginSerializer
    {
        public override float Priority => 2.5f;

        /// <summary>
        /// Expression-bodied, so each read builds a new dictionary with new serializer instances.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> Serializers => new Dictionary<Type, IComponentSerializer>
        {
            { typeof(AsbImage), new AsbImageSerializer() },
            { typeof(AsbAudio), new AsbAudioSerializer() },
            { typeof(AsbVideo), new AsbVideoSerializer() },
            { typeof(XRTwin.Settings.SettingsController), new SettingsSerializer() },
            { typeof(xde.unity.combinedmesh.OptimizedCombinedMesh),new OptimizedCombinedMeshSerializer()},
        };

        public override Dictionary<Type, IComponentSerializer> GlobalRecorders => new Dictionary<Type, IComponentSerializer>
        {
        };

        public override Dictionary<Type, IComponentSerializer> FrameRecorders => new Dictionary<Type, IComponentSerializer>
        {
        };
    }
}
