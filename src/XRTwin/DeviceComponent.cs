/*
 * Binds an inspector panel to one device slot of the selected player entities. It does this by
 * wiring editor widgets to the first player's DeviceHandler at a given index and routing button
 * clicks to dialogs and to DeviceController. OnActivation stores the targets and index and calls
 * Init, which binds every editor and shows the SpaceMouse or Virtuose block. OnDataUpdated reruns
 * Init whenever the data model reports a change. Button listeners, the IOC-resolved services and
 * the WarningManager only exist after Start. Applied advanced settings flow into DeviceController
 * and into the player's UserBehaviour device.
 */
using Battlehub.RTCommon;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI;
using XRTwin.UI.Inspector;
using static DeviceController;
using static XRTwin.ManipulatorComplement;
/// <summary>
/// Class to manage the player component on the inspector. 
/// </summary>
namespace XRTwin
{
    public class DeviceComponent : InspectorEditor
    {
        /// <summary>
        /// Passed unchanged to CreateDialogWindow to choose which dialog window to build.
        /// </summary>
        private const string CAMERA_OBSERVER = "cameraobserver";
        private const string CONTROLLER_SETTING = "settingconrtoller";

        [SerializeField] private XRApplication m_application;

        [SerializeField] private Button m_openContextMenu = null;
        [SerializeField] private Button m_removeComponent = null;
        [SerializeField] private StringEditor m_controllerMode = null;
        [SerializeField] private ObjectEditor m_manupulatedObject = null;
        [SerializeField] private Button m_controllerModeBtn = null;
        [SerializeField] private BoolEditor m_targetAccordingScenario = null;


        [SerializeField] private StringEditor m_observerFrame = null;
        [SerializeField] private Button m_observerModeBtn = null;

        [SerializeField] private StringEditor m_configFile = null;
        [SerializeField] private Button m_saveConfig = null;
        [SerializeField] private Button m_configFileBtn = null;
        [SerializeField] private Button m_openSettingDialog = null;

        [SerializeField] private FloatEditor m_linearSpeed = null;
        [SerializeField] private FloatEditor m_angularSpeed = null;

        [SerializeField] private GameObject m_configurationVirtuose = null;
        [SerializeField] private GameObject m_configurationSpaceMouse = null;

        [SerializeField] private ComponentBehaviour m_componentBehaviour = null;

        /// <summary>
        /// Null until the first activation; OnDataUpdated checks this to skip rebinding when
        /// nothing is targeted.
        /// </summary>
        private Entity[] m_targets = null;
        private PlayerEntity[] m_playerEntities;
        private DeviceHandler m_controllersHandler;
        private DeviceController m_deviceController;
        /// <summary>
        /// Set only in OnApply; SaveConfigFile and OnAccepted write out whatever it holds at that
        /// moment.
        /// </summary>
        private VirtuoseController.VirtuoseConfig m_virtuoseConfig;
        private DeviceSettings m_deviceSettings;
        private WarningManager m_warningManager;
        /// <summary>
        /// Device slot on the player that this panel edits; it is passed to GetDeviceHandler and to
        /// every DeviceController call.
        /// </summary>
        private int m_index;
        /// <summary>
        /// Assigned in Init only when the first player has a UserBehaviour; OnApply and
        /// OnObserverChanged write claw and frame values into it.
        /// </summary>
        private UserBehaviour.Device m_device;
        private SceneObjectController m_scene;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = default)
        {
            // Reuses the sequence when it already is an Entity array, otherwise materialises it.
            // With an empty selection Init is skipped, so the index and bindings keep their
            // previous values.
            m_targets = p_entities as Entity[] ?? p_entities.ToArray();
            if (m_targets.Length != 0)
            {
                m_index = p_index;
                Init();
            }

            // A new ComponentOption is built on every activation for the context-menu button, and
            // the instance is not kept.
            new ComponentOption(m_application, Feature.DEVICE, m_openContextMenu);

            m_componentBehaviour.SetMode(true, Theme.LIGHT);
        }

        private void Init()
        {
            // Cast throws InvalidCastException if any target is not a PlayerEntity. Only the first
            // player's handler is bound, so with several players selected the editors show the
            // first one's values.
            m_playerEntities = m_targets.Cast<PlayerEntity>().ToArray();
            m_controllersHandler = m_playerEntities[0].GetDeviceHandler(m_index);

            // UpdateUI is the change callback, so picking another manipulator type immediately
            // swaps the visible configuration block.
            m_controllerMode.Init(m_controllersHandler, m_controllersHandler, Strong.PropertyInfo((DeviceHandler p_x) => p_x.ManipulatorType), null, string.Empty, null, null, new Battlehub.RTEditor.PropertyEditorCallback(UpdateUI));
            m_observerFrame.Init(m_controllersHandler, Strong.MemberInfo((DeviceHandler p_x) => p_x.CameraFrame), string.Empty, true, null);
            m_configFile.Init(m_controllersHandler, Strong.MemberInfo((DeviceHandler p_x) => p_x.FileName), string.Empty, true, null);

            m_manupulatedObject.Init(m_controllersHandler, Strong.MemberInfo((DeviceHandler p_x) => p_x.ManipulatedObject), string.Empty, FocusOnClick);
            m_targetAccordingScenario.Init(m_controllersHandler, Strong.MemberInfo((DeviceHandler p_x) => p_x.IsTargetAccordingToScenario), null, true, null);

            // Speed editors are bound only for a SpaceMouse; for other types they are left as they
            // were.
            if (m_controllersHandler.Type == ManipulatorType.SPACEMOUSE)
            {
                m_linearSpeed.Init(m_controllersHandler, Strong.MemberInfo((DeviceHandler p_x) => p_x.LinearSpeed), null, true, null);
                m_angularSpeed.Init(m_controllersHandler, Strong.MemberInfo((DeviceHandler p_x) => p_x.AngularSpeed), null, true, null);
            }

            // Runs after binding so block visibility matches the handler's current type.
            UpdateUI();

            // ElementAt throws if the player has fewer devices than m_index + 1.
            if (m_playerEntities[0].TryGetBehaviour<UserBehaviour>(Feature.USER, out UserBehaviour l_behaviour))
                m_device = l_behaviour.devices.ElementAt(m_index);
        }
        /// <summary>
        /// Listeners are anonymous lambdas, so OnDestroy detaches them with RemoveAllListeners
        /// rather than by reference.
        /// </summary>
        private void Start()
        {
            m_application.DataModel.DataUpdated += OnDataUpdated;

            m_removeComponent.onClick.AddListener(() => RemoveComponent());
            m_controllerModeBtn.onClick.AddListener(() => OpenControllerTypeDialog());
            m_observerModeBtn.onClick.AddListener(() => OpenObserverModeDialog());
            m_configFileBtn.onClick.AddListener(() => LoadConfigFile());
            m_openSettingDialog.onClick.AddListener(() => OpenSettingDialog());
            m_saveConfig.onClick.AddListener(() => SaveConfig());

            m_deviceController = IOC.Resolve<DeviceController>();
            m_scene = IOC.Resolve<SceneObjectController>();
            // Saving stays disabled until OnApply decides otherwise.
            m_saveConfig.interactable = false;
            m_warningManager = new WarningManager(m_application);
        }

        private void OnDestroy()
        {
            m_application.DataModel.DataUpdated -= OnDataUpdated;
            m_controllerModeBtn.onClick.RemoveAllListeners();
            m_observerModeBtn.onClick.RemoveAllListeners();
            m_removeComponent.onClick.RemoveAllListeners();
            m_configFileBtn.onClick.RemoveAllListeners();
            m_openSettingDialog.onClick.RemoveAllListeners();
            m_saveConfig.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Any entity update, whichever entity it concerns, rebinds all editors to the current
        /// targets.
        /// </summary>
        private void OnDataUpdated(Entity p_obj)
        {
            if (m_targets == null || m_targets.Length == 0)
                return;
            Init();
        }
        void OpenControllerTypeDialog()
        {
            m_deviceController.OpenDeviceDialog(m_index);
        }
        void OpenObserverModeDialog()
        {
            // Handlers are subscribed on each newly created dialog. OK and double-click both end
            // in OnObserverChanged.
            Dialog l_dialog = m_application.WindowManager.CreateDialogWindow(CAMERA_OBSERVER);
            l_dialog.HeaderText = "Observator frame";

            ObserverFrameTypeDialog l_observerFrame = l_dialog.Content.GetComponent<ObserverFrameTypeDialog>();
            l_observerFrame.OkButtonClicked += OnObserverChanged;
            l_observerFrame.DoubleClicked += OnObserverChanged;
            // Lets the dialog preselect the frame currently set on the handler once it has built
            // its content.
            l_observerFrame.FinishedInitDialog += OnFinishedInitDialog;
        }
        void OpenSettingDialog()
        {
            Dialog l_dialog = m_application.WindowManager.CreateDialogWindow(CONTROLLER_SETTING);
            l_dialog.HeaderText = "Advanced manipulation  settings";
            // The settings dialog receives the controller and slot index so it works on this
            // device; Apply carries the edited config back.
            m_deviceSettings = l_dialog.GetDialogContent<DeviceSettings>().FirstOrDefault();
            m_deviceSettings.DeviceController = m_deviceController;
            m_deviceSettings.Index = m_index;
            m_deviceSettings.Apply += OnApply;
        }
        /// <summary>
        /// Pushes every section of the received Virtuose config into DeviceController for this
        /// slot, then mirrors the claw fields into the UserBehaviour device.
        /// </summary>
        void OnApply(VirtuoseController.VirtuoseConfig p_virtuoseConfig, bool p_modifiedConfig)
        {
            m_virtuoseConfig = p_virtuoseConfig;

            m_deviceController.SetVirtuoseAddress(m_index, p_virtuoseConfig.address);
            m_deviceController.SetVirtuoseBaseFrame(m_index, m_virtuoseConfig.baseFrame);
            m_deviceController.SetTranslationFactor(m_index, m_virtuoseConfig.translationFactor);

            m_deviceController.SetVirtuoseClawConfiguration(m_index, m_virtuoseConfig.clawMin, m_virtuoseConfig.clawMax, m_virtuoseConfig.clawPlusButton, m_virtuoseConfig.clawMinusButton, m_virtuoseConfig.triggerSource, m_virtuoseConfig.triggerIndex);
            m_deviceController.SetVirtuoseForceFactor(m_index, m_virtuoseConfig.virtuoseForceFactor);
            m_deviceController.SetVirtuoseSpeedControl(m_index, m_virtuoseConfig.controlFactor, m_virtuoseConfig.controlTranslationActive, m_virtuoseConfig.controlRadius, m_virtuoseConfig.controlRotationActive, m_virtuoseConfig.controlAngle);
            m_deviceController.SetVirtuoseGains(m_index, m_virtuoseConfig.kt, m_virtuoseConfig.bt, m_virtuoseConfig.kr, m_virtuoseConfig.br);
            m_deviceController.SetVirtuoseButtons(m_index, m_virtuoseConfig.attachButton, m_virtuoseConfig.detachButton, m_virtuoseConfig.lockButton);

            // Marks the handler so other code can tell settings were applied to this device.
            m_controllersHandler.IsSettingApplied = true;

            // Example: applying changed settings while "arm.xml" is shown enables Save. An empty
            // or whitespace name, or p_modifiedConfig false, disables it.
            if (p_modifiedConfig && !string.IsNullOrWhiteSpace(m_configFile.GetValue()))
                m_saveConfig.interactable = true;
            else
                m_saveConfig.interactable = false;

            // Claw minimum becomes the close angle and maximum the open angle.
            m_device.m_closeAngle = m_virtuoseConfig.clawMin;
            m_device.m_openAngle = m_virtuoseConfig.clawMax;
            m_device.m_positiveRotationButton = m_virtuoseConfig.clawPlusButton;
            m_device.m_negativeRotationButton = m_virtuoseConfig.clawMinusButton;
            m_device.m_triggerSource = m_virtuoseConfig.triggerSource;
            m_device.m_triggerIndex = m_virtuoseConfig.triggerIndex;
        }

        void OnObserverChanged(CameraFrame p_cameraFrame)
        {
            // The handler keeps the frame as text for its string editor, while the device keeps
            // the enum value.
            m_controllersHandler.CameraFrame = p_cameraFrame.ToString();
            m_device.CameraFrame = p_cameraFrame;
        }
        void OnFinishedInitDialog(ObserverFrameTypeDialog p_observerFrame)
        {
            // Reads the live selection rather than m_targets. First throws on an empty selection,
            // and a non-player entity leaves the dialog uninitialised.
            SceneEntity l_entity = m_application.DataModel.Selection.Entities.First();
            if (l_entity.EntityType == EntityType.PLAYER)
            {
                PlayerEntity l_player = l_entity as PlayerEntity;

                p_observerFrame.InitDialog(l_player.GetDeviceHandler(m_index).TypeCameraFrame);
            }
        }
        void UpdateUI()
        {
            // SpaceMouse and Virtuose each show their own block; any other type hides both.
            m_configurationSpaceMouse.SetActive(m_controllersHandler.Type == ManipulatorType.SPACEMOUSE);
            m_configurationVirtuose.SetActive(m_controllersHandler.Type == ManipulatorType.VIRTUOSE);
        }
        void RemoveComponent()
        {
            Debug.Log($"[{GetType().Name}] Remove Device component at index {m_index}");
            // All selected players are passed, so the device feature at m_index is removed from
            // each of them.
            m_application.DataModel.Managers.Players.RemoveFeature(m_index, m_playerEntities, Feature.DEVICE);
        }

        /// <summary>
        /// Opens a modal Windows Forms dialog that blocks until closed.
        /// </summary>
        void LoadConfigFile()
        {
            var l_fileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                AutoUpgradeEnabled = false,
                RestoreDirectory = true,
                CheckFileExists = false,
                Title = "Load Config File",
                Filter = "xml (*.xml)|*.xml",
            };

            if (l_fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Handler and editor are updated only when the import reports success. Both store
                // the bare file name, so "C:\cfg\arm.xml" is shown as "arm.xml".
                if (m_deviceController.ImportVirtuoseConfigurations(m_index, l_fileDialog.FileName))
                {
                    m_controllersHandler.FileName = Path.GetFileName(l_fileDialog.FileName);
                    m_configFile.SetValue(Path.GetFileName(l_fileDialog.FileName));
                }
            }

        }

        void SaveConfigFile()
        {
            var l_fileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                AutoUpgradeEnabled = false,
                RestoreDirectory = true,
                CheckFileExists = false,
                Title = "Save Config File",
                Filter = "xml (*.xml)|*.xml",
            };

            if (l_fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Writes the last applied config to the chosen path; the editor then shows only
                // the file name.
                m_deviceController.SaveVirtuoseConfigurationFile(m_index, m_virtuoseConfig, l_fileDialog.FileName);
                m_configFile.SetValue(Path.GetFileName(l_fileDialog.FileName));
            }

        }

        /// <summary>
        /// Creates a watcher on the directory p_path that calls ReloadFile on changes. The watcher
        /// is referenced only by this local variable.
        /// </summary>
        private void RegisterEvent(string p_path)
        {
            var l_fileSystemWatcher = new FileSystemWatcher()
            {
                Path = p_path,
                NotifyFilter = NotifyFilters.Attributes
                                          | NotifyFilters.CreationTime
                                          | NotifyFilters.DirectoryName
                                          | NotifyFilters.FileName
                                          | NotifyFilters.LastAccess
                                          | NotifyFilters.LastWrite
                                          | NotifyFilters.Security
                                          | NotifyFilters.Size
            };
            l_fileSystemWatcher.Changed += ReloadFile;
            l_fileSystemWatcher.EnableRaisingEvents = true;
        }

        private void UnregisterEvent(string p_path)
        {
            var l_fileSystemWatcher = new FileSystemWatcher()
            {
                Path = p_path,
                NotifyFilter = NotifyFilters.Attributes
                                          | NotifyFilters.CreationTime
                                          | NotifyFilters.DirectoryName
                                          | NotifyFilters.FileName
                                          | NotifyFilters.LastAccess
                                          | NotifyFilters.LastWrite
                                          | NotifyFilters.Security
                                          | NotifyFilters.Size
            };
            l_fileSystemWatcher.Changed -= ReloadFile;
            l_fileSystemWatcher.EnableRaisingEvents = true;
        }

        private void ReloadFile(object p_sender, FileSystemEventArgs p_e)
        {
        }

        /// <summary>
        /// Deactivation switches the component block to its disabled, dark appearance.
        /// </summary>
        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.DARK);
        }

        /// <summary>
        /// Restriction mirrors activation: restricted uses the disabled dark mode, unrestricted the
        /// enabled light mode.
        /// </summary>
        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.DARK);
            }
            else
            {
                m_componentBehaviour.SetMode(true, Theme.LIGHT);
            }
        }

        private void SaveConfig()
        {
            // Without a file name there is nothing to overwrite, so the save-as dialog opens
            // directly. Save is disabled afterwards even if that dialog was cancelled.
            if(string.IsNullOrWhiteSpace(m_configFile.GetValue()))
            {
                SaveConfigFile();
                m_saveConfig.interactable = false;
                return;
            }

            // Otherwise the user must confirm; nothing is written until the dialog raises
            // Accepted.
            DialogContent l_warningCommand = (DialogContent)m_warningManager.OpenWarningDialog(m_application.IconLibrary.FetchDialog("warning").icon, "Save manipulator settings", "Overwrite settings.", "Are you sure you want to overwrite your manipulator configuration settings?", "Save and overwrite", "Cancel");
            l_warningCommand.Accepted += OnAccepted;
        }

        private void OnAccepted(DialogContent p_obj)
        {
            // Passes null instead of a path, leaving the choice of target file to
            // DeviceController.
            m_deviceController.SaveVirtuoseConfigurationFile(m_index, m_virtuoseConfig, null);
            m_saveConfig.interactable = false;
        }

        /// <summary>
        /// Click callback of the manipulated-object editor. Only Transform values lead to a focus;
        /// anything else is ignored.
        /// </summary>
        void FocusOnClick(object p_object)
        {
            if (p_object is Transform l_transform)
            {
                var l_entity = m_application.DataModel.GetEntityFromObject(l_transform.gameObject);
                m_scene.Focus(l_entity, true);
            }
        }
    }


}
