/*
 * Empty subclass marked obsolete; it behaves exactly like XdeAsbRobotGripper under its own menu
 * entry.
 */
using System;

namespace RalmeTor.Assembly
{
    [UnityEngine.AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper Generic")]
    [Obsolete("Obsolete component, please use XdeAsbRobotGripper instead")]
    public class XdeAsbRobotGripperGeneric : XdeAsbRobotGripper
    {

    }
}
