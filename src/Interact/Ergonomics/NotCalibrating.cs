using System.Threading.Tasks;

namespace Interact.Ergonomics
{
    /// <summary>
    /// Idle calibration state. With props, Calibrate moves to Calibrating with the same props and does
    /// no work itself; without props (before a calibration process is started) it stays.
    /// </summary>
    public class NotCalibrating : ACalibrationState
    {
        public NotCalibrating(CalibrationStateProps p_props) : base(p_props)
        {
        }

        public override Task<ICalibrationState> Calibrate()
        {
            return Task.FromResult<ICalibrationState>(m_props is null ? null : new Calibrating(m_props));
        }

        public override void OnEnter()
        {
        }

        public override void OnExit()
        {
        }
    }
}
