/*
 * Registers the serializers for three point-cloud component types: SerializerV8 classes keyed by
 * component Type, and SerializerV7 classes keyed by an integer id and wrapped together with the
 * Type they handle. All the other tables are empty. Every property builds a new dictionary with
 * new serializer instances each time it is read, so no state is shared between reads.
 */
using System;
using System.Collections.Generic;
using RalmeTor.Studio.SerializerV8;
using RalmeTor.Studio.SerializerV7;

namespace RalmeTor.Studio 
{
    public class OctopclSerializer : LegacyPluginSerializer
    {
        public override Dictionary<Type, IComponentSerializer> Serializers
        {
            // Each key must be the exact component type that its paired serializer is generic
            // over; a component type with no entry here gets no V8 serializer from this plugin.
            get => new Dictionary<Type, IComponentSerializer>
            {
                {typeof(cysario.unity.OctopclTreeServer), new SerializerV8.OctopclTreeServerSerializer()},
                {typeof(cysario.unity.OctopclAppearance), new SerializerV8.OctopclAppearanceSerializer()},
                {typeof(cysario.unity.OctopclTreeCollider), new SerializerV8.OctopclTreeColliderSerializer() }
            };
        }

        public override Dictionary<Type, IComponentSerializer> GlobalRecorders => new Dictionary<Type, IComponentSerializer>
        {
        };
        
        public override Dictionary<Type, IComponentSerializer> FrameRecorders => new Dictionary<Type, IComponentSerializer>
            {
            };

        /// <summary>
        /// The integer key selects which V7 serializer reads a record, and each wrapper carries the
        /// component type it fills in; keys only need to be unique, and their order in the source
        /// does not matter.
        /// </summary>
        public override Dictionary<int, LegacyComponentSerializer> SerializersV7 => new Dictionary<int, LegacyComponentSerializer>
        {
            {250, new LegacyComponentSerializer(new SerializerV7.OctopclTreeServerSerializer(), typeof(cysario.unity.OctopclTreeServer))},
            {252, new LegacyComponentSerializer(new SerializerV7.OctopclAppearanceSerializer(), typeof(cysario.unity.OctopclAppearance))},
            {251, new LegacyComponentSerializer(new SerializerV7.OctopclTreeColliderSerializer(), typeof(cysario.unity.OctopclTreeCollider))}
        };

        /// <summary>
        /// An empty table means this plugin supplies nothing for that format or recorder.
        /// </summary>
        public override Dictionary<int, LegacyComponentSerializer> SerializersV6 => new Dictionary<int, LegacyComponentSerializer>{};

        public override Dictionary<int, LegacyComponentSerializer> SerializersV5 => new Dictionary<int, LegacyComponentSerializer> { };

        public override Dictionary<int, LegacyComponentSerializer> SerializersV4 => new Dictionary<int, LegacyComponentSerializer> { };

        public override Dictionary<Type, IComponentSerializer> FrameRecordersV85 => new Dictionary<Type, IComponentSerializer>
        {
        };

        public override Dictionary<Type, IComponentSerializer> FrameRecordersV82 => new Dictionary<Type, IComponentSerializer>
        {
        };

        public override Dictionary<Type, IComponentSerializer> FrameRecordersV81 => new Dictionary<Type, IComponentSerializer>
        {
        };
    }
}
