/*
 * Tells the recording framework which serializer handles each component type for every file-format
 * generation. Only XdePosture and MoticonSole frames are covered; global, per-component and the V4
 * to V7 legacy tables are empty. Each getter builds a new dictionary with fresh serializer
 * instances on every access, so callers share no state between lookups.
 */
using System;
using System.Collections.Generic;

using RalmeTor.Ergo;
using RalmeTor.Ergo.Device;

namespace RalmeTor.Studio
{
    using SerializerV8;

    /// <summary>
    /// The `using SerializerV8` inside the namespace makes an unqualified XdePostureRecorder refer
    /// to the SerializerV8 class; the V7 one must be named explicitly.
    /// </summary>
    public class XdeErgoSerializer : LegacyPluginSerializer

    {
        public override Dictionary<Type, IComponentSerializer> Serializers
        {
            get
            {
                return new Dictionary<Type, IComponentSerializer>();
            }
        }

        public override Dictionary<Type, IComponentSerializer> GlobalRecorders
        {
            get
            {
                return new Dictionary<Type, IComponentSerializer>();
            }
        }

        /// <summary>
        /// Current frames record both postures and Moticon soles, with the array-header format.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> FrameRecorders
        {
            get
            {
                return new Dictionary<Type, IComponentSerializer>
                {
                    { typeof(XdePosture), new XdePostureRecorder() },
                    { typeof(MoticonSole), new XdeMoticonSoleRecorder() },
                };
            }
        }

        public override Dictionary<int, LegacyComponentSerializer> SerializersV7
        {
            get
            {
                return new Dictionary<int, LegacyComponentSerializer>();
            }
        }

        public override Dictionary<int, LegacyComponentSerializer> SerializersV6
        {
            get
            {
                return new Dictionary<int, LegacyComponentSerializer>();
            }
        }

        public override Dictionary<int, LegacyComponentSerializer> SerializersV5
        {
            get
            {
                return new Dictionary<int, LegacyComponentSerializer>();
            }
        }

        public override Dictionary<int, LegacyComponentSerializer> SerializersV4
        {
            get
            {
                return new Dictionary<int, LegacyComponentSerializer>();
            }
        }

        /// <summary>
        /// V85 files carry only postures, still in the array-header format.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> FrameRecordersV85
        {
            get
            {
                return new Dictionary<Type, IComponentSerializer>
                {
                    { typeof(XdePosture), new XdePostureRecorder() },
                };
            }
        }

        /// <summary>
        /// V82 reads postures in the headerless layout: a version int followed by 46 doubles.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> FrameRecordersV82
        {
            get
            {
                return new Dictionary<Type, IComponentSerializer>
                {
                    { typeof(XdePosture), new SerializerV7.XdePostureRecorder() },
                };
            }
        }

        /// <summary>
        /// Same headerless posture layout as V82.
        /// </summary>
        public override Dictionary<Type, IComponentSerializer> FrameRecordersV81
        {
            get
            {
                return new Dictionary<Type, IComponentSerializer>
                {
                    { typeof(XdePosture), new SerializerV7.XdePostureRecorder() },
                };
            }
        }
    }
}
