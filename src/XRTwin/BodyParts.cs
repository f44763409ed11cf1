/*
 * Shows a popup of body-part toggles, whose selection is read and written as a set of toggle
 * names. The getter reads the names of the toggles that are on. The setter keeps the given set and
 * switches toggles on or off to match it. ChangeState swaps an image's color between two
 * serialized colors.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using XRTwin;

namespace XRTwin
{
public class BodyParts : LSPopup
{

    [SerializeField] List<Toggle> m_bodyPartsToggles;
    [SerializeField] List<Toggle> m_bodyPartsToggless;
    HashSet<string> m_bodyParts;
    [SerializeField] Color m_disabled;
    [SerializeField] Color m_enabled;

    public HashSet<string> Parts
    {
        get
        {
            // The set is rebuilt from the toggles on each read, not from m_bodyParts, and ordinal
            // comparison means names must match exactly, case included.
            return m_bodyPartsToggles.FindAll(p_toggle => p_toggle.isOn).Select(p_toggle => p_toggle.name).ToHashSet(StringComparer.Ordinal);
        }
        // Assigning switches matching toggles on and all other toggles off, so earlier
        // selections are replaced.
        set
        {
            m_bodyParts = value;
            m_bodyPartsToggless = new List<Toggle>();

            foreach (string l_part in m_bodyParts)
            {
                m_bodyPartsToggless.Add(m_bodyPartsToggles.Find(p_toggle => p_toggle.name == l_part));
            }

            foreach (Toggle l_toggle in m_bodyPartsToggles)
            {
                if (!m_bodyPartsToggless.Contains(l_toggle))
                {
                    l_toggle.isOn = false;
                }
            }

            foreach (Toggle l_toggle in m_bodyPartsToggless)
            {
                l_toggle.isOn = true;
            }
        }
    }

    public void ChangeState(Image p_image)
    {
        // Only a color equal to m_disabled becomes m_enabled; any other color, m_enabled included,
        // becomes m_disabled.
        p_image.color = p_image.color == m_disabled ? m_enabled : m_disabled;
    }
}
}
