/*
 * Idle calibration state. With props it waits one frame and then yields a Calibrating state for
 * the same props; with null props it yields null, which CalibrationManager treats as no
 * transition. Enter and exit do nothing.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;

namespace Interact.Ergonomics
{
    public class NotCalibrating : ICalibrationState
    {
        private readonly CalibrationStateProps m_props;

        public NotCalibrating(CalibrationStateProps p_props)
        {
            m_props = p_props;
        }

        public async Task<ICalibrationState> Calibrate()
        {
            if (m_props is not null)
            {
                // Resumes on a later frame of the player loop before handing over to Calibrating.
                await UniTask.DelayFrame(1);
                return new Calibrating(m_props);
            }

            return null;
        }
        public void OnEnter()
        {
        }

        public void OnExit()
        {
        }
    }
}
