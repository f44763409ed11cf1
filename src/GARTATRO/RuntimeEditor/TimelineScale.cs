using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Storage for making the display for the scale in the ruler
    /// </summary>
    [Serializable]
    public class TimelineScale
    {
        /// <summary>
        /// Handler on time unit to display
        /// </summary>
        public enum Unit
        {
            FRAME,
            SECOND,
            MINUTE,
            HOUR
        }
        #region Variables
        /// <summary>
        /// Current unit displayed. See: <see cref="Unit"/>
        /// </summary>
        [SerializeField]
        private Unit m_unit;

        /// <summary>
        /// Value of the timeline.
        /// </summary>
        [SerializeField]
        private float m_value;

        /// <summary>
        /// Current primary step. In pixel
        /// </summary>
        [SerializeField]
        private UInt32 m_primaryStep;

        /// <summary>
        /// Current second step. In pixel
        /// </summary>
        [SerializeField]
        private UInt32 m_secondaryStep;
        #endregion

        #region Properties
        /// <summary>
        /// Display format time unit. See <see cref="Unit"/>
        /// </summary>
        public Unit DisplayUnit => m_unit;
        /// <summary>
        /// Value of the duration.
        /// </summary>
        public float Value => m_value;

        /// <summary>
        /// Primary step displayed
        /// </summary>
        public uint PrimaryStep => m_primaryStep;

        /// <summary>
        /// Compute the duration (in second) for a given timeline
        /// </summary>
        public float Duration
        {
            // Converts the value to seconds. MINUTE with value 2 gives 120.
            get
            {
                switch (m_unit)
                {
                    case Unit.SECOND:
                        return m_value;
                    case Unit.MINUTE:
                        return m_value * 60;
                    case Unit.HOUR:
                        return m_value * 3600;
                    case Unit.FRAME:
                    default:
                        // FRAME has no length in seconds, so ComputeThickCount, NumberThick and
                        // ComputeSize2 throw for frame scales.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public TimelineScale()
        {
            // Defaults give one frame per tick, with a primary tick every 30 pixels and no
            // secondary step.
            m_unit = Unit.FRAME;
            m_value = 1.0f;
            m_primaryStep = 30;
            m_secondaryStep = 0;
        }
        #endregion

        #region Function
        #region Size compute
        /// <summary>
        /// Compute the size of a thick with a given duration
        /// </summary>
        /// <param name="p_size"></param>
        /// <returns>The size of a thick in percent</returns>
        public uint ComputeThick(float p_size)
        {
            // Convert.ToUInt32 throws on a negative value, so the size is clamped to zero first.
            // Size 95 with a step of 30 gives 3.
            if (p_size < 0)
            {
                p_size = 0;
            }

            return Convert.ToUInt32(Mathf.FloorToInt(p_size / m_primaryStep));
        }

        /// <summary>
        /// Compute size of the smaller thick for a given size
        /// </summary>
        /// <param name="p_size"></param>
        /// <returns></returns>
        public uint ComputeThick1(float p_size)
        {
            if (p_size < 0)
            {
                p_size = 0;
            }
            if (m_secondaryStep == 0)
            {
                return 0;
            }
            return Convert.ToUInt32(Mathf.FloorToInt(p_size / m_secondaryStep));
        }

        /// <summary>
        /// Compute the number a thick displayed for a given duration
        /// </summary>
        /// <param name="p_duration">Duration</param>
        /// <returns>The number of thick</returns>
        public uint ComputeThickCount(float p_duration)
        {
            // The added 1 counts the tick at zero. A duration of 300 s on a 60 s scale gives 6
            // ticks.
            return (uint)(Mathf.Floor(p_duration / Duration) + 1);
        }

        /// <summary>
        /// Compute the size of the timeline for a given duration
        /// </summary>
        /// <param name="p_duration"></param>
        /// <returns></returns>
        public float ComputeSize(float p_duration)
        {
            // Counts ticks in units of the value, including the one at zero. Duration 12 with
            // value 5 gives 3 ticks, which is 90 pixels at the default step of 30.
            float duration = Mathf.Floor(p_duration / m_value) + 1;
            return m_primaryStep * duration;
        }
        /// <summary>
        /// Compute the number of thick to display
        /// </summary>
        /// <param name="p_duration"></param>
        /// <returns></returns>
        public int NumberThick(float p_duration)
        {
            return Mathf.FloorToInt(p_duration / Duration) + 1;
        }

        /// <summary>
        /// Compute the complete size of the ruler relies on thick size
        /// </summary>
        /// <param name="p_duration"></param>
        /// <param name="p_thickSize"></param>
        /// <returns></returns>
        public float ComputeSize2(float p_duration, float p_thickSize)
        {
            return p_thickSize * (NumberThick(p_duration));
        }
        #endregion
        #region Text processing
        /// <summary>
        /// Get the thick value according to the thick number
        /// </summary>
        /// <param name="p_thick"></param>
        /// <returns></returns>
        public float ThickValue(uint p_thick)
        {
            return p_thick * m_value;
        }

        /// <summary>
        /// Provide thick text for UI
        /// </summary>
        /// <param name="p_thick"></param>
        /// <param name="p_forceWriteMinute">Set it to force a display of thick text</param>
        /// <returns></returns>
        public string ThickText(uint p_thick, bool p_forceWriteMinute)
        {
            float duration = p_thick * m_value;
            TimeSpan time = TimeSpan.FromSeconds(m_unit == Unit.FRAME ? duration : p_thick * Duration);
            // Frame labels are only the scaled number with an "f" suffix, so tick 3 with value 1
            // reads "3f". Every other unit goes through a TimeSpan format.
            return m_unit == Unit.FRAME ? $"{duration}f" : time.ToString(FormatString(duration, p_forceWriteMinute));
        }
        /// <summary>
        /// Format string output for the thick text in the ruler
        /// </summary>
        /// <param name="p_value"></param>
        /// <param name="p_forceMinute">Set it to true will force a display of thick text</param>
        /// <returns></returns>
        private string FormatString(float p_value, bool p_forceMinute = false)
        {
            //Creating my containter
            string output = string.Empty;

            //Getting switch to parse the right output
            switch (m_unit)
            {
                case Unit.SECOND:
                    output = "ss";
                    // Literal colons must be escaped in custom TimeSpan format strings. The ruler
                    // always forces minutes, so with value 5, tick 13 reads "01:05" and tick 2
                    // reads "00:10".
                    if (p_value > 59 | p_forceMinute)
                    {
                        output = "mm\\:" + output;
                    }

                    // The hh, mm and ss specifiers show only their own component of the span, not
                    // the total, so the larger units are added as the value grows.
                    if (p_value > 3599)
                    {
                        output = "hh\\:" + output;
                    }

                    break;
                case Unit.MINUTE:
                    output = "mm";
                    if (p_value > 59)
                    {
                        output = "hh\\:" + output;
                    }

                    break;
                case Unit.HOUR:
                    output = "hh";
                    break;
            }

            return output;
        }
        #endregion
        #endregion
    }
}
