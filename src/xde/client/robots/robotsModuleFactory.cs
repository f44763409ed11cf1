/*
 * Creates components of the robots module from their type strings. Before first use, it also
 * registers msgpack serializers for the robot body parameter and robot slot types.
 */
using System;

using almedor.serialization.msgpack;
using xde_types.robots;

namespace xde.client.robots
{
    public class robotsModuleFactory : IModuleFactory
    {

        /// <summary>
        /// A static constructor runs once, before the first instance is created or any static
        /// member is used, so registration happens before any component is built through this
        /// factory.
        /// </summary>
        static robotsModuleFactory()
        {
            // Register serializers for types, if any
            almedor.serialization.msgpack.Registry.Register<xde_types.robots.robot_body_parameter>(new xde_robot_body_parameter());
            almedor.serialization.msgpack.Registry.Register<xde_types.robots.robot_body_parameters>(new xde_robot_body_parameters());
            almedor.serialization.msgpack.Registry.Register<xde_types.robots.robot_slot>(new xde_robot_slot());
            almedor.serialization.msgpack.Registry.Register<xde_types.robots.robot_slots>(new xde_robot_slots());

        }

        /// <summary>
        /// Compares type against exact, case-sensitive strings; for example,
        /// "robots/ManualGripperController" yields a new ManualGripperController built with the
        /// given client and id. Any other string returns null.
        /// </summary>
        public IClientComponent createComponent(String type, XdeClient client, Int64 id)
        {
            if (type == "robots/Robot")
            {
                return new Robot(client, id);
            }
            else if (type == "robots/RobotPositionMonitor")
            {
                return new RobotPositionMonitor(client, id);
            }
            else if (type == "robots/RobotVelocityMonitor")
            {
                return new RobotVelocityMonitor(client, id);
            }
            else if (type == "robots/RobotPDController")
            {
                return new RobotPDController(client, id);
            }
            else if (type == "robots/RobotSimpleController")
            {
                return new RobotSimpleController(client, id);
            }
            else if (type == "robots/ManualGripperController")
            {
                return new ManualGripperController(client, id);
            }
            return null;
        }

    }
}
