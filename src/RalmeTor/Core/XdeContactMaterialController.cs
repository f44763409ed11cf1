/*
 * ContactMaterialSet gathers the distinct material names of registered bodies. ContactLaw
 * describes the contact between two materials, with law type, friction, radius and compliance, and
 * converts itself to the client contact_law type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core
{

    public class ContactMaterialSet
    {
        HashSet<string> materials = new HashSet<string>();
        public HashSet<string> MaterialSet { get { return materials; } }

        public void RegisterBody(XdeBody body)
        {
            // Each material name is kept once, however many bodies use it.
            if (!materials.Contains(body.material))
            {
                materials.Add(body.material);
            }
        }

    }

    [Serializable]
    public class ContactLaw
    {
        public string materialA;
        public string materialB;
        public ContactLawType type;
        public float friction;
        public float radius;
        public float compliance;

        /// <summary>
        /// The law type is cast by numeric value, so ContactLawType and contact_type must share
        /// values.
        /// </summary>
        public xde_types.core.contact_law GetClientLaw()
        {
            return new xde_types.core.contact_law()
            {
                materialA = materialA,
                materialB = materialB,
                type = (xde_types.core.contact_type)type,
                friction = friction,
                radius = radius,
                compliance = compliance
            };
        }

        /// <summary>
        /// Example: materials steel and rubber print as (steel v rubber).
        /// </summary>
        public override string ToString()
        {
            return "(" + materialA + " v " + materialB + ")";
        }
    }
}
