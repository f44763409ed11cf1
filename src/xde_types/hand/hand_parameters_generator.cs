/*
 * Declares four named options, numbered 0 to 3 in declaration order.
 */
using xde.unity.math;
using almedor;

namespace xde_types.hand
{
    public enum hand_parameters_generator
    {
        basic,
        xml,
        drf,
        intern
    }
}
