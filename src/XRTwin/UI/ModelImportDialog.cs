/*
 * Dialog content for a model import, bound to a ModelImporter's ModelExchangeSettings. InitDialog
 * shows OK and Cancel, and Init must then be called with the importer. Init fills the controls
 * from the current settings and connects each control to a setter that writes back into the same
 * settings object. File formats on the mesh-only list hide the quality dropdown and the poly
 * option. Because NeedValidation is true, Init ends by validating the content.
 */
using Battlehub.RTEditor;
using Battlehub.Utils;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI
{
    public class ModelImportDialog : GARTATRO.RuntimeEditor.DialogContent
    {
        [SerializeField] private TextMeshProUGUI m_fileName;
        [SerializeField] private GameObject m_qualityDropDownRoot;
        [SerializeField] private TMP_Dropdown m_qualityDropdown;
        [SerializeField] private GARTATRO.RuntimeEditor.FloatEditor m_scaleFactorInput;
        [SerializeField] private Toggle m_zUpToggle;
        [SerializeField] private Toggle m_yUpToggle;
        [SerializeField] private Toggle m_mergeTriangleSets;
        [SerializeField] private GameObject m_usePoly;
        [SerializeField] private Toggle m_usePolyRepresentation;
        [SerializeField] private GameObject m_useAltImporter;
        [SerializeField] private Toggle m_useAlternativeImporter;
        private ModelImporter m_modelImporter;
        /// <summary>
        /// Extensions treated as mesh-only; a file on this list gets no quality or poly controls.
        /// </summary>
        private string[] m_meshOnlyFormats;

        protected override void InitDialog()
        {
            m_parent.IsOkVisible = true;
            m_parent.OkText = "Add to scene";
            m_parent.IsCancelVisible = true;
        }

        protected override bool NeedValidation => true;

        public void Init(ModelImporter p_modelImporter)
        {
            m_modelImporter = p_modelImporter;

            m_meshOnlyFormats = new string[]
            {
                ".3dxml",
                ".3ds",
                ".3mf",
                ".x3d",
                ".fbx",
                ".glTF",
                ".obj",
                ".prc",
                ".stl",
                ".u3d",
                ".dae",
                ".pdf",
                ".wrl",
                ".xml",
                ".ply",
                ".glb"
            };
            // Compared ignoring case, so ".GLTF" or ".gltf" also match ".glTF".
            bool l_isMeshOnlyFormat = m_meshOnlyFormats.Contains(p_modelImporter.FileExtention, StringComparer.OrdinalIgnoreCase);
      
        
            // Shown or hidden by the importer's own flag, whatever the file format.
            m_useAltImporter.gameObject.SetActive(m_modelImporter.CanUseAlternativeImporter);

            if (l_isMeshOnlyFormat)
            {
                m_qualityDropDownRoot.SetActive(false);
                m_usePoly.SetActive(false);
            }
            else
            {
                m_qualityDropDownRoot.SetActive(true);

                m_qualityDropdown.ClearOptions();
                m_qualityDropdown.AddOptions(m_modelImporter.GetMeshQualityList().ToList());
                // Set before the listener is added, so this initial value is not written back
                // through SetQuality.
                m_qualityDropdown.value = m_modelImporter.GetMeshQuality();
                m_qualityDropdown.onValueChanged.AddListener(SetQuality);

                m_usePoly.SetActive(true);
                // Set before the listener is added, so showing the stored value does not call
                // SetPoly.
                m_usePolyRepresentation.isOn = m_modelImporter.ModelExchangeSettings.UsePolyRepresentation;
                m_usePolyRepresentation.onValueChanged.AddListener(SetPoly);
            }

            // SetIsOnWithoutNotify keeps this initial sync from firing the listener.
            m_mergeTriangleSets.SetIsOnWithoutNotify(m_modelImporter.ModelExchangeSettings.MergeTriangleSets);
            m_mergeTriangleSets.onValueChanged.AddListener(SetMergeTriangleSets);

            m_zUpToggle.SetIsOnWithoutNotify(m_modelImporter.ModelExchangeSettings.IsZUp);
            // The Y-up toggle is set to the inverse of Z-up; only the Z-up toggle writes back,
            // through SetZUp.
            m_yUpToggle.SetIsOnWithoutNotify(!m_modelImporter.ModelExchangeSettings.IsZUp);

            m_zUpToggle.onValueChanged.AddListener(SetZUp);

            m_useAlternativeImporter.SetIsOnWithoutNotify(m_modelImporter.ModelExchangeSettings.UseAlternativeLoader);
            m_useAlternativeImporter.onValueChanged.AddListener(SetUseAlternatifLoader);

            m_fileName.text = Path.GetFileName(m_modelImporter.FileFullName);

            // The float editor is bound by member to ScaleFactor on the settings object, so it
            // edits the value directly.
            m_scaleFactorInput.Init(m_modelImporter.ModelExchangeSettings,
                    Strong.MemberInfo((ModelExchangeSettings p_x) => p_x.ScaleFactor));

            // Runs after every control is filled, so validation sees the settings as shown.
            ValidateContent();
        }

        public void SetQuality(int p_value)
        {
            m_modelImporter.ModelExchangeSettings.Quality = p_value;
        }

        /// <summary>
        /// A value that fails to parse, such as empty text, sets the scale to 1.
        /// </summary>
        public void SetScaleFactor(string p_text)
        {
            try
            {
                m_modelImporter.ModelExchangeSettings.ScaleFactor = float.Parse(p_text, CultureInfo.InvariantCulture);
            }
            catch (Exception) 
            {
                m_modelImporter.ModelExchangeSettings.ScaleFactor = 1;
            }
        }

        public void SetUseAlternatifLoader(bool p_value)
        {
            m_modelImporter.ModelExchangeSettings.UseAlternativeLoader = p_value;
        }

        public void SetZUp(bool p_value)
        {
            m_modelImporter.ModelExchangeSettings.IsZUp = p_value;
        }

        public void SetMergeTriangleSets(bool p_value)
        {
            m_modelImporter.ModelExchangeSettings.MergeTriangleSets = p_value;
        }
        public void SetPoly(bool p_value)
        {
            m_modelImporter.ModelExchangeSettings.UsePolyRepresentation = p_value;
        }
    }
}
