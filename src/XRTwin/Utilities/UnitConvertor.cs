using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using static RalmeTor.Studio.KinematicsManager;

namespace XRTwin.Utilities
{
    /// <summary>
    /// Class to handle conversions between <see cref="UnitType"/> values and scales used by XRTwin.
    /// </summary>
    public class UnitConvertor
    {
        /// <summary>
        /// Scales are matched within this tolerance, not exactly.
        /// </summary>
        private const float EPSILON = 0.001f; // used to compare float, because direct comparison doesn't work if unity scale it a bit different than what we did
        private const float UNIT_METERS = 1f;
        private const float UNIT_MILIMETERS = 1000f;
        /// <summary>
        /// One degree in radians, about 0.01745.
        /// </summary>
        private const float UNIT_DEGREE = Mathf.PI / 180f;
        private const float UNIT_RADIAN = 1f;
        private const PartType ROTATIONAL_PART_TYPE = PartType.HINGE;

        /// <summary>
        /// Tries to determine the <see cref="UnitType"/> of a position/scale from a given scale.
        /// </summary>
        /// <param name="p_scale">The scale to convert.</param>
        /// <param name="p_options">The available options of <see cref="UnitType"/> for the part.</param>
        /// <returns>The unit type, CUSTOM if not computable.</returns>
        public static UnitType FromScaleToPositionUnit(float p_scale, RangeOptions.Option[] p_options, PartType p_rigidbodyType)
        {
            UnitType t_option;
            if (Mathf.Abs(p_scale - UNIT_METERS) <= EPSILON)
            {
                // A scale of 1 means radians for rotational parts and metres otherwise.
                t_option = p_rigidbodyType == ROTATIONAL_PART_TYPE ? UnitType.RADIAN : UnitType.METERS;
            }
            else if (Mathf.Abs(p_scale - UNIT_MILIMETERS) <= EPSILON)
            {
                t_option = UnitType.MILIMETERS;
            }
            else if (Mathf.Abs(p_scale - UNIT_DEGREE) <= EPSILON)
            {
                t_option = UnitType.DEGREE;
            }
            else
            {
                t_option = UnitType.CUSTOM;
            }

            // Return t_option if part has this option.
            foreach (RangeOptions.Option option in p_options)
            {
                if ((UnitType)option.Value == t_option)
                {
                    return (UnitType)option.Value;
                }
            }
            // Return default value.
            return (UnitType)p_options[0].Value;
        }

        /// <summary>
        /// Tries to determine the <see cref="UnitType"/> of a velocity from a given scale.
        /// </summary>
        /// <param name="p_scale">The scale to convert.</param>
        /// <param name="p_options">The available options of <see cref="UnitType"/> for the part.</param>
        /// <returns>The unit type, CUSTOM if not computable.</returns>
        public static UnitType FromScaleToVelocityUnit(float p_scale, RangeOptions.Option[] p_options, PartType p_rigidbodyType)
        {
            UnitType t_option;
            // The same mapping as positions, but for per-second units.
            if (Mathf.Abs(p_scale - UNIT_METERS) <= EPSILON)
            {
                t_option = p_rigidbodyType == ROTATIONAL_PART_TYPE ? UnitType.RADIAN_PER_SEC : UnitType.METERS_PER_SEC;
            }
            else if (Mathf.Abs(p_scale - UNIT_MILIMETERS) <= EPSILON)
            {
                t_option = UnitType.MILIMETERS_PER_SEC;
            }
            else if (Mathf.Abs(p_scale - UNIT_DEGREE) <= EPSILON)
            {
                t_option = UnitType.DEGREE_PER_SEC;
            }
            else
            {
                t_option = UnitType.CUSTOM;
            }

            // Return t_option if part has this option.
            foreach (RangeOptions.Option option in p_options)
            {
                if ((UnitType)option.Value == t_option)
                {
                    return (UnitType)option.Value;
                }
            }
            // Return default value.
            return (UnitType)p_options[0].Value;
        }

        /// <summary>
        /// Tries to determine the default scale of a position/scale from a given <see cref="UnitType"/>.
        /// </summary>
        /// <param name="p_unit">The unit type to convert.</param>
        /// <param name="p_customScale">The scale to return if unit type is CUSTOM.</param>
        /// <returns>The default scale.</returns>
        public static float FromPositionUnitToScale(UnitType p_unit, float p_customScale = 1f)
        {
            // Gives the factor from the unit; for example MILIMETERS gives 1000, so 0.5 becomes
            // 500.
            switch (p_unit)
            {
                case UnitType.METERS:
                    return UNIT_METERS;

                case UnitType.MILIMETERS:
                    return UNIT_MILIMETERS;

                case UnitType.DEGREE:
                    return UNIT_DEGREE;

                case UnitType.RADIAN:
                    return UNIT_RADIAN;

                // CUSTOM and velocity units fall through to the given custom scale.
                default:
                    return p_customScale;
            }
        }

        /// <summary>
        /// Tries to determine the default scale of a velocity from a given <see cref="UnitType"/>.
        /// </summary>
        /// <param name="p_unit">The unit type to convert.</param>
        /// <param name="p_customScale">The scale to return if unit type is CUSTOM.</param>
        /// <returns>The default scale.</returns>
        public static float FromVelocityUnitToScale(UnitType p_unit, float p_customScale = 1f)
        {
            switch (p_unit)
            {
                case UnitType.METERS_PER_SEC:
                    return UNIT_METERS;

                case UnitType.MILIMETERS_PER_SEC:
                    return UNIT_MILIMETERS;

                case UnitType.DEGREE_PER_SEC:
                    return UNIT_DEGREE;

                case UnitType.RADIAN_PER_SEC:
                    return UNIT_RADIAN;

                // CUSTOM and position units fall through to the given custom scale.
                default:
                    return p_customScale;
            }
        }
    }
}
