using System;
using System.Collections.Generic;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The serializers one plug-in gives the scene serializer and the recorder: Serializers for the
    /// scene file, GlobalRecorders written once when a recording starts, FrameRecorders written every
    /// frame. Where plug-ins register the same type, the one of highest Priority serves it.
    /// </summary>
    public abstract class PluginSerializer
    {
        public virtual float Priority => 1f;

        public abstract Dictionary<Type, IComponentSerializer> Serializers { get; }
        public abstract Dictionary<Type, IComponentSerializer> GlobalRecorders { get; }
        public abstract Dictionary<Type, IComponentSerializer> FrameRecorders { get; }
    }
}
