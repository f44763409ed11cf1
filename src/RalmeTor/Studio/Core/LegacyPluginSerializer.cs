using System;
using System.Collections.Generic;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
    /// <summary>
    /// A plug-in that also reads the files of older Studio versions: scene records of versions 4
    /// to 7 by their integer id, frame records of recordings of versions 8.1, 8.2 and 8.5.
    /// </summary>
    public abstract class LegacyPluginSerializer : PluginSerializer
    {
        public abstract Dictionary<int, LegacyComponentSerializer> SerializersV7 { get; }
        public abstract Dictionary<int, LegacyComponentSerializer> SerializersV6 { get; }
        public abstract Dictionary<int, LegacyComponentSerializer> SerializersV5 { get; }
        public abstract Dictionary<int, LegacyComponentSerializer> SerializersV4 { get; }
        public abstract Dictionary<Type, IComponentSerializer> FrameRecordersV85 { get; }
        public abstract Dictionary<Type, IComponentSerializer> FrameRecordersV82 { get; }
        public abstract Dictionary<Type, IComponentSerializer> FrameRecordersV81 { get; }

        /// <summary>The id table of a scene version from 4 to 7, empty for any other.</summary>
        public Dictionary<int, LegacyComponentSerializer> LegacySerializers(int version)
        {
            switch (version)
            {
                case 7: return SerializersV7;
                case 6: return SerializersV6;
                case 5: return SerializersV5;
                case 4: return SerializersV4;
                default: return new Dictionary<int, LegacyComponentSerializer>();
            }
        }
    }
}
