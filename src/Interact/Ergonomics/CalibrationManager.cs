/*
 * Holds the single global calibration state and moves it between NotCalibrating and Calibrating.
 * StartCalibrationProcess stores the props and advances to Calibrating. Each later Calibrate call
 * asks the current state for its successor; if it returns one, the manager runs OnExit on the old
 * state and OnEnter on the new one. ResetCalibrationProcess drops back to NotCalibrating and fires
 * the reset callback.
 */
using System.Threading.Tasks;

namespace Interact.Ergonomics
{
    public static class CalibrationManager
    {
        private static ICalibrationState s_state;
        private static CalibrationStateProps s_currentProps;

        public static bool CalibrationStarted => IsCalibrating();

        static CalibrationManager()
        {
            // A NotCalibrating with null props returns null from Calibrate, so Calibrate calls
            // made before any start do nothing.
            s_state = new NotCalibrating(null);
        }

        public static async Task Calibrate()
        {
            var l_state = await s_state.Calibrate();
            // Null means stay in the current state. An exception from the state propagates before
            // any transition takes place.
            if (l_state is not null)
            {
                s_state.OnExit();
                s_state = l_state;
                s_state.OnEnter();
            }
        }

        public static async Task StartCalibrationProcess(CalibrationStateProps p_props)
        {
            // A start request is ignored while Calibrating is current, so the props in use are
            // kept.
            if (IsCalibrating())
                return;
            s_state = new NotCalibrating(p_props);
            s_currentProps = p_props;
            await Calibrate();
        }

        public static void ResetCalibrationProcess()
        {
            if (!IsCalibrating())
                return;
            s_state.OnExit();
            s_state = new NotCalibrating(s_currentProps);
            s_state.OnEnter();
            OnResetCalibration();
        }

        private static void OnResetCalibration()
        {
            s_currentProps.m_onCalibrationReset.Invoke();
        }

        private static bool IsCalibrating()
        {
            return s_state is Calibrating;
        }
    }
}
