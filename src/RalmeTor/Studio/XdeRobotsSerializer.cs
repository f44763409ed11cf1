/*
 * Registers which serializer handles each robot-related component type, for the current scene
 * format, for older numbered formats, and for per-frame recording. The current table and the frame
 * recorders are keyed by component type. The V7 and V6 legacy tables are keyed by integer ids, and
 * each id pairs an older-format serializer with the component type it rebuilds. Every getter
 * builds a new dictionary with new serializer instances on each access, so callers never share
 * instances, and changes made to a returned dictionary are not kept.
 */
using System;
using System.Collections.Generic;
using RalmeTor.Studio.SerializerV8;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;

namespace RalmeTor.Studio
{
    public class XdeRobotsSerializer : LegacyPluginSerializer
	{
		/// <summary>
		/// Current-format table: one serializer per component type, including the trajectory
		/// recorder and joint parameter components.
		/// </summary>
		public override Dictionary<Type, IComponentSerializer> Serializers
		{
			get
			{
				return new Dictionary<Type, IComponentSerializer>()
				{
					{typeof(XdeRobot), new XdeRobotSerializer()},
					{typeof(XdeRobotSimpleController), new XdeRobotSimpleControllerSerializer()},
					{typeof(XdeRobotPDController), new XdeRobotPDControllerSerializer()},
					{typeof(XdeManualGripperController), new XdeManualGripperControllerSerializer()},
					{typeof(XdeRobotPositionMonitor), new XdeRobotPositionMonitorSerializer()},
					{typeof(XdeRobotArticularTrajectoryPlayer), new XdeTrajectoryPlayerSerializer()},
                    {typeof(XdeRobotArticularTrajectoryRecorder), new XdeTrajectoryRecorderSerializer()},
                    {typeof(XdeUnitJointAdditionalParameters), new XdeUnitJointAdditionalParametersSerializer()},
                    {typeof(TorquesDisplayer), new TorquesDisplayerSerializer()},
					{typeof(XdeRobotVelocityMonitor), new XdeRobotVelocityMonitorSerializer()},
					{typeof(XdeRobotConfiguration),new XdeRobotConfigurationSerializer()}
				};
			}
		}
		
		/// <summary>
		/// Empty: this plugin registers no global recorders.
		/// </summary>
		public override Dictionary<Type, IComponentSerializer> GlobalRecorders
		{
			get
			{
				return new Dictionary<Type, IComponentSerializer>()
				{
				};
			}
		}

		/// <summary>
		/// Only the position and velocity monitors are recorded frame by frame.
		/// </summary>
		public override Dictionary<Type, IComponentSerializer> FrameRecorders
		{
			get
			{
				return new Dictionary<Type, IComponentSerializer>()
				{
					{typeof(XdeRobotPositionMonitor), new XdeRobotPositionMonitorRecorder()},
					{typeof(XdeRobotVelocityMonitor), new XdeRobotVelocityMonitorRecorder()},
				};
			}
		}
		
		

		/// <summary>
		/// For V7 data, the integer key selects the serializer and component type; ids 100, 101 and
		/// 102 map to the same types as in SerializersV6. XdeRobotArticularTrajectoryRecorder has
		/// no entry here.
		/// </summary>
		public override Dictionary<int, LegacyComponentSerializer> SerializersV7 
		{ get
			{
				return new Dictionary<int, LegacyComponentSerializer>()
				{
					{
						100, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeRobotSerializer(),
							typeof(XdeRobot))
					},
					{
						102, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeRobotSimpleControllerSerializer(),
							typeof(XdeRobotSimpleController))
					},
					{
						103, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeRobotPDControllerSerializer(),
							typeof(XdeRobotPDController))
					},
					{
						104, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeManualGripperControllerSerializer(),
							typeof(XdeManualGripperController))
					},
					{
						105, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeRobotPositionMonitorSerializer(),
							typeof(XdeRobotPositionMonitor))
					},
					{
						106, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeTrajectoryPlayerSerializer(),
							typeof(XdeRobotArticularTrajectoryPlayer))
					},
					{
						107, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeUnitJointAdditionalParametersSerializer(),
							typeof(XdeUnitJointAdditionalParameters))
					},
					{
						108, 
						new LegacyComponentSerializer(
							new SerializerV7.TorquesDisplayerSerializer(),
							typeof(TorquesDisplayer))
					},
					{
						109, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeRobotVelocityMonitorSerializer(),
							typeof(XdeRobotVelocityMonitor))
					},
					{
						101, 
						new LegacyComponentSerializer(
							new SerializerV7.XdeRobotConfigurationSerializer(),
							typeof(XdeRobotConfiguration))
					}
					
				};
			} 
		}
		
		/// <summary>
		/// The V6 layout covers only the robot, its simple controller and its configuration.
		/// </summary>
		public override Dictionary<int, LegacyComponentSerializer> SerializersV6 
		{ get
			{
				return new Dictionary<int, LegacyComponentSerializer>()
				{
					{
						100, 
						new LegacyComponentSerializer(
							new SerializerV6.XdeRobotSerializer(),
							typeof(XdeRobot))
					},
					{
						102, 
						new LegacyComponentSerializer(
							new SerializerV6.XdeRobotSimpleControllerSerializer(),
							typeof(XdeRobotSimpleController))
					},
					{
						101, 
						new LegacyComponentSerializer(
							new SerializerV6.XdeRobotConfigurationSerializer(),
							typeof(XdeRobotConfiguration))
					}
					
				};
			} 
		}
		
		/// <summary>
		/// Empty: no component of this plugin is read from V5 data.
		/// </summary>
		public override Dictionary<int, LegacyComponentSerializer> SerializersV5
		{ get
			{
				return new Dictionary<int, LegacyComponentSerializer>()
				{
				};
			} 
		}

		/// <summary>
		/// Empty: no component of this plugin is read from V4 data either.
		/// </summary>
		public override Dictionary<int, LegacyComponentSerializer> SerializersV4
		{ get
			{
				return new Dictionary<int, LegacyComponentSerializer>()
				{
				};
			} 
		}
		
		
		/// <summary>
		/// V85 frames use the same recorder classes as FrameRecorders.
		/// </summary>
		public override Dictionary<Type, IComponentSerializer> FrameRecordersV85
		{
			get
			{
				return new Dictionary<Type, IComponentSerializer>()
				{
					{typeof(XdeRobotPositionMonitor), new XdeRobotPositionMonitorRecorder()},
					{typeof(XdeRobotVelocityMonitor), new XdeRobotVelocityMonitorRecorder()},
				};
			}
		}

		/// <summary>
		/// V82 frames use the V7 namespace recorders for the same two monitors.
		/// </summary>
		public override Dictionary<Type, IComponentSerializer> FrameRecordersV82
		{
			get
			{
				return new Dictionary<Type, IComponentSerializer>()
				{
					{typeof(XdeRobotPositionMonitor), new SerializerV7.XdeRobotPositionMonitorRecorder()},
					{typeof(XdeRobotVelocityMonitor), new SerializerV7.XdeRobotVelocityMonitorRecorder()},
				};
			}
		}

		/// <summary>
		/// Empty: no frame recorders are registered for V81 data.
		/// </summary>
		public override Dictionary<Type, IComponentSerializer> FrameRecordersV81
		{
			get
			{
				return new Dictionary<Type, IComponentSerializer>()
				{
				};
			}
		}
    }
}
