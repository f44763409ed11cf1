/*
 * Connects a license validator to the feature registry. It relays each validator state change as a
 * valid/invalid StatusChanged event. On request it turns the tokens the validator holds into
 * features by looking them up in a token-to-features asset. Init must run before any events are
 * relayed, and Reset detaches the handler again.
 */
using System;
using System.Collections.Generic;
using LicenseManager;
using UnityEngine;

namespace XRTwin.AppLogic
{
    [Serializable]
    public class LicenseProvider : ILicenseProvider
    {
        [SerializeField]
        private LicenseValidator m_validator = null;
        [SerializeField]
        private TokenToFeaturesLibrary m_tokenToFeatures = null;

        public LicenseValidator Validator => m_validator;

        public event ILicenseProvider.StatusChangedHandler StatusChanged;

        #region Interface

        public void Init()
        {
            m_validator.StateChanged += OnStateChanged;
        }

        public void Reset()
        {
            m_validator.StateChanged -= OnStateChanged;
        }

        /// <summary>
        /// Returns an empty array unless the license is VALID. Otherwise it concatenates the
        /// features of each known token the validator holds. The features mapped to
        /// "Token_Collaboration" are appended whether or not that token is held, so they can appear
        /// twice; the registry's set removes such repeats.
        /// </summary>
        public FeatureRegistry.Feature[] GetLicenseFeatures()
        {
            if (m_validator.Status.state != LicenseState.VALID)
                return new FeatureRegistry.Feature[0];

            List<FeatureRegistry.Feature> l_feacturesForToken = new List<FeatureRegistry.Feature>();
            foreach (var l_token in m_tokenToFeatures.KnownTokens)
            {
                if (m_validator.HasToken(l_token))
                {
                    l_feacturesForToken.AddRange(m_tokenToFeatures[l_token]);
                }
            }

            var l_features = m_tokenToFeatures["Token_Collaboration"];
            l_feacturesForToken.AddRange(l_features);
            
            return l_feacturesForToken.ToArray();
        }
        #endregion

        #region Private

        private void OnStateChanged(LicenseStatus p_status)
        {
            bool l_isValid = p_status.state == LicenseState.VALID;
            StatusChanged?.Invoke(l_isValid, this);
        }

        #endregion
    }
}
