/*
 * Inspector panel for the appearance of one or more selected point clouds: splat shape, automatic
 * sizing, splat size, colour source and gradient. Activation collects each entity's appearance
 * handler and binds the property editors to all of them. The first handler serves as the reference
 * value the panel displays. OnAppearanceChanged decides which size rows are visible, and
 * UpdateColorUI decides whether the gradient row is visible. Both treat a single selection
 * differently from a multi-selection with mixed values, and both rerun when the point cloud
 * manager reports updated entity data. The gradient button opens a picker dialog whose edits are
 * applied to every selected handler.
 */
using UnityEngine;
using Battlehub.RTEditor;
using XRTwin.Data;
using System.Linq;
using GARTATRO.RuntimeEditor;
using Battlehub.RTCommon;
using Battlehub.Utils;
using System.Collections.Generic;
using UnityEngine.UI;

namespace XRTwin
{
    public class PointCloudAppearanceComponent : XRTwin.UI.Inspector.InspectorEditor
    {
        [SerializeField] private XRApplication m_application;

        [SerializeField] private Battlehub.RTEditor.EnumEditor m_shapeEditor;

        [SerializeField] private GARTATRO.RuntimeEditor.BoolEditor m_automaticSizeEditor;

        [SerializeField] private GARTATRO.RuntimeEditor.FloatEditor m_splatSize;

        [SerializeField] private Battlehub.RTEditor.EnumEditor m_colorSourceEditor;

        [SerializeField] private GameObject m_automaticSize;
        [SerializeField] private GameObject m_splatSizeGb;
        [SerializeField] private GameObject m_colorType;

        [SerializeField] private RawImage m_gradientImage;
        [SerializeField] private Button m_activateGradient;
        [SerializeField] private Gradient m_defaultGradient;
        [SerializeField] private Gradient m_mixedGradient;


        [SerializeField] private Button m_openContextMenu;
        [SerializeField] private ComponentBehaviour m_componentBehaviour;
        /// <summary>
        /// Resolved on each activation and used only to create the nested colour dialog.
        /// </summary>
        private MainWindow m_editor = null;
        /// <summary>
        /// True when the selected handlers' gradients differ. UpdateColorUI sets it and
        /// OpenColorGradient reads it to offer the mixed placeholder gradient.
        /// </summary>
        private bool m_mixedGradientValue = false;
        private const string GRADIENT_COLOR_CMD = "gradientcolor";

        private PCAppearanceHandler[] m_pointCloudEntities;
        /// <summary>
        /// The first handler, used as the displayed value whenever the selection is not mixed.
        /// </summary>
        private PCAppearanceHandler m_pcAppearanceHandler;

        private Entity[] m_targets;
        private const string CMD = "selectcolor";

        protected override void OnActivation(System.Collections.Generic.IEnumerable<SceneEntity> p_entities,
            int p_index)
        {
            m_editor = IOC.Resolve<MainWindow>();
            // Subscribed before the empty check, so it happens even when there are no targets.
            // OnDestroy removes it.
            m_application.DataModel.Managers.PointClouds.EntitiesDataUpdated += OnAppearancePasted;
            m_targets = p_entities as XRTwin.Data.Entity[] ?? p_entities.ToArray();

            if (m_targets.Length == 0)
                return;

            // Every target must be a PointCloudEntity; otherwise Cast throws when ToArray
            // enumerates it.
            PointCloudEntity[] targetsAsPointClouds = m_targets.Cast<PointCloudEntity>().ToArray();

            m_pointCloudEntities =
                targetsAsPointClouds.Select(p_pointCloud => p_pointCloud.PCAppearanceHandler).ToArray();

            m_pcAppearanceHandler = m_pointCloudEntities.First();

            // The shape and automatic-size editors are given OnAppearanceChanged, and the
            // colour-source editor is given UpdateColorUI. The splat size editor gets no such
            // method.
            m_shapeEditor.Init(m_pointCloudEntities, m_pointCloudEntities,
                Strong.MemberInfo((PCAppearanceHandler p_x) => p_x.Shape), null, string.Empty, null, null, OnAppearanceChanged);

            m_automaticSizeEditor.Init(m_pointCloudEntities, m_pointCloudEntities,
                Strong.MemberInfo((PCAppearanceHandler p_x) => p_x.IsAutomaticSize), null, "Automatic size", null, null, OnAppearanceChanged);

            m_splatSize.Init(m_pointCloudEntities, Strong.MemberInfo((PCAppearanceHandler p_x) => p_x.SplatSize));

            m_colorSourceEditor.Init(m_pointCloudEntities, m_pointCloudEntities,
                Strong.MemberInfo((PCAppearanceHandler p_x) => p_x.Colors), null, string.Empty, null, null, UpdateColorUI);

            // Brings row visibility and the gradient preview in line with the newly bound
            // handlers.
            OnAppearanceChanged();
            UpdateColorUI();

            new ComponentOption(m_application, Feature.APPEARANCE, m_openContextMenu);
            m_componentBehaviour.SetMode(true);
        }

        private void Start()
        {
            m_activateGradient.onClick.AddListener(OpenColorGradient);
        }

        protected override void OnDeactivation()
        {
            // Uses the same mode call as a restricted state in OnRestrictionChanged.
            m_componentBehaviour.SetMode(false, GARTATRO.RuntimeEditor.Theme.Light);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, GARTATRO.RuntimeEditor.Theme.Light);
            }
            else
            {
                m_componentBehaviour.SetMode(true);
            }
        }

        private void OnDestroy()
        {
            m_application.DataModel.Managers.PointClouds.EntitiesDataUpdated -= OnAppearancePasted;
            m_activateGradient.onClick.RemoveAllListeners();
        }

        private void OnAppearancePasted(SceneEntity p_entity)
        {
            OnAppearanceChanged();
            UpdateColorUI();
        }

        private void OpenColorGradient()
        {
            var pickerWindow = m_application.WindowManager.CreateDialogWindow(GRADIENT_COLOR_CMD);
            pickerWindow.HeaderText = "Gradient Color";
            var picker = pickerWindow.GetDialogContent<GradientPicker>().FirstOrDefault();
            // With a single entity, the picker starts with the handler's gradient, or with the
            // default gradient if it equals a newly constructed Gradient. With several entities
            // and differing gradients it starts with the mixed placeholder; otherwise the first
            // handler's gradient is used, following the same default rule.
            picker.Init(
                m_application.DataModel.Selection.Entities.Count() == 1
                    ? m_pcAppearanceHandler.Gradient.Equals(new Gradient())
                        ? m_defaultGradient
                        : m_pcAppearanceHandler.Gradient
                    : m_mixedGradientValue
                        ? m_mixedGradient
                        : m_pcAppearanceHandler.Gradient.Equals(new Gradient())
                            ? m_defaultGradient
                            : m_pcAppearanceHandler.Gradient, false);
            // Both picker events write the gradient to every selected handler.
            picker.CurrentGradientChanged += OnCurrentGradientChanged;
            picker.GradientChanged += OnGradientChanged;
            // The picker's colour editor opens its own dialog through CreateSelectColorDialog.
            picker.ColorEditor.Dialog = CreateSelectColorDialog;
        }

        private Dialog CreateSelectColorDialog(out IColorDialog p_content)
        {
            var dialog = m_editor.CreateDialogWindow(CMD);
            dialog.HeaderText = "Select Color";
            p_content = dialog.Content.GetComponentInChildren<IColorDialog>();
            return dialog;
        }

        private void OnAppearanceChanged()
        {
            // Single selection: POINT shape hides both size rows; automatic size shows only the
            // toggle; otherwise both rows are shown.
            if (m_application.DataModel.Selection.Entities.Count() == 1)
            {
                if (m_pcAppearanceHandler.Shape == PCAppearanceHandler.Appearance.POINT)
                {
                    m_automaticSize.SetActive(false);
                    m_splatSizeGb.SetActive(false);
                }
                else if (m_pcAppearanceHandler.IsAutomaticSize)
                {
                    m_automaticSize.SetActive(true);
                    m_splatSizeGb.SetActive(false);
                }
                else
                {
                    m_automaticSize.SetActive(true);
                    m_splatSizeGb.SetActive(true);
                }
            }
            else if (m_shapeEditor.HasMixedValues())
            {
                m_automaticSize.SetActive(false);
                m_splatSizeGb.SetActive(false);
            }
            else if (m_pcAppearanceHandler.Shape == PCAppearanceHandler.Appearance.POINT)
            {
                m_automaticSize.SetActive(false);
                m_splatSizeGb.SetActive(false);
            }
            else if (m_automaticSizeEditor.HasMixedValues())
            {
                m_automaticSize.SetActive(false);
                m_splatSizeGb.SetActive(false);
            }
            else
            {
                m_automaticSize.SetActive(true);
                m_splatSizeGb.SetActive(!m_pcAppearanceHandler.IsAutomaticSize);
            }
            
            RectTransform rectTransform = transform.GetComponent<RectTransform>();
            // Forces an immediate layout pass so the panel's size follows the rows that were just
            // toggled.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }

        private void UpdateColorUI()
        {
            if (m_application.DataModel.Selection.Entities.Count() == 1)
            {
                m_colorType.SetActive(m_pcAppearanceHandler.Colors == PCAppearanceHandler.ColorType.GRADIENT);

                if (m_pcAppearanceHandler.Colors == PCAppearanceHandler.ColorType.GRADIENT)
                {
                    // This writes the default gradient into the handler's data, not only into the
                    // preview.
                    if (m_pcAppearanceHandler.Gradient.Equals(new Gradient()))
                    {
                        m_pcAppearanceHandler.Gradient = m_defaultGradient;
                        m_gradientImage.texture = m_pcAppearanceHandler.GradientTx;
                    }
                    else
                    {
                        m_gradientImage.texture = m_pcAppearanceHandler.GradientTx;
                    }
                }
            }
            else
            {
                if (m_colorSourceEditor.HasMixedValues())
                {
                    m_colorType.SetActive(false);
                }
                else
                {
                    if (m_pcAppearanceHandler.Colors == PCAppearanceHandler.ColorType.ORIGINAL)
                    {
                        m_colorType.SetActive(false);
                        // Returns before m_mixedGradientValue is recomputed, so it keeps its
                        // previous value.
                        return;
                    }
                    m_colorType.SetActive(true);
                    // Example: three clouds where only the third has a different gradient give
                    // true, and the preview shows a texture built from the mixed placeholder.
                    m_mixedGradientValue = ! m_pointCloudEntities.All(p_p => p_p.Gradient.Equals(m_pcAppearanceHandler.Gradient));
                    m_gradientImage.texture = m_mixedGradientValue ? GradientPicker.CalculateTexture(m_mixedGradient) : m_pcAppearanceHandler.GradientTx;
                }
            }
        }

        private void OnCurrentGradientChanged(Texture2D p_texture, Gradient p_gradient)
        {
            foreach (var pointCloud in m_pointCloudEntities)
            {
                pointCloud.Gradient = p_gradient;
            }
            // The preview always shows the first handler's texture, which now carries the new
            // gradient like every other handler.
            m_gradientImage.texture = m_pcAppearanceHandler.GradientTx;
        }

        private void OnGradientChanged(Texture2D p_texture, Gradient p_gradient)
        {
            foreach (var pointCloud in m_pointCloudEntities)
            {
                pointCloud.Gradient = p_gradient;
            }
            m_gradientImage.texture = m_pcAppearanceHandler.GradientTx;
        }
    }
}
