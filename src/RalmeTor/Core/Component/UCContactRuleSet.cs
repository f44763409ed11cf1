/*
 * Builds the contact-law data for the client component and keeps a symmetric table of the
 * ContactInfo in force for each pair of materials. Configure gives each unique material an index,
 * adds one law for each valid rule entry and then for each override, and puts one copy of the
 * entry in cells [i,j] and [j,i]. Later entries overwrite earlier cells, so overrides win in the
 * table while every law stays in the vector that is sent. SetLaw changes one pair at runtime.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.client;
using xde.client.core;
using xde.unity;
using xde_types;
using xde_types.core;
using xde.unity.math;
using RalmeTor.Core.Collision;

namespace RalmeTor.Core.Component
{
    public class UCContactRuleSet : UnityComponent<ContactLawSet, XdeContactRuleSet>
    {
        /// <summary>
        /// Each material's index in UniqueMaterials, used as its row and column in
        /// interactionMatrix.
        /// </summary>
        private Dictionary<XdeContactMaterial, int> matId;
        /// <summary>
        /// Cells for material pairs that have no rule stay null.
        /// </summary>
        private ContactInfo[,] interactionMatrix;
        public override void Configure()
        {

            m_behaviour.PrepareInteractionData();

            if (m_behaviour.InvalidMaterials)
            {
                throw new Exception("ContactLawSet : two materials with same name found");
            }

            int mid = 0;
            matId = new Dictionary<XdeContactMaterial, int>();
            foreach (XdeContactMaterial mat in m_behaviour.UniqueMaterials)
            {
                matId.Add(mat, mid++);
            }
            int nbMaterials = m_behaviour.UniqueMaterials.Count;
            interactionMatrix = new ContactInfo[nbMaterials, nbMaterials];
            m_icc.p_contact_law_vector = xde_contact_law_vector.default_value();
            // Entries that are null or name a null material are logged and skipped. A material not
            // in UniqueMaterials makes matId throw KeyNotFoundException.
            foreach (XdeContactRule crule in m_behaviour.rules)
            {
                if (crule == null)
                {
                    UnityEngine.Debug.LogWarning("null Contact rule referenced in XdeContactRuleSet");
                    continue;
                }

                foreach (ContactInfo info in crule.infos)
                {
                    advanced_contact_law ac_law = xde_advanced_contact_law.default_value();
                    if (info == null)
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Contact law  referenced in rule {0} is null, skipping", crule.name));
                        continue;
                    }
                    if (info.materialA == null || info.materialB == null)
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Contact law  referenced in rule {0} has one null material reference, skipping", crule.name));
                        continue;
                    }
                    ac_law.materialA = info.materialA.Id;
                    ac_law.materialB = info.materialB.Id;
                    ac_law.normal_law = info.normalLaw;
                    ac_law.friction_law = info.frictionLaw;
                    ac_law.friction = info.frictionFactor;
                    ac_law.radius = info.radius;
                    ac_law.compliance = info.compliance;
                    m_icc.p_contact_law_vector.laws.Add(ac_law);

                    int mati = matId[info.materialA];
                    int matj = matId[info.materialB];
                    // The entry is copied so later edits to the authored info leave the table
                    // unchanged, and one instance serves both orders of the pair.
                    ContactInfo ci = new ContactInfo(info);
                    interactionMatrix[mati, matj] = ci;
                    interactionMatrix[matj, mati] = ci;
                }
            }

            // Processed after the rules so an override replaces the rule entry for the same pair
            // in the table.
            foreach (ContactInfo info in m_behaviour.overrideRules)
            {

                advanced_contact_law ac_law = xde_advanced_contact_law.default_value();
                ac_law.materialA = info.materialA.Id;
                ac_law.materialB = info.materialB.Id;
                ac_law.normal_law = info.normalLaw;
                ac_law.friction_law = info.frictionLaw;
                ac_law.friction = info.frictionFactor;
                ac_law.radius = info.radius;
                ac_law.compliance = info.compliance;
                m_icc.p_contact_law_vector.laws.Add(ac_law);
                int mati = matId[info.materialA];
                int matj = matId[info.materialB];
                ContactInfo ci = new ContactInfo(info);
                interactionMatrix[mati, matj] = ci;
                interactionMatrix[matj, mati] = ci;
            }
        }

        /// <summary>
        /// Returns the live array, which SetLaw keeps changing.
        /// </summary>
        public ContactInfo[,] InteractionMatrix { get { return interactionMatrix; } }
        /// <summary>
        /// Stores the given instance itself and only when both materials have an index, but sends
        /// the law either way. With no client component it does nothing.
        /// </summary>
        public async Task SetLaw(ContactInfo ci)
        {
            if (m_icc != null)
            {
                int mati = -1;
                int matj = -1;
                if (matId.TryGetValue(ci.materialA, out mati) && matId.TryGetValue(ci.materialB, out matj))
                {
                    interactionMatrix[mati, matj] = ci;
                    interactionMatrix[matj, mati] = ci;
                }
                advanced_contact_law ac_law = xde_advanced_contact_law.default_value();
                ac_law.materialA = ci.materialA.Id;
                ac_law.materialB = ci.materialB.Id;
                ac_law.normal_law = ci.normalLaw;
                ac_law.friction_law = ci.frictionLaw;
                ac_law.friction = ci.frictionFactor;
                ac_law.radius = ci.radius;
                await m_icc.call_setLawModeAsync(ac_law);
            }
            else
            {
                await Task.FromResult<bool>(false);
            }
        }
    }
}
