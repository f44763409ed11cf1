/*
 * Maps the studio demo component types to their current serializers and recorders, and maps
 * integer keys to the version 7 and version 6 legacy serializers used for older data.
 */
using System;
using System.Collections.Generic;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
    public class XdeStudioDemoSerializer : LegacyPluginSerializer
    {
        public override float Priority => 2.9f;

        /// <summary>
        /// Each getter builds a new dictionary on every access, so changes a caller makes to a
        /// returned map are not kept. CameraOpenGLGenerator is served here by the version 7
        /// CameraPopupGenerationSerializer.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> Serializers => new Dictionary<Type, IComponentSerializer>()
        {
            { typeof(EnvironmentSingleton), new EnvironmentSingletonSerializer() },
            { typeof(CameraOpenGLGenerator), new SerializerV7.CameraPopupGenerationSerializer() },
            { typeof(XdeManipulatorComplement), new XdeManipulatorComplementSerializer() },
            { typeof(XdeSteamVrVelocityManipulator), new XdeSteamVrVelocityManipulatorSerializer() },
        };

        /// <summary>
        /// PlayerManager is recorded once as a global recorder, not per frame.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> GlobalRecorders => new Dictionary<Type, IComponentSerializer>()
        {
            { typeof(PlayerManager), new PlayerManagerSerializer() },
        };

        public override Dictionary<Type, IComponentSerializer> FrameRecorders => new Dictionary<Type, IComponentSerializer>()
        {
        };

        /// <summary>
        /// Each integer key pairs a legacy serializer with its component type. Key 80 appears in
        /// both the version 7 and version 6 maps, each time with that version's camera serializer.
        /// </summary>
        public override Dictionary<int, LegacyComponentSerializer> SerializersV7 => new Dictionary<int, LegacyComponentSerializer>()
        {
            { 80, new LegacyComponentSerializer(new SerializerV7.CameraPopupGenerationSerializer(), typeof(CameraOpenGLGenerator)) },
            { 83, new LegacyComponentSerializer(new SerializerV7.XdeManipulatorComplementSerializer(), typeof(XdeManipulatorComplement)) },
            { 89, new LegacyComponentSerializer(new SerializerV7.XdeSteamVrVelocityManipulatorSerializer(), typeof(XdeSteamVrVelocityManipulator)) },
            { 96, new LegacyComponentSerializer(new SerializerV7.EnvironmentSingletonSerializer(), typeof(EnvironmentSingleton)) },
        };

        public override Dictionary<int, LegacyComponentSerializer> SerializersV6 => new Dictionary<int, LegacyComponentSerializer>()
        {
            { 80, new LegacyComponentSerializer(new SerializerV6.CameraPopupGenerationSerializer(), typeof(CameraOpenGLGenerator)) },
        };

        /// <summary>
        /// Versions 5 and 4 register nothing for these components.
        /// </summary>
        public override Dictionary<int, LegacyComponentSerializer> SerializersV5 => new Dictionary<int, LegacyComponentSerializer>()
        {
        };
        public override Dictionary<int, LegacyComponentSerializer> SerializersV4 => new Dictionary<int, LegacyComponentSerializer>()
        {
        };

        /// <summary>
        /// The versioned frame recorder maps are empty, like FrameRecorders above.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> FrameRecordersV85 => new Dictionary<Type, IComponentSerializer>()
        {};
        public override Dictionary<Type, IComponentSerializer> FrameRecordersV82 => new Dictionary<Type, IComponentSerializer>()
        {};
        public override Dictionary<Type, IComponentSerializer> FrameRecordersV81 => new Dictionary<Type, IComponentSerializer>()
        {};
    }
}
