/*
 * Asset authored in the editor that maps license token names to feature arrays, read through the
 * string indexer. A lookup scans the entries in order and returns the first one whose name matches
 * exactly. An unknown token yields an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin.AppLogic
{
    [CreateAssetMenu(fileName = "TokenToFeaturesLibrary", menuName = "XRTwin/Library/Token to Features")]
    public class TokenToFeaturesLibrary : ScriptableObject
    {
        [SerializeField]
        private List<TokenToFeaturesEntry> m_tokenToFeatures = null;

        /// <summary>
        /// Builds a new array on each access, listing token names in entry order and keeping any
        /// duplicates.
        /// </summary>
        public string[] KnownTokens => m_tokenToFeatures.Select(p_entry => p_entry.tokenName).ToArray();
        public FeatureRegistry.Feature[] this[string p_token] => GetAssociatedFeatures(p_token);

        #region Private

        private FeatureRegistry.Feature[] GetAssociatedFeatures(string p_token)
        {
            foreach (TokenToFeaturesEntry l_entry in m_tokenToFeatures)
            {
                if (l_entry.tokenName == p_token)
                {
                    return l_entry.features;
                }
            }
            return new FeatureRegistry.Feature[0];
        }
        #endregion

        [System.Serializable]
        private struct TokenToFeaturesEntry
        {
            public string tokenName;
            public FeatureRegistry.Feature[] features;
        }
    }
}
