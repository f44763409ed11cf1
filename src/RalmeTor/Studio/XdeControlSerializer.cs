/*
 * Registers this plugin's component serializers for each scene format. V8 serializers and frame
 * recorders are keyed by component type, and V7 legacy serializers by the integer IDs 300 to 303.
 * The V6, V5, V4, V81 and global recorder maps are empty. Every getter builds a new dictionary
 * with new serializer instances on each access.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Studio.SerializerV8;
using xde_types;
using RalmeTor.Control;

namespace RalmeTor.Studio
{
  public class XdeControlSerializer : LegacyPluginSerializer
  {
    public override Dictionary<System.Type, IComponentSerializer> Serializers
    {
      get 
      { 
        // V8 covers five component types, including the exporter, which has no V7 entry.
        return new Dictionary<System.Type, IComponentSerializer>()
        {
          { typeof(XdeControlModel),                new SerializerV8.XdeControlModelSerializer()                },
          { typeof(XdeControlRobotMonitor),         new SerializerV8.XdeControlRobotMonitorSerializer()         },
          { typeof(XdeControlRobotMonitorExporter), new SerializerV8.XdeControlRobotMonitorExporterSerializer() },
          { typeof(XdeControlRobotMonitorDisplay),  new SerializerV8.XdeControlRobotMonitorDisplaySerializer()  },
          { typeof(XdeControlRobotMonitorComplement), new SerializerV8.XdeControlRobotMonitorComplementSerializer() }
        };
      }
    }
 
    public override Dictionary<System.Type, IComponentSerializer> GlobalRecorders
    {
      get 
      { 
        // No global recorders for this plugin.
        return new Dictionary<System.Type, IComponentSerializer>()
        {};
      }
    }

    public override Dictionary<System.Type, IComponentSerializer> FrameRecorders
    {
      get 
      {
        // Per-frame recorders cover three types: the monitor, the efforts and the efforts viewer.
        return new Dictionary<System.Type, IComponentSerializer>()
        {
          { typeof(XdeControlRobotMonitor), new SerializerV8.XdeControlRobotMonitorRecorder() },
          { typeof(XdeControlEfforts),      new SerializerV8.XdeControlEffortsRecorder()      },
          { typeof(XdeControlEffortsViewer), new SerializerV8.XdeControlEffortsViewerRecorder()}
        };
      }
    }

    public override Dictionary<int, LegacyComponentSerializer> SerializersV7
    { 
      get 
      { 
        // Each integer key is bound to one component type and its V7 serializer, for example 300
        // to XdeControlModel.
        return new Dictionary<int, LegacyComponentSerializer>()
        {
          { 300, new LegacyComponentSerializer(new SerializerV7.XdeControlModelSerializer(),               typeof(XdeControlModel))               },
          { 301, new LegacyComponentSerializer(new SerializerV7.XdeControlRobotMonitorSerializer(),        typeof(XdeControlRobotMonitor))        },
          { 302, new LegacyComponentSerializer(new SerializerV7.XdeControlRobotMonitorDisplaySerializer(), typeof(XdeControlRobotMonitorDisplay)) },
          { 303, new LegacyComponentSerializer(new SerializerV7.XdeControlRobotMonitorComplementSerializer(), typeof(XdeControlRobotMonitorComplement)) },
        };
      } 
    }

    public override Dictionary<int, LegacyComponentSerializer> SerializersV6 { get { return new Dictionary<int, LegacyComponentSerializer>() {}; } }
    public override Dictionary<int, LegacyComponentSerializer> SerializersV5 { get { return new Dictionary<int, LegacyComponentSerializer>() {}; } }
    public override Dictionary<int, LegacyComponentSerializer> SerializersV4 { get { return new Dictionary<int, LegacyComponentSerializer>() {}; } }

    public override Dictionary<System.Type, IComponentSerializer> FrameRecordersV85
    {
      // The V85 frame recorder map covers only the monitor, using the V8 recorder.
      get { return new Dictionary<System.Type, IComponentSerializer>() { { typeof(XdeControlRobotMonitor), new SerializerV8.XdeControlRobotMonitorRecorder() } } ; }
    }

    public override Dictionary<System.Type, IComponentSerializer> FrameRecordersV82 
    {
      // The V82 frame recorder map uses the V7 monitor recorder instead of the V8 one.
      get { return new Dictionary<System.Type, IComponentSerializer>() { { typeof(XdeControlRobotMonitor), new SerializerV7.XdeControlRobotMonitorRecorder() } }; }
    }

    public override Dictionary<System.Type, IComponentSerializer> FrameRecordersV81 
    {
      get { return new Dictionary<System.Type, IComponentSerializer>() {}; }
    }
  }
}
