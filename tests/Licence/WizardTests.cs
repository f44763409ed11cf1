/*
 * Builds a licence page entirely in code: a checker, a wizard factory and a banner, all wired to
 * one XRKitting validator. It steps the player loop once so they start, then drives the generated
 * activator through a refused key and a floating server it cannot reach. Serialized member fields
 * are filled with Scene.Set and read back by reflection through Field. WizardPrefab and its small
 * helpers put the prefab together from empty RectTransform objects, and every configurator gets
 * empty lists, so its state changes have nothing to switch.
 */
using System.Collections.Generic;
using LicenseManager;
using LicenseManager.Core;
using LicenseManager.Utils;
using LicenseManager.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Licence
{
    /// <summary>
    /// The licence page: the checker starts the services and the factory builds a wizard per licence from its
    /// prefab; the user's clicks go through the wizard to the service and the refusal shows in the wizard.
    /// </summary>
    public class WizardTests
    {
        [Fact]
        public void LicencePageShowsTheRefusalsAndSavesTheFloatingServerItCouldNotReach()
        {
            Scene.NewSettingsFolder();
            // The same validator goes to the checker, the factory and the banner, so the status
            // each one shows comes from one service.
            var validator = Scene.Validator<XRKittingLicenseValidator>();
            var page = new GameObject("LicencePage", typeof(RectTransform));
            var checker = page.AddComponent<LicenseChecker>();
            Scene.Set(checker, "m_licenses", new LicenseValidator[] { validator });
            Scene.Set(checker, "m_licenseValidated", new LicenseChecker.LicenseEvent());
            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(page.transform, false);
            var factory = page.AddComponent<WizardFactory>();
            Scene.Set(factory, "m_content", content.transform);
            Scene.Set(factory, "m_wizardPrefab", WizardPrefab());
            Scene.Set(factory, "m_validators", new LicenseValidator[] { validator });
            GameObject bannerView = Child(page, "Banner");
            // The banner object is inactive while its fields are set and is activated afterwards.
            // Unity delays Awake and OnEnable on an inactive object, so the banner only starts
            // once it is fully wired.
            bannerView.SetActive(false);
            var banner = bannerView.AddComponent<LicenseBanner>();
            Scene.Set(banner, "m_licenseValidator", validator);
            Scene.Set(banner, "m_titleLabel", Text(bannerView, "Title"));
            Scene.Set(banner, "m_messageLabel", Text(bannerView, "Message"));
            Scene.Set(banner, "m_viewConfigurator", Status(bannerView));
            bannerView.SetActive(true);
            // One player-loop step runs the components' start-up. The asserts below show the
            // factory has put a wizard under Content by then.
            PlayerLoop.Step();

            var activator = content.GetComponentInChildren<LicenseActivator>();
            // Both refusals later in this test appear in the machine panel's error label.
            TMP_Text message = Field<LicenseActivator.ActivationPanel>(activator, "m_machine").errorMessage;
            Button activate = Field<Button>(activator, "m_activateButton");
            // no licence: the activator shows, in node-locked online mode, saved as the licence's first setting
            Assert.True(activator.isActiveAndEnabled);
            // The controller is searched including inactive objects, because it exists in the
            // wizard but is switched off while no licence is active.
            Assert.False(content.GetComponentInChildren<LicenseController>(true).gameObject.activeSelf);
            // Mode 0 is read back from the settings file, so start-up has already written it to
            // disk, not only kept it in memory.
            Assert.Equal(0, Configuration.LoadConfiguration("XRKitting").mode);
            // the banner shows the library's refusal
            Assert.Equal("XRKitting", Field<TextMeshProUGUI>(banner, "m_titleLabel").text);
            Assert.Equal("Error 17: Refused: no licence is activated on this machine.", Field<TextMeshProUGUI>(banner, "m_messageLabel").text);

            TMP_InputField key = Field<TMP_InputField>(activator, "m_inputKey");
            // The same key in lower case leaves Activate disabled, while upper case wrapped in
            // spaces enables it. Surrounding spaces are tolerated but lower case is not.
            key.text = "abcd-0123-ABCD-0123-ABCD-0123-ABCD";
            Assert.False(activate.interactable);
            key.text = " ABCD-0123-ABCD-0123-ABCD-0123-ABCD ";
            Assert.True(activate.interactable);
            // Activation is called directly instead of through the button. The library refuses the
            // key and the validator turns to ERROR.
            activator.OnClickActivateNodelockOnline();
            Assert.Equal("Activation key is not recognized. Please check the key or contact support@example.org for assistance.", message.text);
            Assert.Equal(LicenseState.ERROR, validator.Status.state);

            // floating: the mode is switched and saved, then the server is saved and refuses the connection
            Field<LicenseActivator.ActivationPanel>(activator, "m_machine").check.isOn = false;
            Field<TMP_InputField>(activator, "m_serverIPField_ipf").text = "licences.local";
            // The port is typed with a space, "27 000", and is found saved as "27000", so the
            // space is removed before saving.
            Field<TMP_InputField>(activator, "m_serverPortField_ipf").text = "27 000";
            // The settings file is read only after the connection has failed with TF_E_INET.
            // Server, port and Floating mode are therefore saved before, or regardless of, the
            // connection result.
            activator.OnClickConnectToServer();
            ServiceSettings settings = Configuration.LoadConfiguration("XRKitting");
            Assert.Equal(("licences.local", "27000", (int)LicenseType.Floating), (settings.server, settings.port, settings.mode));
            Assert.Equal(LicenseError.TF_E_INET, validator.Service.ErrorCode);
            // The internet error shows a generic message in the machine panel's label, not the
            // library's text.
            Assert.Equal("Error occured please contact support@example.org", message.text);
            // DestroyImmediate removes the page and all its children at once, instead of at the
            // end of a frame.
            Object.DestroyImmediate(page);
        }

        /// <summary>
        /// Reads a field by name, public or not, through reflection. A wrong name gives a null
        /// FieldInfo, so the GetValue call throws and the test fails.
        /// </summary>
        static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
        }

        /// <summary>
        /// The wizard prefab: a controller (shown once a licence is activated) and an activator (key, offline files,
        /// floating server). It is kept under an inactive holder, as a prefab asset stays out of the scene.
        /// </summary>
        static GameObject WizardPrefab()
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            // The wizard's own activeSelf stays true, so a copy placed under an active parent is
            // active. Only the holder is switched off.
            GameObject wizard = Child(holder, "Wizard");

            GameObject controllerView = Child(wizard, "Controller");
            var controller = controllerView.AddComponent<LicenseController>();
            Scene.Set(controller, "m_title", Text(controllerView, "Title"));
            Scene.Set(controller, "m_message", Text(controllerView, "Message"));
            // Status is called twice, which gives the controller two separate Status children
            // rather than one shared configurator.
            Scene.Set(controller, "m_viewConfigurator", Status(controllerView));
            Scene.Set(controller, "m_messageConfigurator", Status(controllerView));
            Scene.Set(controller, "m_modeConfigurator", Mode(controllerView));

            GameObject activatorView = Child(wizard, "Activator");
            var activator = activatorView.AddComponent<LicenseActivator>();
            Scene.Set(activator, "m_title", Text(activatorView, "Title"));
            Scene.Set(activator, "m_activatorView", activatorView);
            Scene.Set(activator, "m_modeConfigurator", Mode(activatorView));
            // Each activation panel pairs a toggle with its own error label. The test unchecks the
            // machine toggle to pick floating.
            Scene.Set(activator, "m_machine", new LicenseActivator.ActivationPanel { check = Child(activatorView, "Machine").AddComponent<Toggle>(), errorMessage = Text(activatorView, "MachineError") });
            Scene.Set(activator, "m_floating", new LicenseActivator.ActivationPanel { check = Child(activatorView, "Floating").AddComponent<Toggle>(), errorMessage = Text(activatorView, "FloatingError") });
            Scene.Set(activator, "m_activateButton", Child(activatorView, "Activate").AddComponent<Button>());
            Scene.Set(activator, "m_messageConfigurator", Status(activatorView));
            // Key, server and port fields are bare TMP_InputField components with no text area.
            // The test only sets and reads their text.
            Scene.Set(activator, "m_inputKey", Child(activatorView, "Key").AddComponent<TMP_InputField>());
            Scene.Set(activator, "m_machineMode", Child(activatorView, "Offline").AddComponent<Toggle>());
            Scene.Set(activator, "m_dropdown", Child(activatorView, "OfflineFiles"));
            Scene.Set(activator, "m_online", Child(activatorView, "OnlineIcon").AddComponent<Image>());
            Scene.Set(activator, "m_offline", Child(activatorView, "OfflineIcon").AddComponent<Image>());
            Scene.Set(activator, "m_serverIPField_ipf", Child(activatorView, "Server").AddComponent<TMP_InputField>());
            Scene.Set(activator, "m_serverPortField_ipf", Child(activatorView, "Port").AddComponent<TMP_InputField>());

            // WizardBase is added last, once the controller and activator exist. It receives both,
            // plus a new ColorTheme.
            var view = wizard.AddComponent<WizardBase>();
            Scene.Set(view, "m_colorTheme", ScriptableObject.CreateInstance<ColorTheme>());
            Scene.Set(view, "m_licenceController", controller);
            Scene.Set(view, "m_licenseActivator", activator);
            return wizard;
        }

        /// <summary>
        /// Every child gets a RectTransform, as UI components need. SetParent with false keeps its
        /// local position, rotation and scale instead of its world placement.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Each label sits on its own child object under the given parent.
        /// </summary>
        static TextMeshProUGUI Text(GameObject parent, string name) => Child(parent, name).AddComponent<TextMeshProUGUI>();

        static StatusConfigurator Status(GameObject parent)
        {
            // Each call makes a new child named Status, so one parent can end up holding several
            // children with that name.
            var status = Child(parent, "Status").AddComponent<StatusConfigurator>();
            Scene.Set(status, "m_configurator", Configurator(new StatusConfigurator.PrefabConfigurator()));
            return status;
        }

        /// <summary>
        /// A configurator as loaded with its prefab, with no parts, graphics or selectables to switch.
        /// </summary>
        static T Configurator<T>(T p_configurator)
        {
            // FromJsonOverwrite sets only the four named lists, to empty arrays, and leaves every
            // other field as the constructor made it.
            JsonUtility.FromJsonOverwrite("{\"m_parts\":[],\"m_graphics\":[],\"m_selectables\":[],\"m_states\":[]}", p_configurator);
            return p_configurator;
        }

        static ModeConfigurator Mode(GameObject parent)
        {
            // Built the same way as Status, with its own empty configurator.
            var mode = Child(parent, "Mode").AddComponent<ModeConfigurator>();
            Scene.Set(mode, "m_configurator", Configurator(new ModeConfigurator.PrefabConfigurator()));
            return mode;
        }
    }
}
