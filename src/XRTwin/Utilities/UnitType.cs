/*
 * Enumerates units for lengths, angles, their per-second rates, and a CUSTOM option.
 */
using UnityEngine;

namespace XRTwin.Utilities
{
    public enum UnitType
    {
        METERS,
        MILIMETERS,
        DEGREE,
        RADIAN,
        METERS_PER_SEC,
        MILIMETERS_PER_SEC,
        DEGREE_PER_SEC,
        RADIAN_PER_SEC,
        CUSTOM,
    }
}
