/*
 * Connects the runtime editor's webservice menu commands to the scene. It opens the settings,
 * subscriber, publisher and misc dialogs, checks whether the first selected entity may receive a
 * given webservice component, and adds or removes those components on every selected entity. Each
 * webservice feature maps to a bundle of three delegates (creation check, validity check, removal)
 * built in InitWSFeatureMethodsMap, and both the dialog checks and the automatic cleanup look
 * features up through it. Components are attached through static studio managers, and each success
 * is recorded as a feature on the rigid-body manager. Start must run before any command or event,
 * since it builds the map, registers the handler and caches the managers used everywhere else.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using RalmeTor.Core;

namespace XRTwin
{
/// <summary>
/// Acts as the command handler for the four strings in Commands. Validate gates all of them on the
/// IOT feature, and Execute turns each one into a dialog.
/// </summary>
public class WebserviceController : MonoBehaviour, GARTATRO.RuntimeEditor.ICommandHandler
    {
        /// <summary>
        /// Source of the data model, the current selection, the window manager and the feature
        /// registry. Every dialog, check and feature change in this class goes through it.
        /// </summary>
        [Header("XR Twin settings")]
        [SerializeField]
        XRApplication m_application;

        /// <summary>
        /// The settings dialog reads this object's url, and the resource of the XdeWebServiceGet
        /// and XdeWebServicePost components found on it with GetComponent, and writes them back.
        /// Both of those components must sit on the same GameObject.
        /// </summary>
        [Header("XDE / Studio settings")]
        [SerializeField]
        private XdeWebService m_xdeWebservice;

        /// <summary>
        /// Holds the editable wsCommands list shown in the settings dialog and sends a chosen
        /// command as an HTTP GET in OnWebserviceCommandSent.
        /// </summary>
        [SerializeField]
        private RalmeTor.Studio.WebserviceManager m_webserviceManager;

        ////
        //// -START- Features related stuff
        ////

        // Map of feature methods
        private Dictionary<Data.Feature, WSFeatureMethods> m_wsFeatureMethodsMap;

        /// <summary>
        /// Read-only view of the nine webservice features, so outside code can test membership
        /// without changing the list.
        /// </summary>
        public static IReadOnlyList<Data.Feature> WSFeatures => m_wsFeatures;
        /// <summary>
        /// GetWSFeatures intersects an entity's features with this list. Every entry also gets a
        /// map entry in InitWSFeatureMethodsMap, so the ContainsKey check in
        /// AutomaticWSFeatureDeletion passes for each of them.
        /// </summary>
        static List<Data.Feature> m_wsFeatures = new List<Data.Feature>
        {
            Data.Feature.WS_CONTROLLER,
            Data.Feature.WS_GRIPPER,
            Data.Feature.WS_CONVEYOR,
            Data.Feature.WS_SETPOSITION,
            Data.Feature.WS_ASSEMBLY,
            Data.Feature.WS_SETCOLOR,
            Data.Feature.WS_SENSOR,
            Data.Feature.WS_TRIGGER,
            Data.Feature.WS_COLLIDER
        };

        /// <summary>
        /// Returns true when the feature is allowed on the entity. The out string explains a
        /// refusal, and for the sensor it carries an informational note on success, so callers must
        /// not treat a non-empty message as failure.
        /// </summary>
        private delegate bool FeatureCondition(Data.SceneEntity p_entity, out string p_errorMessage);
        /// <summary>
        /// Detaches one feature's components from the given entities and clears that feature in the
        /// data model.
        /// </summary>
        private delegate void FeatureRemoval(IEnumerable<Data.SceneEntity> p_entities);
        /// <summary>
        /// Per-feature bundle stored in m_wsFeatureMethodsMap, so callers can handle any webservice
        /// feature without a switch on its type.
        /// </summary>
        private struct WSFeatureMethods
        {
            /// <summary>
            /// Consulted by the dialogs before adding the feature. For the controller it is looser
            /// than ValidityCondition, because adding a controller also creates the actuator that
            /// validity later requires.
            /// </summary>
            public FeatureCondition CreationCondition;
            /// <summary>
            /// Consulted after entity data changes. A false result makes AutomaticWSFeatureDeletion
            /// call Remove for that feature.
            /// </summary>
            public FeatureCondition ValidityCondition;
            /// <summary>
            /// Called with a one-element array by AutomaticWSFeatureDeletion.
            /// </summary>
            public FeatureRemoval Remove;
        }

        /// <summary>
        /// Replaced each time the settings dialog opens. OnWebserviceCommandSent writes the request
        /// result into whichever instance was opened last.
        /// </summary>
        private WebserviceSettingsDialog m_webserviceSettingsDialog;

        private UI.WebserviceSubscriberDialog m_webserviceSubscriberDialog;

        private UI.WebservicePublisherDialog m_webservicePublisherDialog;

        private UI.WebserviceMiscDialog m_webserviceMiscDialog;

        // Network Commands
        private const string WEBSERVICE_SETTINGS_CMD = "webservicesettings";
        /// <summary>
        /// Execute compares against these strings, so a change here must match what the runtime
        /// editor sends.
        /// </summary>
        private const string WEBSERVICE_SUBSCRIBER_CMD = "webservicesubscriber";
        private const string WEBSERVICE_PUBLISHER_CMD = "webservicepublisher";
        private const string WEBSERVICE_MISC_CMD = "webservicemisc";

        /// <summary>
        /// A fresh array is built on every get, so callers cannot change the command set through
        /// the returned array.
        /// </summary>
        public string[] Commands
        {
            get
            {
                return new string[]
                {
                    WEBSERVICE_SETTINGS_CMD,
                    WEBSERVICE_SUBSCRIBER_CMD,
                    WEBSERVICE_PUBLISHER_CMD,
                    WEBSERVICE_MISC_CMD
                };
            }
        }

        /// <summary>
        /// Cached in Start from the data model. It receives every feature add and removal in this
        /// class, and its events drive the automatic cleanup.
        /// </summary>
        private Data.RigidBodyEntityManager m_rbManager;

        /// <summary>
        /// Used only by AddWebserviceSensor, to create the child node that carries the raycast
        /// publisher.
        /// </summary>
        private Data.NodeManager m_nodeManager;
        
        ////
        //// -END- Features related stuff
        ////

        private void Start()
        {
            // Init step

            InitWSFeatureMethodsMap();
            // From here on the application may call Validate and Execute, which read the map built
            // just above.
            m_application.RegisterHandler(this);

            // The event subscriptions below and every Add/Remove feature method dereference these
            // managers, so they must be set before any of them run.
            m_rbManager  = m_application.DataModel.Managers.RigidBodies;
            m_nodeManager = m_application.DataModel.Managers.Nodes;

            // Subscribe to datamodel events
            m_rbManager.ComponentRemoved        += OnFeatureRemoved;
            // Fires per entity when its data changes. The handler rechecks that entity's
            // webservice features against their validity conditions.
            m_rbManager.EntitiesDataUpdated     += OnRigidbodyEntityDataChanged;

            // Late Init
            InitWSFeatureMethodsMap();
        }

        private void OnDestroy()
        {
            // Unregisters and unsubscribes in the mirror order of Start, so no command or event
            // reaches a destroyed component.
            m_application.UnregisterHandler(this);
            
            // Unsubscribe from datamodel events
            m_rbManager.ComponentRemoved        -= OnFeatureRemoved;
            m_rbManager.EntitiesDataUpdated     -= OnRigidbodyEntityDataChanged;
        }

        // Returns the list of feature being both in p_entity and m_wsFeatures
        private List<Data.Feature> GetWSFeatures(Data.Entity p_entity)
        {
            // Intersect yields each feature at most once, in the order it appears in
            // FeaturesTypes. An entity with no webservice features gives an empty list.
            return p_entity.FeaturesTypes.Intersect(m_wsFeatures).ToList();
        }

        /// <summary>
        /// Binds each of the nine webservice features to its creation check, validity check and
        /// removal method. Only the controller uses a different method for creation and validity,
        /// and all other features reuse one condition for both.
        /// </summary>
        private void InitWSFeatureMethodsMap()
        {
            // A new dictionary is created before the Adds because Dictionary.Add throws on a key
            // that is already present.
            m_wsFeatureMethodsMap = new Dictionary<Data.Feature, WSFeatureMethods>();

            // CONTROLLER
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_CONTROLLER,
                new WSFeatureMethods
                {
                    CreationCondition   = WSControllerCreationCondition,
                    ValidityCondition   = WSControllerCondition,
                    Remove              = RemoveWSController
                });

            // GRIPPER
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_GRIPPER,
                new WSFeatureMethods
                {
                    CreationCondition   = WSGripperCondition,
                    ValidityCondition   = WSGripperCondition,
                    Remove              = RemoveWSGripper
                });

            // SET COLOR
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_SETCOLOR,
                new WSFeatureMethods
                {
                    CreationCondition   = WSSetColorCondition,
                    ValidityCondition   = WSSetColorCondition,
                    Remove              = RemoveWSSetColor
                });

            // CONVEYOR
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_CONVEYOR,
                new WSFeatureMethods
                {
                    CreationCondition   = WSConveyorCondition,
                    ValidityCondition   = WSConveyorCondition,
                    Remove              = RemoveWSConveyor
                });

            // ASSEMBLY
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_ASSEMBLY,
                new WSFeatureMethods
                {
                    CreationCondition   = WSAssemblyCondition,
                    ValidityCondition   = WSAssemblyCondition,
                    Remove              = RemoveWSAssembly
                });

            // SETPOSITION
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_SETPOSITION,
                new WSFeatureMethods
                {
                    CreationCondition   = WSSetPositionCondition,
                    ValidityCondition   = WSSetPositionCondition,
                    Remove              = RemoveWSSetPosition
                });

            // SENSOR
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_SENSOR,
                new WSFeatureMethods
                {
                    CreationCondition   = WSSensorCondition,
                    ValidityCondition   = WSSensorCondition,
                    Remove              = RemoveWSSensor
                });

            // TRIGGER
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_TRIGGER,
                new WSFeatureMethods
                {
                    CreationCondition   = WSTriggerCondition,
                    ValidityCondition   = WSTriggerCondition,
                    Remove              = RemoveWSTrigger
                });

            // COLLIDER
            m_wsFeatureMethodsMap.Add(
                Data.Feature.WS_COLLIDER,
                new WSFeatureMethods
                {
                    CreationCondition   = WSColliderCondition,
                    ValidityCondition   = WSColliderCondition,
                    Remove              = RemoveWSCollider
                });
        }

        /// <summary>
        /// For every webservice feature on the entity that still has a map entry, the feature is
        /// removed as soon as its validity condition fails. For example, an entity holding
        /// WS_CONTROLLER whose ACTUATOR feature is gone fails WSControllerCondition, so
        /// RemoveWSController runs for it alone.
        /// </summary>
        private void AutomaticWSFeatureDeletion(Data.SceneEntity p_entity)
        {
            // Automatic ws feature deletion is done with "EntitiesDataUpdated" event
            foreach (var featureType in GetWSFeatures(p_entity))
            {
                string unused;

                // Only the boolean result matters here, so the failure message is discarded.
                if (m_wsFeatureMethodsMap.ContainsKey(featureType) && !m_wsFeatureMethodsMap[featureType].ValidityCondition(p_entity, out unused))
                {
                    // Removal methods take a collection, so the single entity is wrapped in a
                    // one-element array.
                    m_wsFeatureMethodsMap[featureType].Remove(new Data.SceneEntity[] { p_entity });
                }
            }
        }

        /// <summary>
        /// Normalises a topic: null, empty or whitespace-only input becomes the empty string, and
        /// anything else is returned unchanged, so "  " gives "" while " a " stays " a ".
        /// </summary>
        public static string GetTopic(string p_value)
        {
            return string.IsNullOrWhiteSpace(p_value) ? string.Empty : p_value;
        }

        /// <summary>
        /// The arguments are ignored. Every webservice menu entry is enabled exactly when the
        /// registry reports the IOT feature as available.
        /// </summary>
        public bool Validate(GARTATRO.RuntimeEditor.MenuItemValidationArgs p_args)
        {
            return m_application.FeatureRegistry.IsFeatureAvailable(AppLogic.FeatureRegistry.Feature.IOT);
        }

        /// <summary>
        /// Each known command opens its dialog, and any other string falls through the switch and
        /// does nothing.
        /// </summary>
        public void Execute(string p_cmd)
        {
            switch (p_cmd)
            {
                case WEBSERVICE_SETTINGS_CMD:
                    OpenWebserviceSettingsDialog();
                    break;

                case WEBSERVICE_SUBSCRIBER_CMD:
                    OpenWebserviceSubscriberDialog();
                    break;

                case WEBSERVICE_PUBLISHER_CMD:
                    OpenWebservicePublisherDialog();
                    break;

                case WEBSERVICE_MISC_CMD:
                    OpenWebserviceMiscDialog();
                    break;
            }
        }

        /// <summary>
        /// Only a removed WS_SENSOR, WS_TRIGGER or PART_SOURCE component triggers work here. Other
        /// features are ignored.
        /// </summary>
        private void OnFeatureRemoved(int p_index, IEnumerable<Data.Entity> p_entities, Data.Feature p_feature)
        {
            switch(p_feature)
            {
                case Data.Feature.WS_SENSOR:
                case Data.Feature.WS_TRIGGER:
                    // The remaining webservice features of the affected entities are rechecked,
                    // and their PART_SOURCE feature is dropped.
                    RemoveWSFeatures(p_entities);
                    break;

                case Data.Feature.PART_SOURCE:
                    // Acts on the current selection rather than on p_entities, removing the
                    // duplicate component from every selected entity that reports success.
                    RemovePartSource();
                    break;
            }
        }

        /// <summary>
        /// The cleanup runs only for rigid-body entities. Anything else is logged as an error and
        /// left untouched.
        /// </summary>
        private void OnRigidbodyEntityDataChanged(Data.SceneEntity p_entity)
        {
            if (p_entity is Data.RigidBodyEntity)
            {
                AutomaticWSFeatureDeletion(p_entity);
            }
            else
            {
                Debug.LogError("[" + GetType().Name + "] OnRigidbodyEntityDataChanged : Given entity is not RigidBodyEntity"); 
            }
        }

        /// <summary>
        /// Rechecks each entity's webservice features, then strips PART_SOURCE from all of them in
        /// one manager call.
        /// </summary>
        private void RemoveWSFeatures(IEnumerable<Data.Entity> p_entities)
        {
            var cleanPartSourceEntities = new List<Data.SceneEntity>();

            // The foreach casts each Data.Entity to SceneEntity, so a non-scene entity in the
            // sequence throws InvalidCastException.
            foreach(Data.SceneEntity entity in p_entities)
            {
                AutomaticWSFeatureDeletion(entity);

                if(entity.HasFeature(Data.Feature.PART_SOURCE))
                {
                    cleanPartSourceEntities.Add(entity);
                }
            }

            // Called even when the list is empty, so the manager receives one batched removal per
            // event.
            m_rbManager.RemoveFeaturesFromEntities(cleanPartSourceEntities, Data.Feature.PART_SOURCE);
        }

        ////
        //// -START- WEBSERVICE
        ////

        // Dialog

        private void OpenWebserviceSettingsDialog()
        {
            // The string passed here selects which dialog window is created. The header text is
            // then set on the new window.
            var dialog = m_application.WindowManager.CreateDialogWindow("webservice-settings");
            dialog.HeaderText = "Webservice Settings";
            // The dialog component is looked up under the window's content, so the window layout
            // must contain a WebserviceSettingsDialog.
            m_webserviceSettingsDialog = dialog.Content.GetComponentInChildren<WebserviceSettingsDialog>();

            // Init and subscribe
            m_webserviceSettingsDialog.WebserviceUrl = m_xdeWebservice.url;
            // The Get and Post resources come from components on the XDE webservice object, and
            // GetComponent throws nothing but yields null when a component is absent, so the
            // following .resource access needs both to exist.
            m_webserviceSettingsDialog.WebserviceGet = m_xdeWebservice.GetComponent<XdeWebServiceGet>().resource;
            m_webserviceSettingsDialog.WebservicePost = m_xdeWebservice.GetComponent<XdeWebServicePost>().resource;
            m_webserviceSettingsDialog.WebserviceCommands = m_webserviceManager.wsCommands;

            // Every field in the dialog writes straight back to the live webservice objects
            // through these handlers, and each new dialog gets its own subscriptions.
            m_webserviceSettingsDialog.WebserviceUrlChanged += OnWebserviceUrlChanged;
            m_webserviceSettingsDialog.WebserviceGetChanged += OnWebserviceGetChanged;
            m_webserviceSettingsDialog.WebservicePostChanged += OnWebservicePostChanged;
            m_webserviceSettingsDialog.WebserviceCommandChanged += OnWebserviceCommandChanged;
            m_webserviceSettingsDialog.WebserviceCommandSent += OnWebserviceCommandSent;
        }

        private void OnWebserviceUrlChanged(string p_value)
        {
            // Only trailing carriage returns and line feeds are stripped, so "abc\r\n" becomes
            // "abc" while leading spaces are kept.
            m_xdeWebservice.url = p_value.TrimEnd('\r','\n');
        }

        private void OnWebserviceGetChanged(string p_value)
        {
            // The same trailing CR/LF trim as the URL handler, applied to the GET resource.
            m_xdeWebservice.GetComponent<XdeWebServiceGet>().resource = p_value.TrimEnd('\r', '\n');
        }

        private void OnWebservicePostChanged(string p_value)
        {
            // The same trim, applied to the POST resource.
            m_xdeWebservice.GetComponent<XdeWebServicePost>().resource = p_value.TrimEnd('\r', '\n');
        }

        /// <summary>
        /// Grows wsCommands with empty strings until the index exists, then stores the command
        /// there.
        /// </summary>
        private void OnWebserviceCommandChanged(int p_commandId, string p_command)
        {
            // dif is how far the index lies past the end. For Count 3 and id 5, dif is 2, the loop
            // adds three entries to reach Count 6, and index 5 is then valid. For id 3, one entry
            // is added.
            int dif = p_commandId - m_webserviceManager.wsCommands.Count;
            if(dif >= 0)
            {
                for (int i = 0; i <= dif; i++)
                {
                    m_webserviceManager.wsCommands.Add("");
                }
            }

            m_webserviceManager.wsCommands[p_commandId] = p_command;
        }

        /// <summary>
        /// Declared async void so it can be used as an event handler. The dialog is updated after
        /// the awaited request completes.
        /// </summary>
        private async void OnWebserviceCommandSent(string p_command)
        {
            // With no manager the request is skipped and the dialog reports an error.
            bool requestSuccess = m_webserviceManager != null;

            // SendHttpGetAsync's boolean result decides which message is shown.
            if (requestSuccess)
                requestSuccess = await m_webserviceManager.SendHttpGetAsync(p_command);

            if(requestSuccess)
            {
                m_webserviceSettingsDialog.SetWarningMessage("Web request success.");
            }
            else
            {
                m_webserviceSettingsDialog.SetWarningMessage("Web request error.");
            }
        }

        // Subscriber

        public enum NetworkSubscriber
        {
            /// <summary>
            /// The members line up with the six subscriber components checked in GetSubscriberType.
            /// NONE has no matching feature, and GetSubAssociatedFeature throws for it.
            /// </summary>
            CONTROLLER,
            GRIPPER,
            CONVEYOR,
            SETPOSITION,
            ASSEMBLY,
            SETCOLOR,
            NONE
        }

        // p_target might be null
        public static NetworkSubscriber GetSubscriberType(Transform p_target)
        {
            // Checks run in a fixed order and the first match wins, so a transform holding several
            // subscriber components reports the earliest type in this chain.
            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSToUnitJointController>(p_target))
            {
                return NetworkSubscriber.CONTROLLER;
            }

            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSToGraspManipulator>(p_target))
            {
                return NetworkSubscriber.GRIPPER;
            }

            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSToRigidBodySlidingVelocity>(p_target))
            {
                return NetworkSubscriber.CONVEYOR;
            }

            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSToSetPosition>(p_target))
            {
                return NetworkSubscriber.SETPOSITION;
            }

            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSToWeldableJoint>(p_target))
            {
                return NetworkSubscriber.ASSEMBLY;
            }

            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSToSetColor>(p_target))
            {
                return NetworkSubscriber.SETCOLOR;
            }

            return NetworkSubscriber.NONE;
        }

        /// <summary>
        /// True as soon as any of the six subscriber components is found on the target.
        /// </summary>
        public static bool IsSubscriber(Transform p_target)
        {
            return GetSubscriberType(p_target) != NetworkSubscriber.NONE;
        }

        /// <summary>
        /// Runs the creation condition registered for the subscriber's feature.
        /// </summary>
        private bool CanSubscriberBeCreated(Data.SceneEntity p_target, NetworkSubscriber p_subType, out string p_errorMsg)
        {
            // Throws ArgumentOutOfRangeException for NONE, so callers must pass a concrete
            // subscriber type.
            var feature = GetSubAssociatedFeature(p_subType);

            return m_wsFeatureMethodsMap[feature].CreationCondition(p_target, out p_errorMsg);
        }

        // PRIVATE

        private bool SubscriberCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            // The message starts empty and stays empty when the target passes.
            p_errorMsg = String.Empty;

            // A missing entity or scene part fails. When the entity exists but is combined into a
            // group, the message says so instead of the generic null text.
            if (p_target == null || p_target.ScenePart == null)
            {
                if (p_target != null && p_target.IsCombined)
                    p_errorMsg = "Current target is null because it is a child of a Group.";
                else
                    p_errorMsg = "Current target is null.";
                return false;
            }

            // Group entities are rejected even when they have a scene part.
            if(p_target.EntityType == Data.EntityType.GROUP)
            {
                p_errorMsg = "Can't add subscribers to a Group.";
                return false;
            }

            if (p_target.ScenePart != null)
                IsSubscriber(p_target.ScenePart.transform);

            // Reaching here means the target exists, has a scene part and is not a group. The
            // feature-specific checks come after this.
            return true;
        }
        
        // Subscriber Conditions

        private bool WSControllerCreationCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!SubscriberCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Creation needs only a unit joint, because AddWebserviceController adds the PD
            // controller and the ACTUATOR feature itself.
            bool value      =  p_target.ScenePart != null && RalmeTor.Studio.KinematicsManager.IsPartValid<XdeUnitJoint>(p_target.ScenePart.transform);

            p_errorMsg      = value ? p_errorMsg : "Current target must be HINGE or PRISMATIC to add this feature.";

            return value;
        }

        private bool WSControllerCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!SubscriberCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Validity additionally requires ACTUATOR, so an existing controller is removed by the
            // automatic cleanup once its actuator feature disappears.
            bool value   = p_target.ScenePart != null && 
                           RalmeTor.Studio.KinematicsManager.IsPartValid<XdeUnitJoint>(p_target.ScenePart.transform) && 
                           p_target.HasFeature(Data.Feature.ACTUATOR);
            
            p_errorMsg      = value ? p_errorMsg : "Current target must be HINGE or PRISMATIC to add this feature.";

            return value;
        }

        private bool WSGripperCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!SubscriberCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Requires an XdeRigidBody on the scene part. The conveyor and collider checks below
            // use the same requirement.
            bool value      = p_target.ScenePart != null && RalmeTor.Studio.KinematicsManager.IsPartValid<XdeRigidBody>(p_target.ScenePart.transform);

            p_errorMsg      = value ? p_errorMsg : "Current target must have PHYSICS to add this feature."; 

            return value;
        }

        private bool WSConveyorCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!SubscriberCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Same physics requirement as the gripper. The conveyor adds sliding velocity on top
            // of the rigid body.
            bool value      = p_target.ScenePart != null && RalmeTor.Studio.KinematicsManager.IsPartValid<XdeRigidBody>(p_target.ScenePart.transform);

            p_errorMsg      = value ? p_errorMsg : "Current target must have PHYSICS to add this feature.";

            return value;
        }

        private bool WSAssemblyCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!SubscriberCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Assembly and set-position both require an XdeWeldableJoint, reported to the user as
            // a MOBILE target.
            bool value      = p_target.ScenePart != null && RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWeldableJoint>(p_target.ScenePart.transform);
            p_errorMsg      = value ? p_errorMsg : "Current target must be MOBILE to add this feature.";

            return value;
        }

        private bool WSSetPositionCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!SubscriberCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Same weldable-joint test as assembly.
            bool value      = p_target.ScenePart != null && RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWeldableJoint>(p_target.ScenePart.transform);
            p_errorMsg      = value ? p_errorMsg : "Current target must be MOBILE to add this feature.";

            return value;
        }

        private bool WSSetColorCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!SubscriberCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Set-color checks data-model properties rather than components: an APPEARANCE
            // feature, a MODEL or RIGIDBODY entity type, and not being combined into a group.
            bool value      = p_target.HasFeature(Data.Feature.APPEARANCE) && 
                              (p_target.EntityType == Data.EntityType.MODEL || p_target.EntityType == Data.EntityType.RIGIDBODY) && 
                              !p_target.IsCombined;

            p_errorMsg      = value ? p_errorMsg : "Current target must have an Appearance (Model or physicalized Model), and must not be in group hierarchy";

            return value;
        }

        /// <summary>
        /// Only the first selected entity is checked, although AddWebserviceSubscriber later acts
        /// on every selected entity.
        /// </summary>
        public bool CanSubscriberBeCreated(NetworkSubscriber p_subType, out string p_errorMsg)
        {
            p_errorMsg = string.Empty;

            if (!m_application.DataModel.Selection.Entities.Any())
            {
                p_errorMsg = "Object selection is empty. Please select an object in the hierarchy.";
                return false;
            }

            // An empty selection was handled above, so First cannot throw here.
            var target = m_application.DataModel.Selection.Entities.First();

            return CanSubscriberBeCreated(target, p_subType, out p_errorMsg);
        }

        /// <summary>
        /// Reports the subscriber already on the first selected entity. A combined entity or an
        /// empty selection yields NONE, which preselects nothing in the dialog.
        /// </summary>
        public NetworkSubscriber GetSubscriberType()
        {
            if (!m_application.DataModel.Selection.Entities.Any() || m_application.DataModel.Selection.Entities.First().IsCombined)
            {
                return NetworkSubscriber.NONE;
            }
            else
            {
                var target = m_application.DataModel.Selection.Entities.First();
                // This reads the entity's TransformHandler transform, whereas the creation checks
                // use ScenePart.transform.
                return GetSubscriberType(target.TransformHandler.Transform);
            }
        }

        /// <summary>
        /// Clears every subscriber kind from the selection so that adding a new one leaves a single
        /// subscriber.
        /// </summary>
        private void RemoveSubscriber()
        {
            // When adding a new subscriber, we remove the existing one
            RemoveWebserviceSubscriber();
        }

        // Subscriber Dialog

        private void OpenWebserviceSubscriberDialog()
        {
            // Same window pattern as the settings dialog, with the subscriber dialog component
            // looked up inside the new window.
            var dialog = m_application.WindowManager.CreateDialogWindow("webservice-suscriber");
            dialog.HeaderText = "Webservice Subscribers";
            m_webserviceSubscriberDialog = dialog.Content.GetComponentInChildren<UI.WebserviceSubscriberDialog>();

            // Init and subscribe
            m_webserviceSubscriberDialog.OkButtonClicked       += AddWebserviceSubscriber;
            // OK and double-click both add the chosen subscriber type to the whole selection.
            m_webserviceSubscriberDialog.DoubleClicked         += AddWebserviceSubscriber;
            // Initialisation waits for the dialog's own setup to finish, so InitDialog and
            // RefreshState are called on a ready dialog.
            m_webserviceSubscriberDialog.FinishedInitDialog    += InitWebserviceSubscriberDialog;
            m_webserviceSubscriberDialog.SelectionChanged      += UpdateWebserviceSubscriberDialog;
        }

        /// <summary>
        /// Preselects the subscriber type already present, then refreshes the OK state for whatever
        /// choice the dialog ends up showing.
        /// </summary>
        private void InitWebserviceSubscriberDialog()
        {
            var subType = GetSubscriberType();

            m_webserviceSubscriberDialog.InitDialog(subType);
            // CurrentChoice is read after InitDialog, so the refresh matches the dialog's actual
            // selection.
            UpdateWebserviceSubscriberDialog(m_webserviceSubscriberDialog.CurrentChoice);
        }

        private void UpdateWebserviceSubscriberDialog(NetworkSubscriber p_subType)
        {
            // The refusal message, or an empty one, goes to the dialog together with the
            // allow/deny flag.
            bool value              = CanSubscriberBeCreated(p_subType, out string message);
            m_webserviceSubscriberDialog.RefreshState(value, message);
        }

        /// <summary>
        /// Maps a subscriber type to its data-model feature. NONE or any unlisted value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Data.Feature GetSubAssociatedFeature(NetworkSubscriber p_subType)
        {
            switch (p_subType)
            {
                case NetworkSubscriber.GRIPPER:
                    return Data.Feature.WS_GRIPPER;
                case NetworkSubscriber.ASSEMBLY:
                    return Data.Feature.WS_ASSEMBLY;
                case NetworkSubscriber.CONVEYOR:
                    return Data.Feature.WS_CONVEYOR;
                case NetworkSubscriber.SETCOLOR:
                    return Data.Feature.WS_SETCOLOR;
                case NetworkSubscriber.CONTROLLER:
                    return Data.Feature.WS_CONTROLLER;
                case NetworkSubscriber.SETPOSITION:
                    return Data.Feature.WS_SETPOSITION;
                default:
                    throw new ArgumentOutOfRangeException(nameof(p_subType));
            }
        }

        private void AddWebserviceSubscriber(NetworkSubscriber p_subType)
        {
            // Existing subscribers are removed first. Passing NONE therefore only clears them,
            // because no case below matches.
            RemoveSubscriber();

            // Each case forwards the whole selection, and each Add method records the feature only
            // for the entities it succeeds on.
            switch (p_subType)
            {
                case NetworkSubscriber.CONTROLLER:
                    AddWebserviceController(m_application.DataModel.Selection.Entities);
                    break;
                case NetworkSubscriber.GRIPPER:
                    AddWebserviceGripper(m_application.DataModel.Selection.Entities);
                    break;
                case NetworkSubscriber.CONVEYOR:
                    AddWebserviceConveyor(m_application.DataModel.Selection.Entities);
                    break;
                case NetworkSubscriber.SETPOSITION:
                    AddWebserviceSetPosition(m_application.DataModel.Selection.Entities);
                    break;
                case NetworkSubscriber.ASSEMBLY:
                    AddWebserviceAssembly(m_application.DataModel.Selection.Entities);
                    break;
                case NetworkSubscriber.SETCOLOR:
                    AddWebserviceSetColor(m_application.DataModel.Selection.Entities);
                    break;
            }
        }

        // We know no more than one subscriber will be present at one time from exclusion condition - see CanSubscriberBeCreated()
        private void RemoveWebserviceSubscriber()
        {
            // Each removal runs for all selected entities. These methods drop the feature from
            // every entity passed, except set-color, which drops it only where component removal
            // succeeded.
            RemoveWSController(m_application.DataModel.Selection.Entities);
            RemoveWSGripper(m_application.DataModel.Selection.Entities);
            RemoveWSConveyor(m_application.DataModel.Selection.Entities);
            RemoveWSSetPosition(m_application.DataModel.Selection.Entities);
            RemoveWSAssembly(m_application.DataModel.Selection.Entities);
            RemoveWSSetColor(m_application.DataModel.Selection.Entities);
        }

        // Publisher

        public enum NetworkPublisher
        {
            /// <summary>
            /// One member per publisher feature, plus NONE, for which GetPubAssociatedFeature
            /// throws.
            /// </summary>
            SENSOR,
            TRIGGER,
            COLLIDER,
            NONE
        }

        /// <summary>
        /// As with subscribers, the first component found in this order decides the type.
        /// </summary>
        public static NetworkPublisher GetPublisherType(Transform p_target)
        {
            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSRaycastPublisher>(p_target))
            {
                return NetworkPublisher.SENSOR;
            }

            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSUnitJointPublisher>(p_target))
            {
                return NetworkPublisher.TRIGGER;
            }

            if (RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSColliderPublisher>(p_target))
            {
                return NetworkPublisher.COLLIDER;
            }

            return NetworkPublisher.NONE;
        }

        public static bool IsPublisher(Transform p_target)
        {
            return GetPublisherType(p_target) != NetworkPublisher.NONE;
        }

        /// <summary>
        /// Maps a publisher type to its feature, and throws ArgumentOutOfRangeException for NONE.
        /// </summary>
        public static Data.Feature GetPubAssociatedFeature(NetworkPublisher p_pubType)
        {
            switch (p_pubType)
            {
                case NetworkPublisher.SENSOR:
                    return Data.Feature.WS_SENSOR;
                case NetworkPublisher.TRIGGER:
                    return Data.Feature.WS_TRIGGER;
                case NetworkPublisher.COLLIDER:
                    return Data.Feature.WS_COLLIDER;
                default:
                    throw new ArgumentOutOfRangeException(nameof(p_pubType));
            }
        }

        /// <summary>
        /// Runs the creation condition registered for the publisher's feature.
        /// </summary>
        private bool CanPublisherBeCreated(Data.SceneEntity p_target, NetworkPublisher p_pubType, out string p_errorMsg)
        {
            var feature = GetPubAssociatedFeature(p_pubType);

            return m_wsFeatureMethodsMap[feature].CreationCondition(p_target, out p_errorMsg);
        }

        // PRIVATE

        private bool PublisherCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            // Same gate as SubscriberCondition: an entity with a scene part that is not a group.
            // The group case gets its own message.
            p_errorMsg = String.Empty;
            if (p_target == null || p_target.ScenePart == null)
            {
                if(p_target != null && p_target.IsCombined)
                    p_errorMsg = "Current target is null because it is a child of a Group.";
                else
                    p_errorMsg = "Current target is null.";
                return false;
            }

            if (p_target.EntityType == Data.EntityType.GROUP)
            {
                p_errorMsg = "Can't add publishers to a Group.";
                return false;
            }

            IsPublisher(p_target.ScenePart.transform);

            return true;
        }

        // Publisher Conditions

        private bool WSTriggerCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!PublisherCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Trigger publishers need a unit joint (hinge or prismatic) on the scene part.
            bool value      = RalmeTor.Studio.KinematicsManager.IsPartValid<XdeUnitJoint>(p_target.ScenePart.transform);
            p_errorMsg      = value ? p_errorMsg : "Current target must be HINGE or PRISMATIC to add this feature.";

            return value;
        }

        private bool WSColliderCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            if (!PublisherCondition(p_target, out p_errorMsg))
            {
                return false;
            }

            // Collider publishers need an XdeRigidBody on the scene part.
            bool value      = RalmeTor.Studio.KinematicsManager.IsPartValid<XdeRigidBody>(p_target.ScenePart.transform);
            p_errorMsg      = value ? p_errorMsg : "Current target must have PHYSICS to add this feature."; 

            return value;
        }

        /// <summary>
        /// After the common publisher gate the sensor always passes, because the sensor goes on a
        /// newly created child node rather than on the target itself.
        /// </summary>
        private bool WSSensorCondition(Data.SceneEntity p_target, out string p_errorMsg)
        {
            p_errorMsg = string.Empty;
            if (!PublisherCondition(p_target, out string errorMsg))
            {
                return false;
            }

            // Returned with true, so the dialog shows this as an informational note rather than an
            // error.
            p_errorMsg = "Network Sensor will be created as a child.";
            return true;
        }

        /// <summary>
        /// As for subscribers, only the first selected entity is checked, and an empty selection
        /// gets its own message.
        /// </summary>
        public bool CanPublisherBeCreated(NetworkPublisher p_pubType, out string p_errorMsg)
        {
            p_errorMsg = string.Empty;

            if(!m_application.DataModel.Selection.Entities.Any())
            {
                p_errorMsg = "Object selection is empty. Please select an object in the hierarchy.";
                return false;
            }

            var target = m_application.DataModel.Selection.Entities.First();

            return CanPublisherBeCreated(target, p_pubType, out p_errorMsg);
        }

        /// <summary>
        /// Unlike the subscriber version, a combined first entity is not filtered out here.
        /// </summary>
        public NetworkPublisher GetPublisherType()
        {
            if (!m_application.DataModel.Selection.Entities.Any())
            {
                return NetworkPublisher.NONE;
            }
            else
            {
                var target = m_application.DataModel.Selection.Entities.First();
                return GetPublisherType(target.TransformHandler.Transform);
            }
        }

        /// <summary>
        /// Clears all three publisher kinds from the selection before a trigger or collider is
        /// added.
        /// </summary>
        private void RemovePublisher()
        {
            // When adding a new publisher, we remove the existing one
            RemoveWebservicePublisher();
        }

        // Publisher Dialog

        private void OpenWebservicePublisherDialog()
        {
            // The publisher dialog follows the same create, look up and subscribe pattern.
            var dialog = m_application.WindowManager.CreateDialogWindow("webservice-publisher");
            dialog.HeaderText = "Webservice Publishers";
            m_webservicePublisherDialog = dialog.Content.GetComponentInChildren<UI.WebservicePublisherDialog>();

            // Init and subscribe
            m_webservicePublisherDialog.OkButtonClicked        += AddWebservicePublisher;
            m_webservicePublisherDialog.DoubleClicked          += AddWebservicePublisher;
            m_webservicePublisherDialog.FinishedInitDialog     += InitWebservicePublisherDialog;
            m_webservicePublisherDialog.SelectionChanged       += UpdateWebservicePublisherDialog;
        }

        /// <summary>
        /// Preselects any existing publisher type, then refreshes the OK state for the dialog's
        /// current choice.
        /// </summary>
        private void InitWebservicePublisherDialog()
        {
            var pubType = GetPublisherType();

            m_webservicePublisherDialog.InitDialog(pubType);
            UpdateWebservicePublisherDialog(m_webservicePublisherDialog.CurrentChoice);
        }

        private void UpdateWebservicePublisherDialog(NetworkPublisher p_pubType)
        {
            // The sensor's informational note reaches the dialog through message along with a true
            // flag.
            bool value              = CanPublisherBeCreated(p_pubType, out string message);
            m_webservicePublisherDialog.RefreshState(value, message);
        }

        private void AddWebservicePublisher(NetworkPublisher p_pubType)
        {
            switch(p_pubType)
            {
                // The sensor does not clear existing publishers, since AddWebserviceSensor creates
                // a new node and works on that.
                case NetworkPublisher.SENSOR:
                    AddWebserviceSensor(m_application.DataModel.Selection.Entities);
                    break;

                case NetworkPublisher.TRIGGER:
                    // Trigger and collider replace any publisher already on the selection.
                    RemovePublisher();
                    AddWebserviceTrigger(m_application.DataModel.Selection.Entities);
                    break;

                case NetworkPublisher.COLLIDER:
                    RemovePublisher();
                    AddWebserviceCollider(m_application.DataModel.Selection.Entities);
                    break;
            }
        }

        /// <summary>
        /// Removes sensor, trigger and collider from every selected entity. Sensor and collider
        /// record removal only where the component removal succeeded.
        /// </summary>
        private void RemoveWebservicePublisher()
        {
            RemoveWSSensor(m_application.DataModel.Selection.Entities);
            RemoveWSTrigger(m_application.DataModel.Selection.Entities);
            RemoveWSCollider(m_application.DataModel.Selection.Entities);
        }

        // Misc 

        public enum NetworkMisc
        {
            /// <summary>
            /// DUPLICATE attaches a part-source component. NONE is accepted by CanMiscBeCreated and
            /// returns false with an empty message.
            /// </summary>
            DUPLICATE,
            NONE
        }

        /// <summary>
        /// A null transform fails with a message. Otherwise only DUPLICATE can pass, and it
        /// requires an XdeWeldableJoint.
        /// </summary>
        public static bool CanMiscBeCreated(Transform p_target, NetworkMisc p_miscType, out string p_errorMsg)
        {
            p_errorMsg = p_target == null ? "Current target is null." : string.Empty;

            if (p_target == null)
            {
                return false;
            }

            bool value = false;
            string message = string.Empty;

            switch (p_miscType)
            {
                // PART SOURCE
                case NetworkMisc.DUPLICATE:
                    // The MOBILE message is used only when the weldable joint is missing. On
                    // success the message stays empty.
                    value       = RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWeldableJoint>(p_target);
                    p_errorMsg  = value ? message : "Current target must be MOBILE to add this feature."; 
                    break;
            }

            return value;
        }

        /// <summary>
        /// Picks selected entities that carry the PART_SOURCE feature in the data model but whose
        /// transform lacks a valid XdeWSTargetDuplicate component.
        /// </summary>
        private List<Data.SceneEntity> EntitiesWithNonePartSource()
        {
            return m_application.DataModel.Selection.Entities
                .Where((p_entity) => p_entity.HasFeature(Data.Feature.PART_SOURCE) && !RalmeTor.Studio.KinematicsManager.IsPartValid<RalmeTor.Studio.XdeWSTargetDuplicate>(p_entity.TransformHandler.Transform))
                .ToList();
        }

        public bool CanMiscBeCreated(NetworkMisc p_miscType, out string p_errorMsg)
        {
            if (!m_application.DataModel.Selection.Entities.Any())
            {
                p_errorMsg = "Object selection is empty. Please select an object in the hierarchy.";
                return false;
            }

            // Checks only the first selected entity's transform, reached through its
            // TransformHandler.
            return CanMiscBeCreated(m_application.DataModel.Selection.Entities.First().TransformHandler.Transform, p_miscType, out p_errorMsg);
        }

        // Misc Dialog

        private void OpenWebserviceMiscDialog()
        {
            var dialog = m_application.WindowManager.CreateDialogWindow("webservice-misc");
            dialog.HeaderText = "Webservice Misc";
            m_webserviceMiscDialog = dialog.Content.GetComponentInChildren<UI.WebserviceMiscDialog>();

            // Init and subscribe
            m_webserviceMiscDialog.OkButtonClicked += AddWebserviceMisc;
            m_webserviceMiscDialog.DoubleClicked += AddWebserviceMisc;
            m_webserviceMiscDialog.FinishedInitDialog += InitWebserviceMiscDialog;
            m_webserviceMiscDialog.SelectionChanged += UpdateWebserviceMiscDialog;
        }

        private void InitWebserviceMiscDialog()
        {
            // The misc dialog offers a single real option, so DUPLICATE is preselected.
            var miscType = NetworkMisc.DUPLICATE;
            
            m_webserviceMiscDialog.InitDialog(miscType);
            UpdateWebserviceMiscDialog(m_webserviceMiscDialog.CurrentChoice);
        }

        private void UpdateWebserviceMiscDialog(NetworkMisc p_miscType)
        {
            bool value              = CanMiscBeCreated(p_miscType, out string message);
            m_webserviceMiscDialog.RefreshState(value, message);
        }
        /// <summary>
        /// Adds the duplicate component to every selected entity for DUPLICATE. Other values do
        /// nothing.
        /// </summary>
        private void AddWebserviceMisc(NetworkMisc p_miscType)
        {
            switch (p_miscType)
            {
                case NetworkMisc.DUPLICATE:
                    AddWebserviceDuplicate(m_application.DataModel.Selection.Entities);
                    break;
            }
        }

        private void RemovePartSource()
        {
            // Reacts to a PART_SOURCE removal event by detaching duplicate components from the
            // current selection.
            RemoveWebserviceDuplicate(m_application.DataModel.Selection.Entities);
        }
        ////
        //// -END-   Tool menu settings
        ////

        //// Features

        ////
        //// -START- Controller
        ////

        private void AddWebserviceController(IEnumerable<Data.SceneEntity> p_entities)
        {
            // A List is reused as is, and any other sequence is materialised once, so the Any
            // check and the loop enumerate the same items.
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddControllerFeature  = new List<Data.SceneEntity>();
            var entitiesToAddWSController       = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {     
                // The PD controller is created only when missing, so repeated adds do not stack
                // controllers.
                if (!RalmeTor.Studio.KinematicsManager.IsPartValid<XdeUnitJointPDController>(entity.ScenePart.transform))
                {
                    RalmeTor.Studio.KinematicsManager.AddControllerToTarget(entity.ScenePart.transform);
                    // ACTUATOR is queued only if the controller now exists and the entity lacks
                    // the feature, which avoids recording a feature whose component failed to
                    // attach.
                    if(RalmeTor.Studio.KinematicsManager.IsPartValid<XdeUnitJointPDController>(entity.ScenePart.transform))
                    {
                        if(!entity.HasFeature(Data.Feature.ACTUATOR))
                            entitiesToAddControllerFeature.Add(entity);
                    }
                }

                // FindObjectOfType returns the first active XdeWebServiceGet in the scene, looked
                // up once per entity. Only entities that accept the webservice controller are
                // recorded.
                if (RalmeTor.Studio.WebserviceManager.AddWSControllerToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServiceGet>()))
                {
                    entitiesToAddWSController.Add(entity);
                }
            }

            // ACTUATOR is recorded before WS_CONTROLLER, so the controller's validity condition,
            // which needs ACTUATOR, already holds when the WS feature appears.
            m_rbManager.AddFeature(entitiesToAddControllerFeature, Data.Feature.ACTUATOR);
            m_rbManager.AddFeature(entitiesToAddWSController, Data.Feature.WS_CONTROLLER);

            // Handler initialisation runs only after the feature is in the data model, and only
            // for the entities that succeeded.
            foreach(var entity in entitiesToAddWSController)
            {
                entity.NetworkSubscriberHandler.InitWsController();
            }
        }

        /// <summary>
        /// Detaches the webservice controller from each scene part. The feature is cleared for
        /// every entity passed, whatever the component removal did.
        /// </summary>
        public void RemoveWSController(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSController = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Only the webservice controller is removed here. The PD controller and the
                // ACTUATOR feature added alongside it remain.
                RalmeTor.Studio.WebserviceManager.RemoveWSControllerFromTarget(entity.ScenePart.transform);
                entitiesToRemoveWSController.Add(entity);
            }

            // One batched feature removal for all entities.
            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSController, Data.Feature.WS_CONTROLLER);
        }

        ////
        //// -END-   Controller
        ////

        ////
        //// -START- Gripper
        ////

        private void AddWebserviceGripper(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddWSGripper = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Attaches the gripper with the scene's XdeWebServiceGet. Failures are left out of
                // the feature update.
                if (RalmeTor.Studio.WebserviceManager.AddWSGripperToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServiceGet>()))
                {
                    entitiesToAddWSGripper.Add(entity);
                }
            }

            // The feature is recorded first, then each successful entity's subscriber handler is
            // initialised for the gripper.
            m_rbManager.AddFeature(entitiesToAddWSGripper, Data.Feature.WS_GRIPPER);
            foreach(var entity in entitiesToAddWSGripper)
            {
                entity.NetworkSubscriberHandler.InitGripper();
            }
        }

        public void RemoveWSGripper(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSGripper = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                RalmeTor.Studio.WebserviceManager.RemoveWSGripperFromTarget(entity.ScenePart.transform);
                entitiesToRemoveWSGripper.Add(entity);
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSGripper, Data.Feature.WS_GRIPPER);
        }

        ////
        //// -END-   Gripper
        ////

        ////
        //// -START- Conveyor Velocity
        ////

        private void AddWebserviceConveyor(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddWSConveyor = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Sliding velocity is added before the webservice controller that drives it, and
                // it stays even if the controller fails to attach.
                RalmeTor.Studio.RigidBodyManager.AddSlidingVelocity(entity.ScenePart.transform);
 
                if (RalmeTor.Studio.WebserviceManager.AddWSSlidingControllerToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServiceGet>()))
                {
                    entitiesToAddWSConveyor.Add(entity);
                }
            }

            m_rbManager.AddFeature(entitiesToAddWSConveyor, Data.Feature.WS_CONVEYOR);
        }

        public void RemoveWSConveyor(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSConveyor = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Removes the webservice sliding controller before the sliding velocity it drives,
                // the reverse of the order used when adding.
                RalmeTor.Studio.WebserviceManager.RemoveWSSlidingControllerFromTarget(entity.ScenePart.transform);
                RalmeTor.Studio.RigidBodyManager.RemoveSlidingVelocity(entity.ScenePart.transform);

                entitiesToRemoveWSConveyor.Add(entity);
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSConveyor, Data.Feature.WS_CONVEYOR);
        }

        ////
        //// -END-   Conveyor Velocity
        ////

        ////
        //// -START- Set Position
        ////

        private void AddWebserviceSetPosition(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddWSGripper = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Despite the gripper-named list, this records WS_SETPOSITION for entities that
                // accept the set-position component.
                if (RalmeTor.Studio.WebserviceManager.AddWSSPToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServiceGet>()))
                {
                    entitiesToAddWSGripper.Add(entity);
                }
            }

            m_rbManager.AddFeature(entitiesToAddWSGripper, Data.Feature.WS_SETPOSITION);
        }

        public void RemoveWSSetPosition(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSGripper = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                RalmeTor.Studio.WebserviceManager.RemoveWSSPFromTarget(entity.ScenePart.transform);
                entitiesToRemoveWSGripper.Add(entity);
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSGripper, Data.Feature.WS_SETPOSITION);
        }

        ////
        //// -END-   Set Position
        ////

        ////
        //// -START- Assembly
        ////

        private void AddWebserviceAssembly(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddWSAssembly = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Assembly follows the same pattern: attach with the scene's XdeWebServiceGet and
                // record WS_ASSEMBLY on success.
                if (RalmeTor.Studio.WebserviceManager.AddWSAssemblyToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServiceGet>()))
                {
                    entitiesToAddWSAssembly.Add(entity);
                }
            }

            m_rbManager.AddFeature(entitiesToAddWSAssembly, Data.Feature.WS_ASSEMBLY);
        }

        public void RemoveWSAssembly(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSAssembly = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                RalmeTor.Studio.WebserviceManager.RemoveWSAssemblyFromTarget(entity.ScenePart.transform);
                entitiesToRemoveWSAssembly.Add(entity);
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSAssembly, Data.Feature.WS_ASSEMBLY);
        }
        ////
        //// -END-   Assembly
        ////

        ////
        //// -START- Set Color
        ////

        private void AddWebserviceSetColor(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddWSSetColor = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Set-color entities get InitSetColor on their subscriber handler after the
                // feature is recorded.
                if (RalmeTor.Studio.WebserviceManager.AddWSSetColorToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServiceGet>()))
                {
                    entitiesToAddWSSetColor.Add(entity);
                }
            }

            m_rbManager.AddFeature(entitiesToAddWSSetColor, Data.Feature.WS_SETCOLOR);

            foreach(var entity in entitiesToAddWSSetColor)
            {
                entity.NetworkSubscriberHandler.InitSetColor();
            }
        }

        public void RemoveWSSetColor(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSSetColor = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Unlike most subscriber removals, the feature is cleared only where component
                // removal reports success.
                if (RalmeTor.Studio.WebserviceManager.RemoveWSSetColorFromTarget(entity.ScenePart.transform))
                {
                    entitiesToRemoveWSSetColor.Add(entity);
                }
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSSetColor, Data.Feature.WS_SETCOLOR);
        }
        ////
        //// -END-   Set Color
        ////


        ////
        //// -START- Publisher
        ////

        ////
        //// -START- Sensor
        ////

        private void AddWebserviceSensor(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();
            if (!entities.Any()) return;

            // Creation of new node
            if (m_application.DataModel.CanAddEntityOfType(Data.EntityType.NODE).Result)
            {
                // A node is created only when the data model allows another NODE. The call blocks
                // on the task's Result.
                m_nodeManager.CreateNode(true, true);
            }

            // Getting new SceneEntity
            entities = m_application.DataModel.Selection.Entities as List<Data.SceneEntity> ?? m_application.DataModel.Selection.Entities.ToList();
            if (!entities.Any()) return; // Check again just in case something went wrong

            var entitiesToAddWSSensor = new List<Data.SceneEntity>();
            // Each entity is renamed after its parent transform, so a node under a part named
            // "Belt" becomes "Belt_sensor". Its scene part must therefore have a parent.
            foreach (var entity in entities)
            {
                // Rename node to parent_part_name_sensor
                entity.Name = entity.ScenePart.transform.parent.name + "_sensor";

                // The raycast publisher uses the scene's XdeWebServicePost, since publishers send
                // data out rather than receive it.
                if (RalmeTor.Studio.WebserviceManager.AddWSRaycastPublisherToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServicePost>()))
                {
                    entitiesToAddWSSensor.Add(entity);
                }
            }

            m_rbManager.AddFeature(entitiesToAddWSSensor, Data.Feature.WS_SENSOR);
            foreach(var entity in entitiesToAddWSSensor)
            {
                entity.NetworkPublisherHandler.InitWsSensor();
            }
        }

        public void RemoveWSSensor(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSSensor = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // The sensor feature is cleared only for entities whose raycast publisher was
                // actually removed.
                if (RalmeTor.Studio.WebserviceManager.RemoveWSRaycastPublisherFromTarget(entity.ScenePart.transform, false))
                {
                    entitiesToRemoveWSSensor.Add(entity);
                }
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSSensor, Data.Feature.WS_SENSOR);
        }
        ////
        //// -END- Sensor
        ////

        ////
        //// -START- Trigger
        ////

        private void AddWebserviceTrigger(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddWSTrigger = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                if (RalmeTor.Studio.WebserviceManager.AddWSJointPublisherToTarget(entity.ScenePart.transform, FindObjectOfType<XdeWebServicePost>()))
                {
                    entitiesToAddWSTrigger.Add(entity);
                }
            }

            m_rbManager.AddFeature(entitiesToAddWSTrigger, Data.Feature.WS_TRIGGER);

            foreach(var entity in entitiesToAddWSTrigger)
            {
                entity.NetworkPublisherHandler.InitTrigger();
            }
        }

        public void RemoveWSTrigger(IEnumerable<Data.SceneEntity>p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSTrigger = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Trigger removal, like controller removal, clears the feature for every entity
                // passed.
                RalmeTor.Studio.WebserviceManager.RemoveWSJointPublisherFromTarget(entity.ScenePart.transform);
                entitiesToRemoveWSTrigger.Add(entity);
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSTrigger, Data.Feature.WS_TRIGGER);
        }
        ////
        //// -END- Trigger
        ////

        ////
        //// -START- Collider
        ////

        private void AddWebserviceCollider(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddWSCollider = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // Entities that already have a collider publisher are skipped, so no second
                // monitor is created for them.
                if (!RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSColliderPublisher>(entity.ScenePart.transform))
                {
                    // A collision monitor is created for the part and the part is registered as
                    // its body target before the publisher is attached with that monitor.
                    var monitor = RalmeTor.Studio.RigidBodyManager.CreateCollisionMonitor(entity.ScenePart.transform);
                    
                    RalmeTor.Studio.RigidBodyManager.AddBodyTarget(monitor, entity.ScenePart.transform, true);
                    if (RalmeTor.Studio.WebserviceManager.AddWSColliderPublisherToTarget(entity.ScenePart.transform, monitor, FindObjectOfType<XdeWebServicePost>()))
                    {
                        entitiesToAddWSCollider.Add(entity);
                    }
                }
            }

            m_rbManager.AddFeature(entitiesToAddWSCollider, Data.Feature.WS_COLLIDER);
        }

        public void RemoveWSCollider(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemoveWSCollider = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {          
                // Only entities that actually hold a collider publisher are processed. The out
                // value gives access to its monitor.
                if(RalmeTor.Studio.KinematicsManager.IsPartValid<XdeWSColliderPublisher>(entity.ScenePart.transform, out XdeWSColliderPublisher publisher))
                {
                    // The monitor reference is saved before the publisher is removed, so it can
                    // still be removed afterwards.
                    var monitor = publisher.monitor;
                    if (RalmeTor.Studio.WebserviceManager.RemoveWSColliderPublisherFromTarget(publisher.transform))
                    {
                        // The monitor is removed only after the publisher removal succeeded, and
                        // only those entities lose the WS_COLLIDER feature.
                        RalmeTor.Studio.RigidBodyManager.RemoveCollisionMonitor(monitor);
                        entitiesToRemoveWSCollider.Add(entity);
                    }
                }
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemoveWSCollider, Data.Feature.WS_COLLIDER);
        }
        ////
        //// -END- Collider
        ////
        //// -END-   Publisher
        ////

        //// -START- Misc
        ////

        //// -START- Part Source
        ////

        private void AddWebserviceDuplicate(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToAddPartSource = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // The duplicate component needs no webservice object, and PART_SOURCE is recorded
                // only where attaching it succeeded.
                if (RalmeTor.Studio.WebserviceManager.AddWSDuplicateToTarget(entity.ScenePart.transform))
                {
                    entitiesToAddPartSource.Add(entity);
                }
            }

            m_rbManager.AddFeature(entitiesToAddPartSource, Data.Feature.PART_SOURCE);
        }

        private void RemoveWebserviceDuplicate(IEnumerable<Data.SceneEntity> p_entities)
        {
            var entities = p_entities as List<Data.SceneEntity> ?? p_entities.ToList();

            if (!entities.Any()) return;

            var entitiesToRemovePartSource = new List<Data.SceneEntity>();

            foreach (var entity in entities)
            {
                // PART_SOURCE is cleared only for entities whose duplicate component was removed.
                if (RalmeTor.Studio.WebserviceManager.RemoveWSDuplicateFromTarget(entity.ScenePart.transform))
                {
                    entitiesToRemovePartSource.Add(entity);
                }
            }

            m_rbManager.RemoveFeaturesFromEntities(entitiesToRemovePartSource, Data.Feature.PART_SOURCE);
        }

        ////
        //// -END- Part Source
        ////
        //// -END- Misc
        ////
        //// -END-   WEBSERVICE
        ////
    }
}
