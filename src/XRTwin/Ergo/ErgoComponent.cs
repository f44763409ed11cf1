/*
 * Shows live ergonomic posture scores in an inspector panel and lets the user set the weight
 * carried in each hand. Start fetches a shared score source, a colour table and a set of generic
 * cotation objects from the PlayerController; Update reads from these, so Start must run first.
 * Each frame, Update colours either the avatar images or the detail indicators, depending on the
 * details toggle, and then refreshes the left and right final scores. Each final score is shown as
 * a number, as a label from the configured ranges, and as a bar of coloured images. Edited weights
 * are parsed and pushed to every generic cotation object.
 */
using Interact.HumanSystem;
using GARTATRO.RuntimeEditor;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Ergo;

namespace XRTwin.Ergo
{
    public class ErgoComponent: UI.Inspector.InspectorEditor
    {
        /// <summary>
        /// Range with both bounds inclusive: with start 3 and end 4, IsInRange is true for 3 and 4
        /// and false for 2 and 5.
        /// </summary>
        [System.Serializable]
        private struct RangeInt
        {
            [SerializeField]
            private int m_start;
            [SerializeField]
            private int m_end;

            public bool IsInRange(int p_value) => p_value >= m_start && p_value <= m_end;
        }

        /// <summary>
        /// Bar length limit. A final score up to this value fills that many bar images, so each bar
        /// array needs at least MAX_SCORE entries. A higher score colours the whole bar.
        /// </summary>
        const int MAX_SCORE = 7;

        /// <summary>
        /// Maps a range of final scores to a display label.
        /// </summary>
        [System.Serializable]
        private struct Score
        {
            [SerializeField]
            public RangeInt score;
            [SerializeField]
            public string label;
        }

        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private Image[] m_cotationScoreImages;
        [SerializeField]
        private Image[] m_rightFinalScoreImages;
        [SerializeField]
        private TextMeshProUGUI m_rightFinalScoreText;
        [SerializeField]
        private Image m_RightFinalScoreImage;
        [SerializeField]
        private TextMeshProUGUI m_rightFinalScoreLabel;
        [SerializeField]
        private Image m_leftFinalScoreImage;
        [SerializeField]
        private TextMeshProUGUI m_leftFinalScoreLabel;
        [SerializeField]
        private Image[] m_leftFinalScoreImages;
        [SerializeField]
        private TextMeshProUGUI m_leftFinalScoreText;
        [SerializeField]
        private TMP_InputField m_rightWeight;
        [SerializeField]
        private TMP_InputField m_leftWeight;
        /// <summary>
        /// Searched in order, and the first entry whose range contains the score supplies the
        /// label. If no range matches, FirstOrDefault returns a default Score, whose label is null.
        /// </summary>
        [SerializeField]
        private Score[] m_score;
        [SerializeField]
        private Toggle m_showDetails;
        [SerializeField]
        private TextMeshProUGUI m_showDetailsText;
        //Avatar
        [SerializeField]
        private GameObject m_avatar;
        [SerializeField]
        private GameObject m_indicators;

        [SerializeField]
        private Indicator m_rightLowerArm;
        [SerializeField]
        private Indicator m_leftLowerArm;
        [SerializeField]
        private Indicator m_rightUpperArm;
        [SerializeField]
        private Indicator m_leftUpperArm;
        [SerializeField]
        private Indicator m_rightWristPosition;
        [SerializeField]
        private Indicator m_leftWristPosition;
        [SerializeField]
        private Indicator m_rightWristTwist;
        [SerializeField]
        private Indicator m_leftWristTwist;
        [SerializeField]
        private Indicator m_neck;
        [SerializeField]
        private Indicator m_truck;
        [SerializeField]
        private Indicator m_leg;

        /// <summary>
        /// Colour every bar image is reset to before the filled part is recoloured.
        /// </summary>
        [SerializeField]
        private Color m_defaultColor;

        /// <summary>
        /// Chooses the Update branch: false colours the avatar images, true colours the detail
        /// indicators. Only ShowDetails sets it after Start.
        /// </summary>
        bool m_updateDetails;
        PlayerController m_playerController;
        /// <summary>
        /// Together with the next two fields, filled by GetXdeCotation in Start and read on every
        /// frame.
        /// </summary>
        XdePostureCotation m_cotationPosture;
        XdePostureCotationViewer m_postureCotationViewer;
        XdeGenericPostureCotation[]m_genericPostureCotation;

        Data.UserHandler m_userHandler;

        private int m_rightFinalScore;
        private int m_leftFinalScore;

        /// <summary>
        /// Reuses the input array when it is already a SceneEntity[]. Cast throws
        /// InvalidCastException if any entity is not a PlayerEntity. The handler comes from the
        /// first entity, and an empty selection leaves m_userHandler unchanged.
        /// </summary>
        protected override void OnActivation(IEnumerable<Data.SceneEntity> p_entities, int p_index = 0)
        {
            Data.Entity[] sceneEntities = (p_entities as Data.SceneEntity[]) ?? p_entities.ToArray();
            m_playerController = Battlehub.RTCommon.IOC.Resolve<PlayerController>();

            if (sceneEntities.Length > 0)
            {
                Data.PlayerEntity[] rigidBodyEntities = sceneEntities.Cast<Data.PlayerEntity>().ToArray();
                m_userHandler = rigidBodyEntities.Select(p_rigidBodyEntity => p_rigidBodyEntity.UserHandler).FirstOrDefault();
            }
        }

        protected override void OnDeactivation() { }
        
        void Start()
        {
            m_playerController = Battlehub.RTCommon.IOC.Resolve<PlayerController>();
            m_playerController.GetXdeCotation(out m_cotationPosture, out m_postureCotationViewer, out m_genericPostureCotation);

            new InputFieldConvertDecimalSeparator(m_rightWeight);
            new InputFieldConvertDecimalSeparator(m_leftWeight);

            // Shown in the current culture's number format, which matches the current-culture
            // parse done by float.TryParse in the weight handlers.
            m_rightWeight.text = m_cotationPosture.RightObjectWeight.ToString(CultureInfo.CurrentCulture.NumberFormat);
            m_leftWeight.text = m_cotationPosture.LeftObjectWeight.ToString(CultureInfo.CurrentCulture.NumberFormat);
            
            // onEndEdit fires only when editing finishes, so a weight is applied once per edit and
            // not on every keystroke.
            m_rightWeight.onEndEdit.AddListener(OnSetRightObjectWeight);
            m_leftWeight.onEndEdit.AddListener(OnSetLeftObjectWeight);
            m_showDetails.onValueChanged.AddListener(ShowDetails);
            m_updateDetails=false;
        }
        void OnDestroy()
        {
            m_rightWeight.onEndEdit.RemoveAllListeners();
            m_leftWeight.onEndEdit.RemoveAllListeners();
        }
        /// <summary>
        /// Only one of the two part views is refreshed per frame, but the final scores are
        /// refreshed on every frame.
        /// </summary>
        void Update()
        {
            if(!m_updateDetails)
                UpdateAvartUI();
            else
             RefreshDetailsCotation();
            RefreshGlobalCotation();
        }
        /// <summary>
        /// The left final score is read from index 24 and the right from index 23. Example: a score
        /// of 5 resets the bar, then colours the first five images with scoreColors[5]. A score of
        /// 9 exceeds MAX_SCORE, so every image takes scoreColors[9].
        /// </summary>
        private void RefreshGlobalCotation()
        {
            m_leftFinalScore = (int)m_cotationPosture.scores[24];
            m_leftFinalScoreText.text = m_leftFinalScore.ToString(CultureInfo.InvariantCulture);
            m_leftFinalScoreLabel.text = m_score.FirstOrDefault(p_data => p_data.score.IsInRange(m_leftFinalScore)).label;
            // The reset comes first so that a lower score clears images filled by a higher score
            // on an earlier frame.
            foreach (var image in m_leftFinalScoreImages)
                image.color = m_defaultColor;
            if (m_leftFinalScore > MAX_SCORE)
                foreach (var image in m_leftFinalScoreImages)
                    image.color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[24]];
            else
                for (int i = 0; i < m_leftFinalScore; i++)
                    m_leftFinalScoreImages[i].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[24]];
            
            // The single summary image always takes the score colour, whatever the bar length.
            m_leftFinalScoreImage.color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[24]];



            // Same steps as the left side, using index 23.
            m_rightFinalScore = (int)m_cotationPosture.scores[23];
            m_rightFinalScoreText.text = m_rightFinalScore.ToString(CultureInfo.InvariantCulture);
            m_rightFinalScoreLabel.text = m_score.FirstOrDefault(p_data => p_data.score.IsInRange(m_rightFinalScore)).label;
            foreach (var image in m_rightFinalScoreImages)
                image.color = m_defaultColor;
            if (m_rightFinalScore > MAX_SCORE)
                foreach (var image in m_rightFinalScoreImages)
                    image.color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[23]];
            else
                for (int i = 0; i < m_rightFinalScore; i++)
                    m_rightFinalScoreImages[i].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[23]];
            m_RightFinalScoreImage.color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[23]];
        }

        /// <summary>
        /// Colours ten avatar images from score indices 0, 1, 2, 8, 9, 10, 16, 17 and 18, with
        /// images 8 and 9 both reading index 18. Wrist twist (3 and 11) appears only in the detail
        /// view.
        /// </summary>
        private void UpdateAvartUI()
        {
            m_cotationScoreImages[0].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[0]];
            m_cotationScoreImages[1].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[1]];
            m_cotationScoreImages[2].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[2]];
            m_cotationScoreImages[3].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[8]];
            m_cotationScoreImages[4].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[9]];
            m_cotationScoreImages[5].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[10]];
            m_cotationScoreImages[6].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[16]];
            m_cotationScoreImages[7].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[17]];
            m_cotationScoreImages[8].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[18]];
            m_cotationScoreImages[9].color = m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[18]];
        }

        /// <summary>
        /// Gives each indicator both the colour and the numeric score from the same index. The
        /// index for each body part is the same as in UpdateAvartUI, plus the twist indices 3 and
        /// 11.
        /// </summary>
        private void RefreshDetailsCotation()
        {
            m_rightLowerArm.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[1]],(int)m_cotationPosture.scores[1]);// right lower arm score
            m_leftLowerArm.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[9]],(int)m_cotationPosture.scores[9]);// left lower arm score
            m_rightUpperArm.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[0]],(int)m_cotationPosture.scores[0]);// right upper arm score
            m_leftUpperArm.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[8]],(int)m_cotationPosture.scores[8]);// left upper arm score
            m_rightWristPosition.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[2]],(int)m_cotationPosture.scores[2]);// right wrist pos score
            m_leftWristPosition.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[10]],(int)m_cotationPosture.scores[10]);// left wrist pos score
            m_rightWristTwist.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[3]],(int)m_cotationPosture.scores[3]);// right wrist twist score
            m_leftWristTwist.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[11]],(int)m_cotationPosture.scores[11]);// left wrist twist score
            m_neck.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[16]],(int)m_cotationPosture.scores[16]);// neck score
            m_truck.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[17]],(int)m_cotationPosture.scores[17]);// trunk score
            m_leg.SetColor(m_postureCotationViewer.scoreColors[(int)m_cotationPosture.scores[18]],(int)m_cotationPosture.scores[18]);// leg score
        }

        /// <summary>
        /// A failed parse is ignored, so the field keeps the typed text while the cotation objects
        /// keep their old weight. The weight is set on every generic cotation object, not on
        /// m_cotationPosture directly.
        /// </summary>
        private void OnSetRightObjectWeight(string p_value)
        {
            if (float.TryParse(p_value, out var weight))
                foreach (var data in m_genericPostureCotation)
                    data.SetRightObjectWeight(weight);
        }

        private void OnSetLeftObjectWeight(string p_value)
        {
            if (float.TryParse(p_value, out var weight))
                foreach (var data in m_genericPostureCotation)
                    data.SetLeftObjectWeight(weight);
        }
        /// <summary>
        /// Shows either the indicators or the avatar, never both, and switches which branch Update
        /// runs.
        /// </summary>
        void ShowDetails(bool p_enabled)
        {
            m_showDetailsText.text =p_enabled?"Hide details":"Show details";
            m_indicators.SetActive(p_enabled);
            m_avatar.SetActive(!p_enabled);
            m_updateDetails=p_enabled;
        }
    }
}
