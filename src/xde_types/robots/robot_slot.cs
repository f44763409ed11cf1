using xde.unity.math;

namespace xde_types.robots
{
    /// <summary>
    /// A named connection point of a robot, posed in its body frame.
    /// </summary>
    public class robot_slot
    {
        public string name;
        public Displacementd position;
    }

    public class robot_slots
    {
        public XSMList<robot_slot> data;
    }

    /// <summary>
    /// Per-segment settings of a robot body, in the field order of xde_robot_body_parameter.
    /// </summary>
    public class robot_body_parameter
    {
        public bool frozen;
        public vector_double initialPosition;
        public bool locked_joint;
        public string segment;
        public bool trimmed;
    }

    public class robot_body_parameters
    {
        public XSMList<robot_body_parameter> data;
    }
}
