/*
 * Registers recorders with the plugin serializer: KeysComponent and CustomSessionData get global
 * recorders, while component serializers and per-frame recorders stay empty. Each property builds
 * a new dictionary on every read, so changes to a returned dictionary are not kept.
 */
using System;
using System.Collections.Generic;
using RalmeTor.Studio;
using RalmeTor.Studio.SerializerV8;

namespace XRTwin
{
    public class XRTwinCustomSerializer : PluginSerializer
    {
        public override Dictionary<Type, IComponentSerializer> Serializers
        {
            get
            {
                return new Dictionary<Type, IComponentSerializer>();
            }
        }

        public override Dictionary<Type, IComponentSerializer> GlobalRecorders => new Dictionary<Type, IComponentSerializer>() 
        {
            { typeof(KeysComponent), new KeyComponentRecorder()},
            { typeof(CustomSessionData), new SessionComponentRecorder() }
        };

        public override Dictionary<Type, IComponentSerializer> FrameRecorders => new Dictionary<Type, IComponentSerializer>();

    }
}
