using System.Threading.Tasks;

namespace Interact.Ergonomics
{
    /// <summary>
    /// Idle calibration state. Calibrate always moves to Calibrating with the same props and does
    /// no work itself.
    /// </summary>
    public class NotCalibrating : ACalibrationState
    {
        public NotCalibrating(CalibrationStateProps p_props) : base(p_props)
        {
        }

        public override Task<ICalibrationState> Calibrate()
        {
            return Task.FromResult<ICalibrationState>(new Calibrating(m_props));
        }

        public override void OnEnter()
        {
        }

        public override void OnExit()
        {
        }
    }
}
