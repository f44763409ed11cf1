/*
 * Keeps the Project menu's simulation entry in step with the application mode. Entering SIMULATION
 * turns the entry into a stop item, and exiting turns it back into a start item, each carrying the
 * matching command string supplied through SetCmd. The item is read and written through the two
 * delegates passed in. It is always addressed by the path "Start Simulation", even while its text
 * reads "Stop Simulation".
 */
using System;
using GARTATRO.RuntimeEditor;

namespace XRTwin
{
public class SimulationMenuService
{
    private const string MENU_NAME = "Project";
    private const string START_SIMULATION_LABEL = "Start Simulation";
    private const string STOP_SIMULATION_LABEL = "Stop Simulation";
    private string m_goToSimulationCmd;
    private string m_stopSimulationCmd;

    private readonly Action<string, string, MenuItemInfo> m_setMenuInfo;
    private readonly Func<string, string, MenuItemInfo> m_getMenuInfo;
    private readonly string m_simulationPath = START_SIMULATION_LABEL;

    public SimulationMenuService(
        Func<string, string, MenuItemInfo> p_getMenuInfo,
        Action<string, string, MenuItemInfo> p_setMenuInfo,
        ApplicationStateMachine p_appStateMachine)
    {
        m_getMenuInfo = p_getMenuInfo;
        m_setMenuInfo = p_setMenuInfo;

        RegisterEvents(p_appStateMachine);
    }

    public void SetCmd(string p_gotosimCmd, string p_stopsimCmd) {
        m_goToSimulationCmd = p_gotosimCmd;
        m_stopSimulationCmd = p_stopsimCmd;
    }

    private void RegisterEvents(ApplicationStateMachine p_appStateMachine)
    {
        // Only the enter and exit events of the SIMULATION state are used.
        p_appStateMachine[XRApplicationMode.SIMULATION].Entered += OnSimulationEntered;
        p_appStateMachine[XRApplicationMode.SIMULATION].Exited += OnSimulationExited;
    }

    #region PUBLIC METHODS
    public void UnRegisterEvents(ApplicationStateMachine p_appStateMachine)
    {
        p_appStateMachine[XRApplicationMode.SIMULATION].Entered -= OnSimulationEntered;
        p_appStateMachine[XRApplicationMode.SIMULATION].Exited -= OnSimulationExited;
    }
    #endregion

    private void UpdateLabel(string p_label)
    {
        MenuItemInfo simulationMenuInfo = m_getMenuInfo.Invoke(MENU_NAME, m_simulationPath);
        simulationMenuInfo.m_text = p_label;
        // The command is chosen by comparing the label, so SetCmd has to run before the first mode
        // change or the stored command is null.
        simulationMenuInfo.m_command = p_label == START_SIMULATION_LABEL ? m_goToSimulationCmd : m_stopSimulationCmd;
        m_setMenuInfo.Invoke(MENU_NAME, m_simulationPath, simulationMenuInfo);
    }

    private void OnSimulationEntered()
    {
        UpdateLabel(STOP_SIMULATION_LABEL);
    }

    private void OnSimulationExited()
    {
        UpdateLabel(START_SIMULATION_LABEL);
    }
}
}
