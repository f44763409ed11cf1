/*
 * Holds the settings for filling a spreadsheet report template, as a Unity asset created from the
 * XRTwin/ReportTemplate entry of the Create menu. It stores the template's folder and file name
 * and three sheet indices. It also stores two-integer positions for each field under the sheet 0
 * and sheet 1 headers. Under sheet 2 it keeps single integers plus short-valued widths and a
 * height. The class has no behaviour, and every value comes from the asset as edited in the
 * Inspector.
 */
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// order = 1 sets the entry's sort position in the Create menu.
    /// </summary>
    [CreateAssetMenu(fileName = "ReportTemplate", menuName = "XRTwin/ReportTemplate", order = 1)]
    public class ReportTemplate : ScriptableObject
    {
        /// <summary>
        /// These defaults apply only to newly created assets; values saved in an existing asset
        /// override them.
        /// </summary>
        [SerializeField] public string m_templateFolder = "Template";
        [SerializeField] public string m_templateName = "Hazard table.xlsx";

        /// <summary>
        /// Unity serializes public fields with or without SerializeField, so these three sheet
        /// indices are editable in the asset as well.
        /// </summary>
        public int m_sessionSheet;
        public int m_hazardTableSheet;
        public int m_priorityListSheet;

        /// <summary>
        /// Header only labels the group in the Inspector; it does not tie these positions to any
        /// sheet index.
        /// </summary>
        [Header("Sheet 0")]
        [SerializeField] public Vector2Int m_sessionName;
        [SerializeField] public Vector2Int m_date;
        [SerializeField] public Vector2Int m_autor;
        [SerializeField] public Vector2Int m_site;
        [SerializeField] public Vector2Int m_workstation;
        [SerializeField] public Vector2Int m_description;

        [Header("Sheet 1")]
        [SerializeField] public Vector2Int m_keyIDHazardTableSheet;
        [SerializeField] public Vector2Int m_title;
        [SerializeField] public Vector2Int m_location;
        [SerializeField] public Vector2Int m_impactofHazard;
        [SerializeField] public Vector2Int m_activityName;
        [SerializeField] public Vector2Int m_TypeOfHazard;

        /// <summary>
        /// The Pre and Post groups mirror each other field for field, seven values each.
        /// </summary>
        [SerializeField] public Vector2Int m_descriptionPreMeasures;
        [SerializeField] public Vector2Int m_likelihoodOccurrencePreMeasures;
        [SerializeField] public Vector2Int m_frequencyExposurePreMeasures;
        [SerializeField] public Vector2Int m_degreeOfPossibleHarmPreMeasures;
        [SerializeField] public Vector2Int m_numberPersonsRiskPreMeasures;
        [SerializeField] public Vector2Int m_hazardRatingNumberHazardPreMeasures;
        [SerializeField] public Vector2Int m_riskLevelHazardPreMeasures;

        [SerializeField] public Vector2Int m_descriptionPostMeasures;
        [SerializeField] public Vector2Int m_likelihoodOccurrencePostMeasures;
        [SerializeField] public Vector2Int m_frequencyExposurePostMeasures;
        [SerializeField] public Vector2Int m_degreeOfPossibleHarmPostMeasures;
        [SerializeField] public Vector2Int m_numberPersonsRiskPostMeasures;
        [SerializeField] public Vector2Int m_hazardRatingNumberHazardPostMeasures;
        [SerializeField] public Vector2Int m_riskLevelHazardPostMeasures;

        [SerializeField] public Vector2Int m_positionStart;
        [SerializeField] public Vector2Int m_positionFinish;

        [Header("Sheet 2")]
        [SerializeField] public int m_colPriority;
        [SerializeField] public int m_keydIDPriorityListSheet;
        [SerializeField] public int m_descriptionPriorityListSheet;
        [SerializeField] public int m_hazardRatingPriorityListSheet;
        [SerializeField] public int m_riskLevelPriorityListSheet;

        /// <summary>
        /// Declared short rather than int, so values outside -32768 to 32767 cannot be stored.
        /// </summary>
        [SerializeField] public short m_widthPriority;
        [SerializeField] public short m_widthId;
        [SerializeField] public short m_widthDescription;
        [SerializeField] public short m_widthHrn;
        [SerializeField] public short m_widthRiskLevel;
        [SerializeField] public short m_height;
    }
}
