/*
 * ScriptableObject asset that keeps per-environment data (scene, centre, size) next to the base
 * library's items, plus a contact material and interaction layer. CreateEnvironment appends an
 * entry with a random identifier that no current entry uses. CleanEnvironment removes entries
 * beyond the base library's item count, and GetEnvironment looks an entry up by identifier.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.Utility.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RalmeTor.Core;

namespace XRTwin.UI
{
    [CreateAssetMenu(fileName = "EnvironmentLibrary", menuName = "XRTwin/Library/Environments", order = 1)]
    public class EnvironmentLibrary : GARTATRO.XRSuite.UI.Library
    {
        [SerializeField] List<Environment> m_environments;
        [SerializeField] string m_selectionFilterTag;

        [XdeContactMaterialAttribute]
        public string m_contactMaterial;
        public XdeLayersTag m_interactionLayer;
        public IEnumerable<Environment> Environments => m_environments;

        public string SelectionFilterTag => m_selectionFilterTag;

        public Environment CreateEnvironment()
        {
            Environment l_env = new Environment
            {
                 identifier = GenerateIdentifier()
            };
            m_environments.Add(l_env);
            return l_env;
        }

         public void CleanEnvironment()
        {
            int l_libraryCount = base.LibraryItem.Count();
            // If m_environments is shorter than LibraryItem, this count is negative and
            // RemoveRange throws.
            int l_envRemove = m_environments.Count() - l_libraryCount;
            m_environments.RemoveRange(l_libraryCount, l_envRemove);
        }

        public Environment GetEnvironment(ushort p_identifier)
        {
            // Returns null when no entry has the identifier.
            return m_environments.Find((Environment p_element) => p_element.identifier.Equals(p_identifier));
        }

        ushort GenerateIdentifier()
        {
            System.Random l_rand = new System.Random();
            // Next's upper bound is exclusive, so identifiers fall in 1..64999 and are never 0.
            ushort l_id = (ushort)l_rand.Next(1, 65000);

            // Draws again until no entry uses the identifier, so every identifier stays unique
            // within this asset.
            while (m_environments.Any((p_env) => p_env.identifier == l_id))
            {
                l_id = (ushort)l_rand.Next(1, 65000);
            }
            return l_id;



        }
        [Serializable]
        public class Environment
        {
            public ushort identifier;
            [SceneAttribute]
            public string Scene;
            public Vector3 Center;
            public Vector3 Size;
        }
    }
}
