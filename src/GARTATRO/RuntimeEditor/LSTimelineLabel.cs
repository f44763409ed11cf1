/*
 * Keeps one TimelineText label per Guid under m_textRoot. AddText creates a label from the prefab
 * on first use and updates its text, position and width on later calls. RemoveText destroys the
 * label's GameObject and drops the id. Horizontal position and width are linear in p_pos and
 * p_distance, with scales and offsets set in OnEnable.
 */
using Battlehub.RTEditor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public class LSTimelineLabel : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField]
        public RectTransform m_textRoot;

        [SerializeField]
        private TimelineText m_textPrefab;

        /// <summary>
        /// Item1 is the label component that gets updated; Item2 is its GameObject, which
        /// RemoveText destroys.
        /// </summary>
        private Dictionary<Guid, Tuple<TimelineText, GameObject>> m_labelDictionary;

        private float m_ypositionText;
        private float m_xpositionText;
        private float m_ywitdhText;
        private float m_xwidthText;

        #endregion Serialized fields

        #region Public properties

        public Dictionary<Guid, Tuple<TimelineText, GameObject>> LabelDictionary
        {
            get => m_labelDictionary;
            set => m_labelDictionary = value;
        }

        #endregion Public properties

        /// <summary>
        /// The dictionary is created on the first enable and kept across later enables, so existing
        /// labels stay tracked.
        /// </summary>
        private void OnEnable()
        {
            if (m_labelDictionary == null)
                m_labelDictionary = new Dictionary<Guid, Tuple<TimelineText, GameObject>>();

            // Reset on every enable. x = p_pos × m_xpositionText + m_ypositionText, so p_pos 1
            // gives 997.49046. Width = p_distance × m_xwidthText + m_ywitdhText, so p_distance 2
            // gives 223.563004.
            m_ypositionText = 885.4871f;
            m_xpositionText = 112.00336f;
            m_ywitdhText = -0.374996f;
            m_xwidthText = 111.969f;

        }

        //Edit a text in the text container
        public void AddText(Guid p_id, float p_pos, float p_distance, string p_txt)
        {
            // Requires OnEnable to have created the dictionary. Both branches apply the same text
            // and layout, with a fixed y of -29 and a height of 16; only the first creates the
            // label.
            if(!m_labelDictionary.ContainsKey(p_id))
            {
                //If the text of a bar doesn't exist
                TimelineText l_textElement = Instantiate(m_textPrefab, m_textRoot);
                m_labelDictionary.Add(p_id, new Tuple<TimelineText, GameObject>(l_textElement, l_textElement.gameObject));
                m_labelDictionary[p_id].Item1.Text = p_txt;
                m_labelDictionary[p_id].Item1.transform.localPosition = new Vector3(p_pos * m_xpositionText + m_ypositionText, -29f, 0f);
                m_labelDictionary[p_id].Item1.GetComponent<RectTransform>().sizeDelta = new Vector2(p_distance * m_xwidthText + m_ywitdhText, 16f);
            }
            else
            {
                m_labelDictionary[p_id].Item1.Text = p_txt;
                m_labelDictionary[p_id].Item1.transform.localPosition = new Vector3(p_pos * m_xpositionText + m_ypositionText, -29f, 0f);
                m_labelDictionary[p_id].Item1.GetComponent<RectTransform>().sizeDelta = new Vector2(p_distance * m_xwidthText + m_ywitdhText, 16f);
            }
        }

        public void RemoveText(Guid p_id)
        {
            // Unknown ids are ignored.
            if(m_labelDictionary.ContainsKey(p_id))
            {
                Destroy(m_labelDictionary[p_id].Item2);
                m_labelDictionary.Remove(p_id);
            }
        }
    }
}
