/*
 * Shows a progress dialog while the physics engine starts or stops, driven by events from the
 * scene manager and the progress bridge. The loading-start event and the STARTING_STOP report open
 * a dialog. DisplayReport maps each reported step and its ratio onto a fixed slice of the bar.
 * Loading end, GENERATING_ENDED, simulation end and log reports close the dialog. When loading or
 * the simulation ends with the scene FAILED, the last reported step is recorded, and log reports
 * are passed on through FailedToStart.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalmeTor.Core;
using RalmeTor.Studio;
using GARTATRO.RuntimeEditor;
using RalmeTor.Core.Component;

namespace XRTwin
{
public class SimulationProgressDisplay
{
    private const string PROGRESS_CMD = "progress";
    private XRApplication m_application;
    private XdeStudioProgressBridge m_xdeProgressBridge;
    private XsmSceneManager m_manager;

    private XdeScene m_scene;

    private bool m_failed;
    private XdeStudioProgressBridge.STARTING_OPERATION m_failureStep;
    private XdeStudioProgressBridge.STARTING_OPERATION m_lastStep;

    private ProgressDialog m_progressDialog;
    private bool m_isDialogAlive;

    public event Action<string> FailedToStart;

    public SimulationProgressDisplay(
        XRApplication p_application,
        XdeStudioProgressBridge p_xdeProgressBridge,
        XdeScene p_xdeScene)
    {
        m_application = p_application;
        m_xdeProgressBridge = p_xdeProgressBridge;
        m_scene = p_xdeScene;
        // The manager comes from the scene's Unity component when that component is a UCScene. The
        // subscriptions below need it to be non-null, or they throw.
        m_manager = (m_scene?.UnityComponent as UCScene)?.Manager;

        m_failed = false;
        m_failureStep = default(XdeStudioProgressBridge.STARTING_OPERATION);
        m_lastStep = default(XdeStudioProgressBridge.STARTING_OPERATION);

        m_manager.LogReport += OnFailedToStart;
        m_manager.SimulationLoadingStart += OnStartSimulationLoadingBegin;
        m_manager.SimulationLoadingEnd += OnStartSimulationLoadingAchievement;
        // Step progress comes from the bridge rather than the manager, so two event sources feed
        // the same dialog.
        m_xdeProgressBridge.ProgressReport += DisplayReport;
        m_manager.SimulationEnded += OnEndSimulationLoadingAchievement;
    }

    private void OpenProgressBar()
    {
        // A new dialog is created only when none is held. The Closed handler below clears only the
        // alive flag, not this reference.
        if (!m_progressDialog)
        {
            Dialog dialog;
            dialog = m_application.WindowManager.CreateDialogWindow(PROGRESS_CMD);
            dialog.HeaderText = "Initialization";
            m_progressDialog = dialog.GetDialogContent<ProgressDialog>().FirstOrDefault();
            m_progressDialog.Init("Starting physics engine", "Please Wait ...", 1, 1);
            // Clearing m_isDialogAlive makes later reports skip a dialog that has already closed.
            m_progressDialog.Closed += (DialogContent p_dialog) => { m_isDialogAlive = false;};
            m_isDialogAlive = true;
        }
    }

    /// <summary>
    /// The start steps fill the bar in order: models from 0 to 0.02, rigid bodies from 0.02 to
    /// 0.03, joints linearly from 0.03 to 0.05, and behavior from 0.05 to 1.0. For example, a
    /// GENERATING_JOINTS ratio of 0.5 gives 0.5*0.02+0.03 = 0.04, and a GENERATING_BEHAVIOR ratio
    /// of 0.5 gives 0.525. The stop steps reuse the bar: 0 to 0.1, then 0.1 to 0.2, then unloading
    /// from 0.2 to 1.0.
    /// </summary>
    private void DisplayReport(XdeStudioProgressBridge.STARTING_OPERATION p_type, float p_ratio)
    {
        // Saved before the switch so that a failure detected at loading end can record the step
        // that was reached.
        m_lastStep = p_type;
        switch (p_type)
        {
            case XdeStudioProgressBridge.STARTING_OPERATION.GENERATING_MODELS:
                {
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Starting physics engine");

                        // This step only jumps between two values: a ratio of 0 sets the start of
                        // its slice, and any other ratio sets the end.
                        m_progressDialog.ProgressBarManager.SetProgress(p_ratio == 0 ? 0f : 0.02f);
                    }
                    break;
                }
            case XdeStudioProgressBridge.STARTING_OPERATION.GENERATING_RIGID_BODIES:
                {
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Starting physics engine");
                        m_progressDialog.ProgressBarManager.SetProgress(p_ratio == 0 ? 0.02f : 0.03f);
                    }
                    break;
                }
            case XdeStudioProgressBridge.STARTING_OPERATION.GENERATING_JOINTS:
                {
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Starting physics engine");
                        var progress = p_ratio * 0.02f + 0.03f;
                        m_progressDialog.ProgressBarManager.SetProgress(progress);
                    }
                    break;
                }
            case XdeStudioProgressBridge.STARTING_OPERATION.GENERATING_BEHAVIOR:
                {
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Configuring objects behavior");
                        var progress = p_ratio * 0.95f + 0.05f;
                        m_progressDialog.ProgressBarManager.SetProgress(progress);
                    }
                    break;
                }
            case XdeStudioProgressBridge.STARTING_OPERATION.GENERATING_ENDED:
                {
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Configuring objects behavior");
                        m_progressDialog.CloseDialog();
                    }

                    break;
                }
            case XdeStudioProgressBridge.STARTING_OPERATION.STARTING_STOP:
                {
                    // Opens the dialog before the alive check below, so the stop sequence shows
                    // progress from its first report.
                    OnEndSimulationLoadingBegin();
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Stopping physics engine");

                        m_progressDialog.ProgressBarManager.SetProgress(p_ratio == 0 ? 0f : 0.1f);
                    }

                    break;
                }
            case XdeStudioProgressBridge.STARTING_OPERATION.STARTING_LOAD_TABLE:
                {
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Stopping physics engine");
                        m_progressDialog.ProgressBarManager.SetProgress(p_ratio == 0 ? 0.1f : 0.2f);
                    }

                    break;
                }
            case XdeStudioProgressBridge.STARTING_OPERATION.STARTING_UNLOAD_SCENE:
                {
                    if (m_isDialogAlive)
                    {
                        m_progressDialog.SetActionText("Resetting components and cleaning scene");
                        var progress = p_ratio * 0.8f + 0.2f;
                        m_progressDialog.ProgressBarManager.SetProgress(progress);
                    }

                    break;
                }
        }
    }

    private void OnStartSimulationLoadingBegin()
    {
        OpenProgressBar();
        m_failed = false;
        m_failureStep = default(XdeStudioProgressBridge.STARTING_OPERATION);
    }
    private void OnStartSimulationLoadingAchievement()
    {
        // Closes whatever dialog is held, then checks whether the start left the scene FAILED.
        if (m_progressDialog != null)
        {
            m_progressDialog.CloseDialog();
        }

        if ((m_scene.SimulationState == SIMULATION_STATE.FAILED))
        {
            m_failed = true;
            // m_lastStep is the latest step DisplayReport saw, so it marks where starting stopped.
            m_failureStep = m_lastStep;
        }
    }

    private void OnEndSimulationLoadingBegin()
    {
        OpenProgressBar();
    }

    private async Task OnEndSimulationLoadingAchievement()
    {
        // Runs when the simulation ends and closes the dialog opened for the stop sequence. It
        // then records the failure step if the scene ended FAILED.
        m_progressDialog.CloseDialog();
        if (m_scene.SimulationState == SIMULATION_STATE.FAILED)
        {
            m_failed = true;
            m_failureStep = m_lastStep;
        }
    }

    /// <summary>
    /// Closes the dialog and passes the manager's log text to FailedToStart subscribers;
    /// SimulationController re-raises it.
    /// </summary>
    private void OnFailedToStart(string p_log) {
        m_progressDialog.CloseDialog();
        FailedToStart?.Invoke(p_log);
    }
}
}
