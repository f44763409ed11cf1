/*
 * Registers custom component serializers and shows how each one turns a component's fields into
 * bytes and back. SampleCustomSerializer maps component types to serializer instances in three
 * tables, Serializers, GlobalRecorders and FrameRecorders, so one component type can be handled by
 * several serializers that each write different fields. Every serializer uses the same layout: an
 * array header whose count includes a leading version number, then the version, then its fields.
 * Deserialize reads the version and forwards to DeserializeV0 only when it is 0. In every
 * serializer, Size must add up the same pieces that Serialize writes.
 */
using UnityEngine;
using RalmeTor.Studio;
using RalmeTor.Studio.SerializerV8;

/////////////////////////////////////////////////////////////
//
// Sample script on how to define your own serializers for custom recorded components.
// 

namespace RalmeTor.Studio
{
   ////////////////////////////////////////
   // Arbitrary Singleton Component, added one time during recording
   //
   public class CustomSingleton : MonoBehaviour
   {
      /// <summary>
      /// Written and read only by CustomFrameSingletonRecorder, which stores it as an unsigned
      /// 32-bit value.
      /// </summary>
      public int frameId = 0;

      /// <summary>
      /// The only field CustomSingletonSerializer writes.
      /// </summary>
      public string sceneName = "SceneName";

      /// <summary>
      /// The only field CustomSingletonRecorder writes.
      /// </summary>
      public string recordId = "RecordId";
   }

   /// <summary>
   /// Custom serializer description
   /// </summary>
   public class SampleCustomSerializer : PluginSerializer
   {
      /// <summary>
      /// Defines what custom components can be serialized in this project.
      /// By default, no custom serializers are defined, and no custom components will be recorded.
      /// 
      /// ex: public override Dictionary<Type, IComponentSerializer> Serializers => new Dictionary<Type, IComponentSerializer>()
      ///       {
      ///            { typeof(MyMonoBehaviour), new MyMonoBehaviourSerializer() }
      ///       };
      /// </summary>
      public override System.Collections.Generic.Dictionary<System.Type, IComponentSerializer> Serializers =>
         new System.Collections.Generic.Dictionary<System.Type, IComponentSerializer>()
         {
            { typeof(CustomComponent), new CustomComponentSerializer() },
            { typeof(CustomSingleton), new CustomSingletonSerializer() },
         };

      /// <summary>
      /// Defines a component that will be serialized once before the recording begins. 
      /// Can perform initial record
      /// </summary>
      public override System.Collections.Generic.Dictionary<System.Type, IComponentSerializer> GlobalRecorders =>
         new System.Collections.Generic.Dictionary<System.Type, IComponentSerializer>()
         {
           { typeof(CustomSingleton), new CustomSingletonRecorder() }
         };

      /// <summary>
      /// Defines a component that will be serialized every frame. 
      /// </summary>
      public override System.Collections.Generic.Dictionary<System.Type, IComponentSerializer> FrameRecorders =>
         new System.Collections.Generic.Dictionary<System.Type, IComponentSerializer>()
         {
           { typeof(CustomComponent), new CustomComponentRecorder() },
            { typeof(CustomSingleton), new CustomFrameSingletonRecorder() }
         };
   }

   ////////////////////////////////////////////////////////////////////////////////////////
   //
   // Serializers
   // This script shows how to implement the serialization, deserialization,
   // and creation of a component attached on a game object.
   //
   public class CustomComponentSerializer : ComponentSerializer<CustomComponent>
   {
      // v0
      static int version = 0;
      /// <summary>
      /// The header count of 6 is the version plus five fields, with the color going through
      /// ColorSerializer; Size must list the same fields as Serialize so the buffer length matches.
      /// </summary>
      public override int Size(CustomComponent value)
      {
         int _sum = 0;
         _sum += almedor.serialization.msgpack.xsm_headers.headerSize3(6);
         _sum += xde_types.xde_int.size(ref CustomComponentSerializer.version);
         _sum += xde_types.xde_int.size(ref value.intParam);
         _sum += xde_types.xde_float.size(ref value.floatParam);
         _sum += xde_types.xde_string.size(ref value.stringParam);
         _sum += xde_types.xde_bool.size(ref value.boolParam);
         _sum += ColorSerializer.Size(value.colorParam);
         return _sum;
      }

      public override int Serialize(byte[] dest, CustomComponent value, int offset)
      {
         int _origin = offset;

         offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 6, offset);
         offset += xde_types.xde_int.serialize(dest, CustomComponentSerializer.version, offset);
         offset += xde_types.xde_int.serialize(dest, value.intParam, offset);
         offset += xde_types.xde_float.serialize(dest, value.floatParam, offset);
         offset += xde_types.xde_string.serialize(dest, value.stringParam, offset);
         offset += xde_types.xde_bool.serialize(dest, value.boolParam, offset);
         // Writes colorParam here, while CustomComponentRecorder writes colorValue, a different
         // field of the same component.
         offset += ColorSerializer.Serialize(dest, value.colorParam, offset);

         // Returns the number of bytes written, not the new offset.
         return offset - _origin;
      }

      /// <summary>
      /// Leaves creation to the base class and reports 0 bytes consumed from src, whatever
      /// base.Create returns.
      /// </summary>
      public override int Create(byte[] src, GameObject value, int offset)
      {
         base.Create(src, value, offset);

         return 0;
      }

      /// <summary>
      /// Reads the header and version; for version 0 the fields follow, otherwise it logs an error
      /// and the returned count covers only the header and the version.
      /// </summary>
      public override int Deserialize(byte[] src, CustomComponent value, int offset)
      {
         int _origin = offset;
         int _size = 0;
         // The header count lands in _size but is not used; the fixed field order alone drives the
         // reads.
         offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref _size);
         int version = 0;
         offset += xde_types.xde_int.deserialize(src, ref version, offset);
         if (version == 0)
         {
            offset += this.DeserializeV0(src, value, offset);
         }
         else
         {
            Debug.LogError("Cannot deserialize CustomComponent : version " + version + " not supported");
         }
         return offset - _origin;
      }

      /// <summary>
      /// Reads the five fields in the exact order Serialize wrote them after the version.
      /// </summary>
      int DeserializeV0(byte[] src, CustomComponent value, int offset)
      {
         int _origin = offset;
         offset += xde_types.xde_int.deserialize(src, ref value.intParam, offset);
         offset += xde_types.xde_float.deserialize(src, ref value.floatParam, offset);
         offset += xde_types.xde_string.deserialize(src, ref value.stringParam, offset);
         offset += xde_types.xde_bool.deserialize(src, ref value.boolParam, offset);
         offset += ColorSerializer.Deserialize(src, ref value.colorParam, offset);
         return offset - _origin;
      }
   }

   /// <summary>
   /// Records only sceneName, so its header holds two elements: the version and sceneName.
   /// </summary>
   public class CustomSingletonSerializer : ComponentSerializer<CustomSingleton>
   {
      // v0
      static int version = 0;

      /// <summary>
      /// Returning true marks CustomSingleton as a singleton for this serializer; the other two
      /// CustomSingleton serializers below return true as well.
      /// </summary>
      public override bool IsSingleton()
      {
         return true;
      }

      public override int Size(CustomSingleton value)
      {
         int _sum = 0;
         _sum += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
         _sum += xde_types.xde_int.size(ref CustomSingletonSerializer.version);
         _sum += xde_types.xde_string.size(ref value.sceneName);
         return _sum;
      }

      public override int Serialize(byte[] dest, CustomSingleton value, int offset)
      {
         int _origin = offset;

         offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset);
         offset += xde_types.xde_int.serialize(dest, CustomSingletonSerializer.version, offset);
         // Only sceneName is written; frameId and recordId are left to the two recorders below.
         offset += xde_types.xde_string.serialize(dest, value.sceneName, offset);

         return offset - _origin;
      }

      /// <summary>
      /// Same version check as the other serializers; a version other than 0 leaves sceneName
      /// unchanged.
      /// </summary>
      public override int Deserialize(byte[] src, CustomSingleton value, int offset)
      {
         int _origin = offset;
         int _size = 0;
         offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref _size);
         int version = 0;
         offset += xde_types.xde_int.deserialize(src, ref version, offset);
         if (version == 0)
         {
            offset += this.DeserializeV0(src, value, offset);
         }
         else
         {
            Debug.LogError("Cannot deserialize CustomSingleton : version " + version + " not supported");
         }
         return offset - _origin;
      }

      int DeserializeV0(byte[] src, CustomSingleton value, int offset)
      {
         int _origin = offset;
         offset += xde_types.xde_string.deserialize(src, ref value.sceneName, offset);
         return offset - _origin;
      }
   }

   ////////////////////////////////////////////////////////////////////////////////////////
   //
   // Frame Recorders
   // Every frame, all components handled by a ComponentSerializer<CustomComponent>
   // will be serialized at the end of the frame.
   // Note that you can define different serializers for a unique component type.
   //
   public class CustomComponentRecorder : ComponentSerializer<CustomComponent>
   {
      // v0
      static int version = 0;
      /// <summary>
      /// Records only colorValue under a two-element header, and its Deserialize expects this
      /// layout, not CustomComponentSerializer's six-element one.
      /// </summary>
      public override int Size(CustomComponent value)
      {
         int _sum = 0;
         _sum += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
         _sum += xde_types.xde_int.size(ref CustomComponentRecorder.version);
         _sum += ColorSerializer.Size(value.colorValue);
         return _sum;
      }

      public override int Serialize(byte[] dest, CustomComponent value, int offset)
      {
         int _origin = offset;
         offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset);
         offset += xde_types.xde_int.serialize(dest, CustomComponentRecorder.version, offset);
         offset += ColorSerializer.Serialize(dest, value.colorValue, offset);
         return offset - _origin;
      }

      /// <summary>
      /// Each serializer keeps its own static version, so this layout and
      /// CustomComponentSerializer's can change version independently.
      /// </summary>
      public override int Deserialize(byte[] src, CustomComponent value, int offset)
      {
         int _origin = offset;
         int _size = 0;
         offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref _size);
         int version = 0;
         offset += xde_types.xde_int.deserialize(src, ref version, offset);
         if (version == 0)
         {
            offset += this.DeserializeV0(src, value, offset);
         }
         else
         {
            Debug.LogError("Cannot deserialize CustomComponent : version " + version + " not supported");
         }
         return offset - _origin;
      }

      int DeserializeV0(byte[] src, CustomComponent value, int offset)
      {
         int _origin = offset;
         offset += ColorSerializer.Deserialize(src, ref value.colorValue, offset);
         return offset - _origin;
      }
   }


   ////////////////////////////////////////////////////////////////////////////////////////
   //
   // Frame Singletons
   // Every frame, singletons that implement ComponentSerializer<CustomSingleton>,
   // will be serialized at the end of the frame.
   //
   public class CustomFrameSingletonRecorder : ComponentSerializer<CustomSingleton>
   {
      // v0
      static int version = 0;

      public override bool IsSingleton()
      {
         return true;
      }

      /// <summary>
      /// Converts frameId to uint before measuring because Serialize writes it with xde_uint32, and
      /// the size must match that encoding.
      /// </summary>
      public override int Size(CustomSingleton value)
      {
         int _sum = 0;
         _sum += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
         _sum += xde_types.xde_int.size(ref CustomFrameSingletonRecorder.version);
         uint frameId = (uint)value.frameId;
         _sum += xde_types.xde_uint32.size(ref frameId);
         return _sum;
      }

      public override int Serialize(byte[] dest, CustomSingleton value, int offset)
      {
         int _origin = offset;

         offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset);
         offset += xde_types.xde_int.serialize(dest, CustomFrameSingletonRecorder.version, offset);
         // In C#'s default unchecked context a negative frameId wraps, for example -1 becomes
         // 4294967295, and the (int) cast in DeserializeV0 turns it back into -1.
         offset += xde_types.xde_uint32.serialize(dest, (uint)value.frameId, offset);

         return offset - _origin;
      }

      public override int Deserialize(byte[] src, CustomSingleton value, int offset)
      {
         int _origin = offset;
         int _size = 0;
         offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref _size);
         int version = 0;
         offset += xde_types.xde_int.deserialize(src, ref version, offset);
         if (version == 0)
         {
            offset += this.DeserializeV0(src, value, offset);
         }
         else
         {
            Debug.LogError("Cannot deserialize CustomSingleton : version " + version + " not supported");
         }
         return offset - _origin;
      }

      /// <summary>
      /// Reads into a temporary uint because the field is an int; the cast back restores the value
      /// Serialize wrote.
      /// </summary>
      int DeserializeV0(byte[] src, CustomSingleton value, int offset)
      {
         int _origin = offset;
         uint pf = 0u;
         offset += xde_types.xde_uint32.deserialize(src, ref pf, offset);
         value.frameId = (int)pf;
         return offset - _origin;
      }
   }

   ////////////////////////////////////////////////////////////////////////////////////////
   //
   // Global Singletons
   // Singletons that implement ComponentSerializer<CustomSingleton>,
   // will be serialized at start of the recording
   //

   public class CustomSingletonRecorder : ComponentSerializer<CustomSingleton>
   {
      // v0
      static int version = 0;

      public override bool IsSingleton()
      {
         return true;
      }

      /// <summary>
      /// Uses the same two-element layout as CustomSingletonSerializer, so the two layouts differ
      /// only in which string field follows the version.
      /// </summary>
      public override int Size(CustomSingleton value)
      {
         int _sum = 0;
         _sum += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
         _sum += xde_types.xde_int.size(ref CustomSingletonRecorder.version);
         _sum += xde_types.xde_string.size(ref value.recordId);
         return _sum;
      }

      public override int Serialize(byte[] dest, CustomSingleton value, int offset)
      {
         int _origin = offset;

         offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset);
         offset += xde_types.xde_int.serialize(dest, CustomSingletonRecorder.version, offset);
         offset += xde_types.xde_string.serialize(dest, value.recordId, offset);

         return offset - _origin;
      }

      /// <summary>
      /// A version other than 0 is logged and recordId keeps its current value.
      /// </summary>
      public override int Deserialize(byte[] src, CustomSingleton value, int offset)
      {
         int _origin = offset;
         int _size = 0;
         offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref _size);
         int version = 0;
         offset += xde_types.xde_int.deserialize(src, ref version, offset);
         if (version == 0)
         {
            offset += this.DeserializeV0(src, value, offset);
         }
         else
         {
            Debug.LogError("Cannot deserialize CustomSingleton : version " + version + " not supported");
         }
         return offset - _origin;
      }

      /// <summary>
      /// recordId is the only field after the version.
      /// </summary>
      int DeserializeV0(byte[] src, CustomSingleton value, int offset)
      {
         int _origin = offset;
         offset += xde_types.xde_string.deserialize(src, ref value.recordId, offset);
         return offset - _origin;
      }
   }
}
