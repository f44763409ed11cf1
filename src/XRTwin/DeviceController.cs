/*
 * Keeps each user's device slots in step. The USER behaviour's devices list holds the stored data,
 * and PlayerEntity.DeviceHandler holds the runtime handlers, kept at the same index as that data.
 * An add command appends data, builds the handler and only then adds a DEVICE feature. Loading
 * players builds handlers only for slots past those already built. Removing a DEVICE feature tears
 * down the handler, drops both entries and renumbers the slots after it. The inspector's setters
 * reach a slot by index through the current player and write the runtime device, and in several
 * cases also the stored data so the choice survives a rebuild.
 */
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using RalmeTor.Core;
using RalmeTor.Haptic;
using RalmeTor.Studio;
using UnityEngine;
using XRTwin;
using XRTwin.Data;

/// <summary>
/// Manipulation devices of the current user (space mouse, Virtuose arm, VIVE tracker): adds them
/// on the "add..." commands (one DEVICE feature and one <see cref="UserBehaviour.Device"/> each),
/// rebuilds them when a player is loaded, removes them with their inspector component, and applies
/// the settings the device inspector edits.
/// </summary>
public class DeviceController : MonoBehaviour, ICommandHandler
{
    /// <summary>
    /// No add command exists for NONE or MANNEQUIN, and CreateDeviceHandler adds components only
    /// for SPACEMOUSE and VIRTUOSE, so a VIVE_TRACKER slot gets a bare object.
    /// </summary>
    public enum ManipulatorType
    {
        NONE,
        MANNEQUIN,
        SPACEMOUSE,
        VIRTUOSE,
        VIVE_TRACKER
    }

    private const string DEVICE_CMD = "device";
    private const string ADD_SPACEMOUSE_CMD = "addspacemouse";
    private const string ADD_VIVETRACKER_CMD = "addvivetracker";
    private const string ADD_VIRTUOSE_CMD = "addvirtuose";

    [SerializeField] private XRApplication m_application;
    [SerializeField] private XdeScene m_xdeScene;

    private readonly VirtuoseController m_virtuoseController = new VirtuoseController();
    private PlayerEntityManager m_manager;

    public string[] Commands => new[] { DEVICE_CMD, ADD_SPACEMOUSE_CMD, ADD_VIVETRACKER_CMD, ADD_VIRTUOSE_CMD };

    private PlayerEntity CurrentPlayer => m_manager?.CurrentPlayer;

    /// <summary>
    /// m_manager is read from the application's data model here, so m_application must be assigned
    /// before the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        IOC.Register(this);
        m_manager = m_application.DataModel.Managers.Players;
        m_manager.EntitiesCreated += OnPlayersCreated;
        m_manager.ComponentRemoved += OnComponentRemoved;
        m_application.RegisterHandler(this);
    }

    /// <summary>
    /// Unsubscribes from the manager captured in OnEnable, in the reverse order of OnEnable.
    /// </summary>
    private void OnDisable()
    {
        m_manager.EntitiesCreated -= OnPlayersCreated;
        m_manager.ComponentRemoved -= OnComponentRemoved;
        m_application.UnregisterHandler(this);
        IOC.Unregister(this);
    }

    public bool Validate(MenuItemValidationArgs p_args)
    {
        // Devices are added to an existing user in design mode only.
        return CurrentPlayer != null && m_application.ApplicationModeMachine.CurrentState.Mode == XRApplicationMode.DESIGN;
    }

    public void Execute(string p_command)
    {
        switch (p_command)
        {
            // -1 opens the dialog with no initial type, because GetDeviceDatas returns null for a
            // negative index.
            case DEVICE_CMD: OpenDeviceDialog(-1); break;
            case ADD_SPACEMOUSE_CMD: AddDevice(CurrentPlayer, new UserBehaviour.Device { m_type = ManipulatorType.SPACEMOUSE }); break;
            case ADD_VIVETRACKER_CMD: AddDevice(CurrentPlayer, new UserBehaviour.Device { m_type = ManipulatorType.VIVE_TRACKER }); break;
            case ADD_VIRTUOSE_CMD: AddDevice(CurrentPlayer, new UserBehaviour.Device { m_type = ManipulatorType.VIRTUOSE }); break;
            // Unknown commands are only logged.
            default: Debug.LogWarning($"DeviceController::Execute : Unknown command {p_command}"); break;
        }
    }

    /// <summary>
    /// Opens the device type library; p_index is the slot whose type is shown first (-1: none).
    /// </summary>
    public void OpenDeviceDialog(int p_index)
    {
        // The dialog opens regardless; InitialType is set only when both the AddDeviceDialog
        // content and the slot's data exist.
        Dialog l_dialog = m_application.WindowManager.CreateDialogWindow(DEVICE_CMD);
        l_dialog.HeaderText = "Add Device";
        XRTwin.UI.AddDeviceDialog l_content = l_dialog.GetDialogContent<XRTwin.UI.AddDeviceDialog>().FirstOrDefault();
        UserBehaviour.Device l_device = GetDeviceDatas(p_index);
        if (l_content != null && l_device != null)
            l_content.InitialType = l_device.m_type;
    }

    #region DEVICES

    private void AddDevice(PlayerEntity p_player, UserBehaviour.Device p_device)
    {
        // Without a player or a USER behaviour, nothing is added.
        if (p_player == null || !p_player.TryGetBehaviour(Feature.USER, out UserBehaviour l_user))
            return;

        // After this append the new slot's index is Count - 1; for example, a user with two
        // devices gets slot 2.
        l_user.devices.Add(p_device);
        // the handler first: the new DEVICE feature shows its editor, which reads the handler of its slot
        CreateDeviceHandler(p_player, l_user.devices.Count - 1);
        m_manager.AddFeature(new List<SceneEntity> { p_player }, Feature.DEVICE);
        // Refreshes the selection with the player after its DEVICE feature is added.
        m_application.DataModel.Selection.RefreshSelection(new[] { p_player });
    }

    /// <summary>
    /// Builds the device object of the slot and its handler from the stored device data.
    /// </summary>
    private void CreateDeviceHandler(PlayerEntity p_player, int p_index)
    {
        // The result is not checked: both callers pass a player whose USER behaviour has a slot at
        // p_index (AddDevice right after appending, OnPlayersCreated within the list's bounds).
        p_player.TryGetBehaviour(Feature.USER, out UserBehaviour l_user);
        UserBehaviour.Device l_data = l_user.devices[p_index];

        // Named after the type, for example "VIRTUOSE", and parented under this controller with
        // its local values kept.
        GameObject l_device = new GameObject(l_data.m_type.ToString());
        l_device.transform.SetParent(transform, false);
        switch (l_data.m_type)
        {
            case ManipulatorType.SPACEMOUSE:
                l_device.AddComponent<XdeSpaceMouse>();
                l_device.AddComponent<XdeVelocityBasedManipulator>();
                break;
            case ManipulatorType.VIRTUOSE:
                // These are the three components VirtuoseHandler looks up on a device object; the
                // manipulator is given this device as its device.
                XdeVirtuose l_virtuose = l_device.AddComponent<XdeVirtuose>();
                l_device.AddComponent<XdeHapticManipulator>().device = l_virtuose;
                l_device.AddComponent<XdeVirtuoseButtonListener>();
                break;
        }

        // The complement takes the stored camera frame and claw settings, so a rebuilt slot keeps
        // what was saved.
        ManipulatorComplement l_complement = new ManipulatorComplement(l_data.m_type, m_xdeScene, this, l_data.CameraFrame, 0);
        l_complement.SetButtons(l_data.m_closeAngle, l_data.m_openAngle, l_data.m_positiveRotationButton, l_data.m_negativeRotationButton, l_data.m_triggerSource, l_data.m_triggerIndex);
        DeviceHandler l_handler = new DeviceHandler(p_index, this, l_complement, l_device);
        // An empty stored file name leaves the handler's FileName as the constructor set it.
        if (!string.IsNullOrEmpty(l_data.m_fileName))
            l_handler.FileName = l_data.m_fileName;
        // Appending keeps the handler list aligned with the data list only because slots are built
        // in index order.
        p_player.DeviceHandler.Add(l_handler);
    }

    /// <summary>
    /// A loaded player keeps its device data: its devices are rebuilt.
    /// </summary>
    private void OnPlayersCreated(EntityCreationEvent p_event)
    {
        // Every player is scanned, not only the new ones. Starting at the handler count builds
        // only the missing slots; for example, 3 stored devices and 1 handler build slots 1 and 2.
        foreach (PlayerEntity l_player in m_manager.Entities)
        {
            if (!l_player.TryGetBehaviour(Feature.USER, out UserBehaviour l_user))
                continue;
            for (int i = l_player.DeviceHandler.Count; i < l_user.devices.Count; i++)
                CreateDeviceHandler(l_player, i);
        }
    }

    private void OnComponentRemoved(int p_index, IEnumerable<Entity> p_entities, Feature p_feature)
    {
        // Only DEVICE removals concern this controller.
        if (p_feature != Feature.DEVICE)
            return;

        foreach (PlayerEntity l_player in p_entities.OfType<PlayerEntity>())
        {
            // The feature's index is used as the slot index; players without a handler at that
            // index are skipped.
            DeviceHandler l_handler = l_player.GetDeviceHandler(p_index);
            if (l_handler == null)
                continue;
            // The handler clears itself and removes its device before it leaves the list.
            l_handler.ClearHandler();
            l_handler.RemoveDevice();
            l_player.DeviceHandler.RemoveAt(p_index);
            // The data entry is removed only if it exists, so the data and handler lists stay the
            // same length.
            if (l_player.TryGetBehaviour(Feature.USER, out UserBehaviour l_user) && p_index < l_user.devices.Count)
                l_user.devices.RemoveAt(p_index);
            // The slots after the removed one move down by one.
            for (int i = p_index; i < l_player.DeviceHandler.Count; i++)
                l_player.DeviceHandler[i].UpdateIndex(i);
        }
    }

    /// <summary>
    /// Null when there is no current player or no handler at that index.
    /// </summary>
    private DeviceHandler GetHandler(int p_index) => CurrentPlayer?.GetDeviceHandler(p_index);

    public UserBehaviour.Device GetDeviceDatas(int p_index)
    {
        if (CurrentPlayer == null || !CurrentPlayer.TryGetBehaviour(Feature.USER, out UserBehaviour l_user))
            return null;
        // Out-of-range indices, including -1, return null instead of throwing.
        return p_index >= 0 && p_index < l_user.devices.Count ? l_user.devices[p_index] : null;
    }

    #endregion

    #region OBSERVATION FRAME

    /// <summary>
    /// Reads back the camera fields that SetObservationFrameInfo writes on the complement.
    /// </summary>
    public void GetObservationFrameInfo(ManipulatorComplement p_complement, out ManipulatorComplement.CameraType p_cameraType, out int p_cameraIndex, out ManipulatorComplement.CameraFrame p_cameraFrame)
    {
        p_cameraType = p_complement.m_cameraType;
        p_cameraIndex = p_complement.m_cameraIndex;
        p_cameraFrame = p_complement.m_cameraFrame;
    }

    /// <summary>
    /// Writes all three camera fields on the complement but stores only the frame in the slot's
    /// data. It then resolves the Transform with GetCamera and hands it to the slot's handler, if
    /// the slot has one.
    /// </summary>
    public void SetObservationFrameInfo(int p_index, ManipulatorComplement p_complement, ManipulatorComplement.CameraType p_cameraType, int p_cameraIndex, ManipulatorComplement.CameraFrame p_cameraFrame)
    {
        p_complement.m_cameraType = p_cameraType;
        p_complement.m_cameraIndex = p_cameraIndex;
        p_complement.m_cameraFrame = p_cameraFrame;
        UserBehaviour.Device l_data = GetDeviceDatas(p_index);
        if (l_data != null)
            l_data.CameraFrame = p_cameraFrame;
        GetHandler(p_index)?.SetObservationFrame(GetCamera(p_cameraType, p_cameraFrame));
    }

    /// <summary>
    /// Applies the frame to every device of the current user.
    /// </summary>
    public void SetObservationFrame(Transform p_frame)
    {
        if (CurrentPlayer == null)
            return;
        foreach (DeviceHandler l_handler in CurrentPlayer.DeviceHandler)
            l_handler.SetObservationFrame(p_frame);
    }

    /// <summary>
    /// The user's camera (EYE_FRAME), the user's root (BASE_FRAME) or the camera projected on the
    /// horizontal plane (EYE_2D_FRAME); an additional camera is taken as is.
    /// </summary>
    public Transform GetCamera(ManipulatorComplement.CameraType p_cameraType, ManipulatorComplement.CameraFrame p_cameraFrame)
    {
        // Falls back to the main camera when there is no PlayerController or it has no camera;
        // l_camera can still end up null.
        PlayerController l_playerController = IOC.Resolve<PlayerController>();
        Transform l_camera = l_playerController?.PlayerCamera != null ? l_playerController.PlayerCamera.transform : Camera.main?.transform;
        // An additional camera ignores the frame choice and returns the camera found above.
        if (p_cameraType == ManipulatorComplement.CameraType.ADDITIONAL_CAMERA)
            return l_camera;

        switch (p_cameraFrame)
        {
            case ManipulatorComplement.CameraFrame.BASE_FRAME:
                // Falls back to the camera when the player has no scene part.
                return l_playerController?.PlayerScenePart != null ? l_playerController.PlayerScenePart.transform : l_camera;
            case ManipulatorComplement.CameraFrame.EYE_2D_FRAME:
                if (l_camera == null)
                    return null;
                // Searches under the camera's parent, or under the camera when it has no parent,
                // so an existing projection is reused rather than created on each call.
                Transform2DProjection l_projection = l_camera.parent != null ? l_camera.parent.GetComponentInChildren<Transform2DProjection>() : l_camera.GetComponentInChildren<Transform2DProjection>();
                if (l_projection == null)
                {
                    // Created only when none is found. It projects the camera and sits beside it
                    // under the same parent, or under the camera itself, which is where the search
                    // above looks next time.
                    GameObject l_object = new GameObject(l_camera.name + "(Projected)");
                    l_projection = l_object.AddComponent<Transform2DProjection>();
                    l_projection.ProjectedTransform = l_camera;
                    l_object.transform.SetParent(l_camera.parent != null ? l_camera.parent : l_camera);
                }
                return l_projection.transform;
            default:
                return l_camera;
        }
    }

    /// <summary>
    /// Follows the scenario's target with the manipulator, or releases it.
    /// </summary>
    public void SyncManipulatorToScenarioTarget(GameObject p_device, int p_index, XdeVelocityBasedManipulator p_manipulator, bool p_value)
    {
        // Stores the choice in the slot's data. Only false acts on the manipulator, by clearing
        // its target rigid body.
        UserBehaviour.Device l_data = GetDeviceDatas(p_index);
        if (l_data != null)
            l_data.m_syncToScenarioTarget = p_value;
        if (!p_value)
            p_manipulator.SetTargetRigidBody(null);
    }

    #endregion

    #region VIRTUOSE

    /// <summary>
    /// Runs the action only when the slot's handler has a Virtuose device, so calls for other
    /// device types do nothing.
    /// </summary>
    private void OnVirtuose(int p_index, System.Action<XdeVirtuose> p_action)
    {
        XdeVirtuose l_virtuose = GetHandler(p_index)?.VirtuoseHandler?.XdeVirtuose;
        if (l_virtuose != null)
            p_action(l_virtuose);
    }

    public void SetVirtuoseAddress(int p_index, string p_address) => GetHandler(p_index)?.VirtuoseHandler?.SetVirtuoseAddress(p_address);

    public void SetVirtuoseBaseFrame(int p_index, Vector3 p_baseFrame) => GetHandler(p_index)?.VirtuoseHandler?.SetVirtuoseBaseFrame(p_baseFrame);

    public void SetTranslationFactor(int p_index, double p_factor) => OnVirtuose(p_index, p_virtuose => p_virtuose.SetSpeedFactor(p_factor));

    public void SetVirtuoseForceFactor(int p_index, double p_factor) => OnVirtuose(p_index, p_virtuose => p_virtuose.SetForceFactor(p_factor));

    /// <summary>
    /// SetGains receives the values in the order kt, kr, bt, br.
    /// </summary>
    public void SetVirtuoseGains(int p_index, float p_kt, float p_bt, float p_kr, float p_br) => OnVirtuose(p_index, p_virtuose => p_virtuose.SetGains(p_kt, p_kr, p_bt, p_br));

    /// <summary>
    /// Does nothing when the slot has no Virtuose handler; otherwise all five values are stored
    /// first, then ConfigureSpeedControl is called.
    /// </summary>
    public void SetVirtuoseSpeedControl(int p_index, double p_factor, bool p_translationActive, double p_radius, bool p_rotationActive, double p_angle)
    {
        VirtuoseHandler l_handler = GetHandler(p_index)?.VirtuoseHandler;
        if (l_handler == null)
            return;
        l_handler.SetVirtuoseSpeedControl(p_factor, p_translationActive, p_radius, p_rotationActive, p_angle);
        l_handler.XdeVirtuose.ConfigureSpeedControl();
    }

    /// <summary>
    /// Also re-points the slot's listener at its own device and manipulator before setting the
    /// indices.
    /// </summary>
    public void SetVirtuoseButtons(int p_index, int p_attachButton, int p_detachButton, int p_lockButton) => GetHandler(p_index)?.VirtuoseHandler?.InitXdeVirtuoseButtonListener(p_attachButton, p_detachButton, p_lockButton);

    public void SetVirtuoseClawConfiguration(int p_index, float p_closeAngle, float p_openAngle, int p_positiveRotationButton, int p_negativeRotationButton, int p_triggerSource, int p_triggerIndex)
    {
        // Changes only the runtime complement; the stored device data keeps the values it was
        // built with.
        GetHandler(p_index)?.ManipulatorComplement.SetButtons(p_closeAngle, p_openAngle, p_positiveRotationButton, p_negativeRotationButton, p_triggerSource, p_triggerIndex);
    }

    /// <summary>
    /// Reads a Virtuose configuration file and applies it to the device of the slot.
    /// </summary>
    public bool ImportVirtuoseConfigurations(int p_index, string p_path)
    {
        // Returns false and leaves the slot untouched when there is no handler or the file fails
        // to load.
        DeviceHandler l_handler = GetHandler(p_index);
        if (l_handler == null || !m_virtuoseController.LoadVirtuoseConfigurationFile(p_path, out VirtuoseController.VirtuoseConfig l_config))
            return false;
        l_handler.InitVirtuose(l_config);
        UserBehaviour.Device l_data = GetDeviceDatas(p_index);
        // Only the file name, not the full path, goes into the data; CreateDeviceHandler gives it
        // back to a rebuilt handler.
        if (l_data != null)
            l_data.m_fileName = System.IO.Path.GetFileName(p_path);
        return true;
    }

    /// <summary>The configuration of the slot's Virtuose; the default one when it has none.</summary>
    public VirtuoseController.VirtuoseConfig GetVirtuoseConfig(int p_index) => GetHandler(p_index)?.m_virtuoseConfig ?? default;

    public void SaveVirtuoseConfigurationFile(int p_index, VirtuoseController.VirtuoseConfig p_config, string p_path)
    {
        // Does not look up the slot's handler; the index, config and path go straight to the
        // VirtuoseController.
        m_virtuoseController.SaveVirtuoseConfigurationFile(p_index, p_config, p_path);
    }

    #endregion
}
