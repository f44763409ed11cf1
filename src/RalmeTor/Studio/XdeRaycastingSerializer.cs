/*
 * Registers a plugin serializer that contributes no component serializers, global recorders or
 * frame recorders; each property builds a new empty dictionary on every access.
 */
using System;
using System.Collections.Generic;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{    
    public class XdeRaycastingSerializer : PluginSerializer
    {
        public override Dictionary<Type, IComponentSerializer> Serializers => new Dictionary<Type, IComponentSerializer>()
        {
        };

        public override Dictionary<Type, IComponentSerializer> GlobalRecorders => new Dictionary<Type, IComponentSerializer>()
        {            
        };

        public override Dictionary<Type, IComponentSerializer> FrameRecorders => new Dictionary<Type, IComponentSerializer>()
        {
        };
    }
}
