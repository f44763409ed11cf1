/*
 * Keeps the set of enabled features, filled from an XML config file at construction and rebuilt
 * every time the license provider raises StatusChanged. On each rebuild the license's features
 * replace the set, and then the config file's features are added on top. Config entries can
 * therefore only enable features, never remove them. Listeners get OnUpdated once the rebuild is
 * done. Queries only test membership in the set. The static file reader reports every failure as
 * an empty array plus a non-empty message, and callers treat that message as the error signal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;

namespace XRTwin.AppLogic
{
    public class FeatureRegistry
    {
        /// <summary>
        /// Config files name these members in text that Enum.TryParse reads, so renaming a member
        /// stops existing entries from matching. Enum.TryParse also accepts numeric strings, and
        /// Unity serializes enum fields in assets as integers, so reordering members changes what
        /// stored values mean.
        /// </summary>
        public enum Feature
        {
            // Physic configuration
            CONFIGURE_PHYSIC,

            // Base scenario creation
            BUILD_SCENARIO,
            ADD_RIGIDBODY,
            ADD_ACTUATOR,
            ADD_SPACEMOUSE,
            ADD_VIVETRACKER,
            EDIT_ACTUATOR,
            EDIT_RIGIDBODY,
            EDIT_SPACEMOUSE,
            EDIT_VIVETRACKER,
            EDIT_SCENARIO,

            // Allow play mode actions
            SAVE_RECORD,

            // Ergonomics features
            ADD_ERGO_PLAYER,
            EDIT_ERGO,

            // Virtuose features
            ADD_VIRTUOSE,
            EDIT_VIRTUOSE,

            // XR Session features
            CREATE_GROUP_SESSION,

            // IOT features
            IOT
        }

        /// <summary>
        /// A file name relative to Application.dataPath, combined with it in ProcessConfigFile.
        /// </summary>
        private const string CONFIG_PATH = "features.xrc";

        private readonly ILicenseProvider m_provider;
        /// <summary>
        /// Union of license and config features; as a HashSet it collapses a feature that comes
        /// from both sources or from several tokens into one entry.
        /// </summary>
        private readonly HashSet<Feature> m_availableFeatures;

        /// <summary>
        /// Raised after each license-driven rebuild, but not after the config load done in the
        /// constructor.
        /// </summary>
        public event Action<FeatureRegistry> OnUpdated;

        #region Constructor

        /// <summary>
        /// Until the provider first raises StatusChanged, the set holds only the features listed in
        /// the config file.
        /// </summary>
        public FeatureRegistry(ILicenseProvider p_provider)
        {
            m_availableFeatures = new HashSet<Feature>();
            m_provider = p_provider;
            m_provider.StatusChanged += OnLicenseStatusChanged;

            ProcessConfigFile();
        }
        #endregion

        #region Public

        public bool IsFeatureAvailable(Feature p_feature)
        {
            return m_availableFeatures.Contains(p_feature);
        }

        /// <summary>
        /// All returns true for an empty sequence, so an empty request counts as available.
        /// </summary>
        public bool AreFeaturesAvailable(IEnumerable<Feature> p_features)
        {
            return p_features.All(p_feature => m_availableFeatures.Contains(p_feature));
        }
        #endregion

        #region Private

        /// <summary>
        /// The validity flag is not read here; the list returned by GetLicenseFeatures alone
        /// decides which features the license grants.
        /// </summary>
        private void OnLicenseStatusChanged(bool p_isValid, ILicenseProvider p_provider)
        {
            Feature[] l_availableFeatures = p_provider.GetLicenseFeatures();
            Debug.Log(
                $"[{GetType().Name}] License status changed, features available from license : {string.Join(";", l_availableFeatures)}");
            
            InitalizeWithFeatures(l_availableFeatures);
        }

        private void InitalizeWithFeatures(IEnumerable<Feature> p_initialFeatures)
        {
            // Add license features to registry
            m_availableFeatures.Clear();
            foreach (var l_feature in p_initialFeatures)
            {
                SetFeatureAvailable(l_feature, true);
            }

            // Update features from config file
            ProcessConfigFile();

            Debug.Log(
                $"[{GetType().Name}] Initialization completed, available features : {string.Join(";", m_availableFeatures)}");
            OnUpdated?.Invoke(this);
        }
       
        private void SetFeatureAvailable(Feature p_feature, bool p_value)
        {
            if (p_value)
            {
                m_availableFeatures.Add(p_feature);
            }
            else
            {
                m_availableFeatures.Remove(p_feature);
            }
        }

        private void ProcessConfigFile()
        {
            // A non-empty message means the read failed; no config features are added and the set
            // keeps only what was already in it.
            Feature[] l_features = GetFeaturesFromFile(Path.Combine(Application.dataPath, CONFIG_PATH), out var l_message);
            if (!String.IsNullOrEmpty(l_message))
            {
                Debug.LogWarning($"[{GetType().Name}] Could not log feature config : {l_message}");
                return;
            }

            foreach (Feature l_feature in l_features)
            {
                SetFeatureAvailable(l_feature, true);
            }
        }

        public static Feature[] GetFeaturesFromFile(string p_path, out string p_message)
        {
            if (File.Exists(p_path))
            {
                var l_document = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                l_document.XmlResolver = null;
                try
                {
                    // Only XmlException is caught here; I/O errors raised by Load propagate to the
                    // caller.
                    l_document.Load(p_path);
                }
                catch (XmlException l_xmlException)
                {
                    p_message = "Could not parse Features file : " + l_xmlException.Message;
                    return new Feature[0];
                }

                if (l_document.DocumentElement != null)
                {
                    // Looks for a direct child of the root element named Features, e.g.
                    // <Root><Features>ADD_RIGIDBODY;EDIT_ACTUATOR</Features></Root>.
                    var l_xn = l_document.DocumentElement.SelectSingleNode("Features");
                    if (l_xn == null)
                    {
                        p_message = "Could not find Features node in Features file";
                        return new Feature[0];
                    }

                    // Only outer whitespace is trimmed before splitting on ';'. Empty text gives
                    // the single token "", which fails to parse and yields an empty array that
                    // still counts as success.
                    string[] l_rawFeatures = l_xn.InnerText.Trim().Split(";");
                    var l_featureList = new List<Feature>();
                    foreach (string l_rawFeature in l_rawFeatures)
                    {
                        // Names that match no member are dropped without any message.
                        if (Enum.TryParse(l_rawFeature, out Feature l_feature))
                        {
                            l_featureList.Add(l_feature);
                        }
                    }

                    // An empty message is how callers tell success from failure.
                    p_message = string.Empty;
                    return l_featureList.ToArray();
                }
            }

            // Reached both when the file is missing and when the loaded document has no root
            // element; both cases report "File not found".
            p_message = "File not found";
            return new Feature[0];
        }
        #endregion
    }
}
