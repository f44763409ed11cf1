using UnityEngine;
using System.Collections.Generic;

using RalmeTor.Haptic;

using SerializerV8 = RalmeTor.Studio.SerializerV8;

using System;
namespace RalmeTor.Studio {


    //
    // This class defines how to encode and decode data to and from the binary file of Studio.
    // Details as to the meaning of each component write serializer are left to the end user.
    // It is suggested to keep backwards and forwards compatibility where such legacy remains.
    //
    // The first step in serialization is to define the component serializers for your plugin.
    // This is a modular system (L2 serializers) and "components" usually refer to Unity components,
    // but may also refer to RalmeTor components which define a unit of 'state'
    // in the virtual world.
    //
    // In the case of L2 serialization, the fundamental unit is the interface IComponentSerializer<T>,
    // where T is the concrete (sub-)type of the component serialized.
    //
    // The must implement the following:
    // - An int Version property indicating the serializer version (used in de/serialization of the Tape)
    // - A Size(T) method returning the number of bytes the serialization of the component of type T will occupy
    // - A Deserialize(byte[] src, T dest, offset) method which deserializes one instance of component
    //   of type T from the buffer src, starting at position (offset), writing results to dest. Returns number of bytes traversed in src.
    // - A Serialize(byte[] dest, T item, offset) method which serializes from item into the buffer dest, starting at position (offset). Returns number of bytes traversed in dest.
    // - A Type(..) method which returns the RTTI type of T


    /// <summary>
    /// Utility class for plugin contents serialization.
    /// </summary>
    public class XdeHapticSerializer : LegacyPluginSerializer {

        //
        // The dictionary of serializers tells Studio how it knows how to read and write the components of your plugin
        // from and onto disk.
        //
        // The keys of this dictionary are RTTI types, the values are instances of SerializerV8.IComponentSerializer
        // (the V8 implements improved functionality over previous serialization mechanisms, such as more appropriate
        //  handling of the scene tree and functions to read sequential scalars into arrays instead of one by one).
        //
        // Every time Studio comes across an instance of a component for which it has an entry in this dictionary
        // it invokes the corresponding serializer to actually read or write it to the file.
        public override Dictionary<Type, SerializerV8.IComponentSerializer> Serializers {
            // Each call builds a fresh dictionary with fresh serializer instances, so callers
            // never share mutable state through this property. Every component type the plugin
            // wants written to a scene file needs an entry here.
            get {
                // Adding a type here without a matching V7 entry means files saved by version 7 of
                // Studio lose that component on load.
                return new Dictionary<Type, SerializerV8.IComponentSerializer>() {
                    { typeof(XdeVirtuose), new SerializerV8.XdeVirtuoseSerializer() },
                    { typeof(XdeHapticManipulator), new SerializerV8.XdeHapticManipulatorSerializer() },
                    { typeof(XdeVirtuoseButtonListener), new SerializerV8.XdeVirtuoseButtonListenerSerializer() },
					{ typeof(XdeVirtuoseGripperController), new SerializerV8.XdeVirtuoseGripperControllerSerializer()}
                };
            }
        }

        //
        // Additionnally, components may write Global Recorders, which record events independantly of the frame
        // (which occur even when the tape is not playing).
        // For example, the PedestalController records the result of GetJointOrientation() when this function
        // is called, independently of the value of the Tape's frame counter.
        //
        // *** ATTENTION ***
        // The use of Global Recorders is discouraged for serialization of the scene. The objects in the file are of type
        // LegacyGlobalHistoryRecorder and are _not_ deserialized by default, taking up memory to no avail. To deserialize
        // them, one must bind RalmeTor.Core.Tape.State.RecordEnter with a function reseting the instance to a default state.
        public override Dictionary<Type, SerializerV8.IComponentSerializer> GlobalRecorders {
            get {
                // Empty on purpose: this plugin records no global events, so nothing of this kind
                // is written or read back.
                return new Dictionary<Type, SerializerV8.IComponentSerializer>() { };
            }
        }

        //
        // Frame Recorders are components which update their state every time the tape's frame counter changes.
        public override Dictionary<Type, SerializerV8.IComponentSerializer> FrameRecorders {
            get {
                // Empty: none of the haptic components change their state per tape frame.
                return new Dictionary<Type, SerializerV8.IComponentSerializer>() { };
            }
        }

        // Serializers for version 7 of Studio
        // These only need to be given for backwards compatiblity. If casting from legacy version is not supported, return an empty dict.
        public override Dictionary<int, SerializerV8.LegacyComponentSerializer> SerializersV7 {
            get {
                // The integer keys are the component ids found in version 7 files; they must stay
                // stable, since an old file names its components only by these numbers. Each
                // legacy serializer is paired with the concrete type it fills in.
                return new Dictionary<int, SerializerV8.LegacyComponentSerializer>(){
                    {150, new SerializerV8.LegacyComponentSerializer(new SerializerV7.XdeVirtuoseSerializer(), typeof(XdeVirtuose))},
                    {151, new SerializerV8.LegacyComponentSerializer(new SerializerV7.XdeHapticManipulatorSerializer(), typeof(XdeHapticManipulator))},
                    {152, new SerializerV8.LegacyComponentSerializer(new SerializerV7.XdeVirtuoseButtonListenerSerializer(), typeof(XdeVirtuoseButtonListener))},
                    {153, new SerializerV8.LegacyComponentSerializer(new SerializerV7.XdeVirtuoseGripperControllerSerializer(), typeof(XdeVirtuoseGripperController))}
                };
            }
        }

        // Serializers for version 6 of Studio
        // These only need to be given for backwards compatiblity. If casting from legacy version is not supported, return an empty dict.
        public override Dictionary<int, SerializerV8.LegacyComponentSerializer> SerializersV6 {
            get {
                // Empty: files from version 6 of Studio carry no haptic components that this
                // plugin can convert.
                return new Dictionary<int, SerializerV8.LegacyComponentSerializer>() { 
                };
            }
        }

        // Serializers for version 5 of Studio
        // These only need to be given for backwards compatiblity. If casting from legacy version is not supported, return an empty dict.
        public override Dictionary<int, SerializerV8.LegacyComponentSerializer> SerializersV5 {
            get {
                // Empty: no conversion from version 5 files.
                return new Dictionary<int, SerializerV8.LegacyComponentSerializer>() { 
                };
            }
        }

        // Serializers for version 4 of Studio
        // These only need to be given for backwards compatiblity. If casting from legacy version is not supported, return an empty dict.
        public override Dictionary<int, SerializerV8.LegacyComponentSerializer> SerializersV4 {
            get {
                // Empty: no conversion from version 4 files.
                return new Dictionary<int, SerializerV8.LegacyComponentSerializer>() { 
                };
            }
        }

        // Frame Recorders for version 8.5 of Studio
        // These only need to be given for backwards compatiblity. If version 8.5 does not support frame recorders, return an empty dict.
        public override Dictionary<Type, SerializerV8.IComponentSerializer> FrameRecordersV85 {
            get {
                // Empty, matching the empty FrameRecorders for the current format.
                return new Dictionary<Type, SerializerV8.IComponentSerializer>() { 
                };
            }
        }


        // Frame Recorders for version 8.2 of Studio
        // These only need to be given for backwards compatiblity. If version 8.2 does not support frame recorders, return an empty dict.
        public override Dictionary<Type, SerializerV8.IComponentSerializer> FrameRecordersV82 {
            // Empty, matching the empty FrameRecorders for the current format.
            get {
                return new Dictionary<Type, SerializerV8.IComponentSerializer>() { 
                };
            }
        }

        // Frame Recorders for version 8.1 of Studio
        // These only need to be given for backwards compatiblity. If version 8.1 does not support frame recorders, return an empty dict.
        public override Dictionary<Type, SerializerV8.IComponentSerializer> FrameRecordersV81 {
            get {
                // Empty, matching the empty FrameRecorders for the current format.
                return new Dictionary<Type, SerializerV8.IComponentSerializer>() { 
                };
            }
        }
    }
}
