/*
 * Turns one GameObject's world position, rotation, world scale and active flag into a line of text
 * and back. While recording, GetRecordString builds "idx=Pos:v;Rot:v;Scale:v;State:v". In
 * change-only mode it drops any part equal to the last one it emitted. During playback,
 * SaveSceneInfos parses such tokens into pending strings. UpdateScene then applies each pending
 * value that differs from the last applied one, and clears it. The m_old* fields hold the last
 * emitted token while recording and the last applied raw value while reading, and all four start
 * and stop hooks clear them together with the pending values.
 */
using GARTATRO.String;
using UnityEngine;

namespace GARTATRO.Tools.Recorder
{
    public class RecorderCommonData : RecorderData
    {
        /// <summary>
        /// Per-object settings; the Ignore flags are checked both when building a record and when
        /// parsing one.
        /// </summary>
        [SerializeField]
        private CRecorder m_data = null;
        [SerializeField]
        public CRecorder RecData
        {
            get => m_data;
            set => m_data = value;
        }

        /// <summary>
        /// Labels written before TOKEN_LABEL_SEPARATOR; SaveSceneInfos matches them exactly, so
        /// text written with a different label is skipped for that value.
        /// </summary>
        private const string KEY_POS = "Pos";
        private const string KEY_ROT = "Rot";
        private const string KEY_SCALE = "Scale";
        private const string KEY_STATE = "State";
        /// <summary>
        /// Every token ends with TOKEN_SEPARATOR, e.g. "State:True;". A value containing ':' is cut
        /// at it when read back: "Pos:a:b" splits into three parts and only "a" is kept.
        /// </summary>
        private const string TOKEN_LABEL_SEPARATOR = ":";
        private const string TOKEN_SEPARATOR = ";";

        /// <summary>
        /// Per-axis ratio of recorded world scale to the world scale at that moment, from the last
        /// SetScaleFromString with a nonzero value on that axis; starts at 1 and ResetValues leaves
        /// it untouched.
        /// </summary>
        private float m_scaleCoeffX = 1f;
        private float m_scaleCoeffY = 1f;
        private float m_scaleCoeffZ = 1f;

        /// <summary>
        /// Defaults the target to the GameObject carrying this component when CRecorder has none.
        /// </summary>
        private void Start()
        {
            if (m_data.gameObject == null)
                m_data.gameObject = gameObject;
        }
        /// <summary>
        /// Pre-built arrays for the string.Split(string[], StringSplitOptions) overload used in
        /// SaveSceneInfos.
        /// </summary>
        private readonly string[] TOKEN_LABEL_SEPARATOR_SPLIT = new string[] { TOKEN_LABEL_SEPARATOR };

        private readonly string[] TOKEN_SEPARATOR_SPLIT = new string[] { TOKEN_SEPARATOR };
        /// <summary>
        /// Concatenates the parts that are not ignored, in the order position, rotation, scale,
        /// state. Example: index 12 in change-only mode where only the active flag changed gives
        /// "12=State:False". When every part is ignored or unchanged the result is empty, with no
        /// index prefix.
        /// </summary>
        public override string GetRecordString(int p_idx, bool p_saveChangeOnly)
        {
            string l_result = "";
            if (!m_data.IgnorePosition)
                l_result += GetPositionString(p_saveChangeOnly);
            if (!m_data.IgnoreRotation)
                l_result += GetRotationString(p_saveChangeOnly);
            if (!m_data.IgnoreScale)
                l_result += GetScaleString(p_saveChangeOnly);
            if (!m_data.IgnoreState)
                l_result += GetStateString(p_saveChangeOnly);
            if (l_result.Length > 0)
            {
                // Each part ends with TOKEN_SEPARATOR, so the last one is always trimmed before
                // the index and '=' are put in front.
                if (l_result.EndsWith(TOKEN_SEPARATOR))
                    l_result = l_result.Remove(l_result.Length - 1, 1);
                l_result = p_idx.ToString("0") + "=" + l_result;
            }
            return l_result;
        }
        /// <summary>
        /// Example: ("State", "True") gives "State:True;".
        /// </summary>
        public string ConcatTokenWithValue(string token, string value)
        {
            return token + TOKEN_LABEL_SEPARATOR + value + TOKEN_SEPARATOR;
        }

        public override void ReadStart()
        {
            ResetValues();
        }

        public override void RecordStart()
        {
            ResetValues();
        }

        public override void ReadStop()
        {
            ResetValues();
        }

        public override void RecordStop()
        {
            ResetValues();
        }
        /// <summary>
        /// Clearing the last-emitted strings makes the first GetRecordString after a start write
        /// every part that is not ignored, even in change-only mode. Clearing the pending strings
        /// means UpdateScene applies nothing until SaveSceneInfos runs again.
        /// </summary>
        private void ResetValues()
        {
            m_positionStr = "";
            m_rotationStr = "";
            m_scaleStr = "";
            m_stateStr = "";

            m_oldPositionStr = "";
            m_oldRotationStr = "";
            m_oldScaleStr = "";
            m_oldStateStr = "";
        }
        
        /// <summary>
        /// Compares the full labeled token, not the raw vector, with the last one emitted; outside
        /// change-only mode it returns the token every time and still stores it as last emitted.
        /// </summary>
        public string GetPositionString(bool p_saveChangeOnly)
        {
            string l_result = ConcatTokenWithValue(KEY_POS, StringManager.ConvertToString(m_data.gameObject.transform.position));
            if (!p_saveChangeOnly || l_result != m_oldPositionStr)
            {
                m_oldPositionStr = l_result;
                return l_result;
            }
            return "";
        }
        /// <summary>
        /// Same pattern on the world rotation quaternion, which ConvertToQuaternion parses back.
        /// </summary>
        public string GetRotationString(bool p_saveChangeOnly)
        {
            string l_result = ConcatTokenWithValue(KEY_ROT, StringManager.ConvertToString(m_data.gameObject.transform.rotation));
            if (!p_saveChangeOnly || l_result != m_oldRotationStr)
            {
                m_oldRotationStr = l_result;
                return l_result;
            }
            return "";
        }
        /// <summary>
        /// Records lossyScale, the world scale, not localScale; SetScaleFromString turns it back
        /// into a local scale.
        /// </summary>
        public string GetScaleString(bool p_saveChangeOnly)
        {
            string l_result = ConcatTokenWithValue(KEY_SCALE, StringManager.ConvertToString(m_data.gameObject.transform.lossyScale));
            if (!p_saveChangeOnly || l_result != m_oldScaleStr)
            {
                m_oldScaleStr = l_result;
                return l_result;
            }
            return "";
        }
        /// <summary>
        /// Stores activeSelf, the object's own flag, as bool.ToString(), which gives "True" or
        /// "False".
        /// </summary>
        public string GetStateString(bool p_saveChangeOnly)
        {
            string l_result = ConcatTokenWithValue(KEY_STATE, m_data.gameObject.activeSelf.ToString());
            if (!p_saveChangeOnly || l_result != m_oldStateStr)
            {
                m_oldStateStr = l_result;
                return l_result;
            }
            return "";
        }

        /// <summary>
        /// Example: "Pos:(1,2,3);State:True" sets the pending position to "(1,2,3)" and the pending
        /// state to "True". Keys absent from the input keep their pending strings, so a change-only
        /// record with just a state token leaves the others as they were.
        /// </summary>
        public override void SaveSceneInfos(string InputData)
        {
            string[] tokens = InputData.Split(TOKEN_SEPARATOR_SPLIT, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < tokens.Length; i++)
            {
                // RemoveEmptyEntries together with the Length > 1 check drops tokens without a
                // value, such as "Pos:" or a bare label.
                string[] label = tokens[i].Split(TOKEN_LABEL_SEPARATOR_SPLIT, System.StringSplitOptions.RemoveEmptyEntries);
                if (label.Length > 1)
                {
                    switch (label[0])
                    {
                        case KEY_POS:
                            // An ignored key is skipped, and tokens after it are still read.
                            if (m_data.IgnorePosition)
                                break;
                            m_positionStr = label[1];
                            break;
                        case KEY_ROT:
                            if (m_data.IgnoreRotation)
                                break;
                            m_rotationStr = label[1];
                            break;
                        case KEY_SCALE:
                            if (m_data.IgnoreScale)
                                break;
                            m_scaleStr = label[1];
                            break;
                        case KEY_STATE:
                            if (m_data.IgnoreState)
                                break;
                            m_stateStr = label[1];
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Applies pending values in the order position, rotation, active state, scale. Each setter
        /// returns when its pending string is empty, so a second call without a new SaveSceneInfos
        /// changes nothing.
        /// </summary>
        public override void UpdateScene()
        {
            SetPositionFromString(m_positionStr);
            SetRotationFromString(m_rotationStr);
            SetStateFromString(m_stateStr);
            SetScaleFromString(m_scaleStr);
        }

        #region internal update methods
        /// <summary>
        /// Values parsed by SaveSceneInfos and not yet applied; empty means nothing to apply.
        /// </summary>
        private string m_positionStr = "";
        private string m_rotationStr = "";
        private string m_scaleStr = "";
        private string m_stateStr = "";

        /// <summary>
        /// The last labeled token emitted while recording, or the last raw value applied while
        /// reading.
        /// </summary>
        private string m_oldPositionStr = "";
        private string m_oldRotationStr = "";
        private string m_oldScaleStr = "";
        private string m_oldStateStr = "";

        /// <summary>
        /// Skips a value equal to the last one applied, so an identical frame read again does not
        /// write the transform.
        /// </summary>
        private void SetPositionFromString(string l_str)
        {
            if (m_positionStr == m_oldPositionStr || l_str == "")
                return;
            m_data.gameObject.transform.position = StringManager.ConvertToVector3(l_str);
            m_oldPositionStr = m_positionStr;
            m_positionStr = "";
        }

        private static readonly char[] m_vectorSeparator = new char[] { ',' };
        /// <summary>
        /// Strips parentheses and tabs, splits on commas and fills x, y, z, w in that order, each
        /// read with StringManager.ConvertToFloat. Components that are not present keep the
        /// identity values 0, 0, 0, 1: "(0,0.7071,0,0.7071)" gives y and w 0.7071, while "(1,2)"
        /// gives x 1, y 2, z 0, w 1. The result is used as read, without normalizing.
        /// </summary>
        public static Quaternion ConvertToQuaternion(string str)
        {
            Quaternion result = Quaternion.identity;
            str = str.Replace("(", "");
            str = str.Replace(")", "");
            str = str.Replace("\t", "");
            string[] s = str.Split(m_vectorSeparator);
            if (s.Length > 0)
                result.x = StringManager.ConvertToFloat(s[0]);
            if (s.Length > 1)
                result.y = StringManager.ConvertToFloat(s[1]);
            if (s.Length > 2)
                result.z = StringManager.ConvertToFloat(s[2]);
            if (s.Length > 3)
                result.w = StringManager.ConvertToFloat(s[3]);
            return result;
        }
        private void SetRotationFromString(string l_str)
        {
            if (m_rotationStr == m_oldRotationStr || l_str == "")
                return;
            m_data.gameObject.transform.rotation = ConvertToQuaternion(l_str);
            m_oldRotationStr = m_rotationStr;
            m_rotationStr = "";
        }
        /// <summary>
        /// Same skip-and-clear pattern, driving SetActive with the flag parsed by
        /// StringManager.ConvertToBool.
        /// </summary>
        private void SetStateFromString(string l_str)
        {
            if (m_stateStr == m_oldStateStr || l_str == "")
                return;
            m_data.gameObject.SetActive(StringManager.ConvertToBool(l_str));
            m_oldStateStr = m_stateStr;
            m_stateStr = "";
        }

        /// <summary>
        /// For an axis whose local scale is nonzero and whose recorded value is nonzero, the
        /// coefficient is recorded world scale divided by current world scale, and the new local
        /// scale is local times coefficient. Example: local 2, world 4, recorded 6 gives
        /// coefficient 1.5 and local 3, so with the parent unchanged the world scale becomes 6. A
        /// recorded 0 sets that axis to 0 and keeps the old coefficient.
        /// </summary>
        private void SetScaleFromString(string l_str)
        {
            if (m_scaleStr == m_oldScaleStr || l_str == "")
                return;
            Vector3 readValue = StringManager.ConvertToVector3(l_str);
            Vector3 currentValue = m_data.gameObject.transform.lossyScale;
            float xValue;
            if (m_data.gameObject.transform.localScale.x != 0)
            {
                if (readValue.x != 0)
                    m_scaleCoeffX = readValue.x / currentValue.x;
                xValue = readValue.x != 0 ? m_data.gameObject.transform.localScale.x * m_scaleCoeffX : 0f;
            }
            else
            {
                // A zero local axis has zero world scale, so no ratio can be taken and the stored
                // coefficient is used instead: recorded 6 with coefficient 1.5 gives 4, and with
                // the initial 1 it gives the recorded value itself.
                xValue = readValue.x / m_scaleCoeffX;
            }
            float yValue;
            if (m_data.gameObject.transform.localScale.y != 0)
            {
                if (readValue.y != 0)
                    m_scaleCoeffY = readValue.y / currentValue.y;
                yValue = readValue.y != 0 ? m_data.gameObject.transform.localScale.y * m_scaleCoeffY : 0f;
            }
            else
            {
                yValue = readValue.y / m_scaleCoeffY;
            }
            float zValue;

            if (m_data.gameObject.transform.localScale.z != 0)
            {
                if (readValue.z != 0)
                    m_scaleCoeffZ = readValue.z / currentValue.z;
                zValue = readValue.z != 0 ? m_data.gameObject.transform.localScale.z * m_scaleCoeffZ : 0f;
            }
            else
            {
                zValue = readValue.z / m_scaleCoeffZ;
            }
            // Only localScale is written; the world scale then follows from it and the parents.
            m_data.gameObject.transform.localScale = new Vector3(xValue, yValue, zValue);

            m_oldScaleStr = m_scaleStr;
            m_scaleStr = "";
        }
        #endregion
    }
}
