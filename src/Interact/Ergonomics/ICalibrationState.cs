/*
 * Calibration step contract: Calibrate yields the next state, with enter/exit hooks.
 */
using System.Threading.Tasks;

namespace Interact.Ergonomics
{
    public interface ICalibrationState
    {
        Task<ICalibrationState> Calibrate();

        void OnEnter();

        void OnExit();
    }
}
