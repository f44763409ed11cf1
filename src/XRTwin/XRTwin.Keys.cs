/*
 * Data records for keyed items. The abstract Keys base holds a guid, frame, title, index, active
 * flag and pictogram color. Two serializable kinds derive from it: activities, which carry risk
 * ratings before and after measures, and tasks, which span a start and end frame. The base
 * constructor gives every new key a fresh guid and resets its frame, index, color and active
 * state, and the subclass constructors then apply their own defaults.
 */
using UnityEngine;
using System;

namespace XRTwin
{
    /// <summary>
    /// Abstract class for keys
    /// </summary>

    public abstract class Keys
    {
        /// <summary>
        /// Set once by the base constructor; nothing in these classes changes it afterwards.
        /// </summary>
        public string m_guid;
        public uint m_frameId;
        public string m_title;
        public int m_index;
        public bool m_active;
        public Color m_colorPicto;

        protected Keys()
        {
            // GenerateGuid resets the shared fields as a side effect before returning the id
            // stored here.
            m_guid = GenerateGuid();
        }

        // -- Other public methods --
        public string GenerateGuid()
        {
            // Calling GenerateGuid again also resets frame to 0, index to -1, color to black and
            // active to true. It returns the new id without storing it, so the caller must assign
            // it to m_guid.
            m_frameId = 0;
            m_index = -1;

            m_colorPicto = Color.black;
            m_active = true;

            return System.Guid.NewGuid().ToString();
        }
    }

    /// <summary>
    /// Activity class for XrTwin.
    /// </summary>
    [Serializable]
    public class XrTwinActivity : Keys
    {
        public int m_activityNumber;
        public string m_taskAttached; // guid of the task attached
        public string m_location;
        public string m_impact;
        public string m_activityName;
        public int m_hazardType;

        public float m_hrnPreMeasures;
        public int m_loPreMeasures;
        public int m_fePreMeasures;
        public int m_dphPreMeasures;
        public int m_npPreMeasures;
        public string m_riskPreMeasures;
        public string m_preMeasuresDescription;

        public float m_hrnPostMeasures;
        public int m_loPostMeasures;
        public int m_fePostMeasures;
        public int m_dphPostMeasures;
        public int m_npPostMeasures;
        public string m_riskPostMeasures;
        public string m_postMeasuresDescription;

        public Color m_backgroundColor;

        public Texture2D m_image;

        public XrTwinActivity()
        {
            m_frameId = 0;
            m_activityNumber = 0;
            m_title = "New Activity";
            m_taskAttached = string.Empty;
            m_active = true;
            m_colorPicto = Color.black;

            m_hazardType = 0;
            m_loPreMeasures = 0;
            m_fePreMeasures = 0;
            m_dphPreMeasures = 0;
            m_npPreMeasures = 0;
            m_hrnPreMeasures = 0f;
            m_preMeasuresDescription = string.Empty;

            m_activityName = string.Empty;
            m_impact = string.Empty;
            m_location = string.Empty;

            m_loPostMeasures = 0;
            m_fePostMeasures = 0;
            m_dphPostMeasures = 0;
            m_npPostMeasures = 0;
            m_hrnPostMeasures = 0f;
            m_postMeasuresDescription = string.Empty;

            // The enum name turns its underscores into spaces, so UNRATED_RISK becomes "UNRATED
            // RISK"; the post-measures rating starts with the same text.
            m_riskPreMeasures = KeysComponent.Risk.UNRATED_RISK.ToString().Replace('_', ' ');
            m_riskPostMeasures = KeysComponent.Risk.UNRATED_RISK.ToString().Replace('_', ' ');

            m_backgroundColor = Color.white;
        }
        public XrTwinActivity(uint p_pFrame, int p_pTaskNumber, string p_pTitle, string p_pPREMeasuresDescription, string p_pAnnotation, string p_pTaskGuid, bool p_pActive, Color p_pColor, KeysComponent p_instance)
        {
            // An activity on a disallowed frame is still created; only a warning is logged.
            if (!KeysComponent.CanCreateActivity((int)p_pFrame))
            {
                Debug.LogWarning("Cannot Create Activity at frame: " + p_pFrame);
            }
            // Fields not assigned here, such as the risk strings, name, location and background
            // color, keep their type defaults (null or zero) rather than the values set by the
            // parameterless constructor.
            m_frameId = p_pFrame;
            m_activityNumber = p_pTaskNumber;
            m_title = p_pTitle;
            m_preMeasuresDescription = p_pPREMeasuresDescription;
            m_taskAttached = p_pTaskGuid;
            m_active = p_pActive;
            m_colorPicto = p_pColor;
        }

        /// <summary>
        /// Only these fields are reset; frame, linked task and the post-measure values are kept.
        /// </summary>
        public void Reset()
        {
            m_title = "New Activity";
            m_preMeasuresDescription = string.Empty;
            m_active = true;
            m_colorPicto = Color.black;
            m_hrnPreMeasures = 0f;
            m_backgroundColor = Color.white;
        }
    }

    /// <summary>
    /// Task class for XrTwin.
    /// </summary>
    [Serializable]
    public class XrTwinTask : Keys
    {
        public uint m_endFrameId;
        public string m_description;

        public XrTwinTask()
        {
            m_title = "New Task";
            m_active = true;
            m_colorPicto = new Color(180f, 170f, 255f, 255f);
            m_description = string.Empty;
            m_frameId = 0;
            m_endFrameId = 0;
        }

        /// <summary>
        /// Restores the constructor defaults while keeping the guid and index.
        /// </summary>
        public void Reset()
        {
            m_title = "New Task";
            m_active = true;
            m_colorPicto = new Color(180f, 170f, 255f, 255f);
            m_description = string.Empty;
            m_frameId = 0;
            m_endFrameId = 0;
        }
    }
}
