/*
 * Inspector panel for the point cloud data of the selected entities. It shows the point count,
 * binds a range editor to each handler's point budget and offers centring the clouds on the
 * origin. UpdateUI sets the range editor's maximum and, for each handler, derives a ratio from its
 * budget and the points available, which it passes to UpdateminProjectedSize. UpdateUI runs on
 * activation, after range edits and whenever the point cloud manager reports updated data.
 * Restriction changes switch the theme and enable or disable the centre button.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using System.Linq;
using System;
using Battlehub.RTEditor;
using TMPro;
using UnityEngine;
using XRTwin.Data;
using Constants = XRTwin.UI.Constants;
using Battlehub.Utils;
using Battlehub.RTCommon;
using UnityEngine.UI;
using XRTwin.Pcl.UI;

namespace XRTwin
{
    public class PointCloudComponent : XRTwin.UI.Inspector.InspectorEditor
    {
        [SerializeField] private XRApplication m_application;

        [SerializeField] private TextMeshProUGUI m_numberPointField;

        [SerializeField] private GARTATRO.RuntimeEditor.RangeEditor m_rangeEditor;

        [SerializeField] private Button m_openContextMenu;

        [SerializeField] private XRButton m_centerOnOrigin;

        [SerializeField] private ComponentBehaviour m_componentBehaviour;

        private bool m_isAutomaticSize;

        private string m_pointBudget;

        private PointCloudHandler[] m_pointCloudHandlers;

        private PointCloudEntity[] m_entities;

        protected override void OnActivation(System.Collections.Generic.IEnumerable<SceneEntity> p_entities, int p_index)
        {
            m_application.DataModel.Managers.PointClouds.EntitiesDataUpdated += OnPointCloudPasted;

            // OfType silently drops entities that are not point clouds.
            m_entities = p_entities.OfType<PointCloudEntity>().ToArray();

            if (m_entities.Length == 0)
            {
                return;
            }

            m_pointCloudHandlers = m_entities.Select(p_pointCloudEntity => p_pointCloudEntity.PointCloudHandler)
                .ToArray();

            m_rangeEditor.Init(m_pointCloudHandlers, m_pointCloudHandlers,
                Strong.MemberInfo((PointCloudHandler p_x) => p_x.PointBudget), null, string.Empty, null, null, UpdateUI);

            if (m_pointCloudHandlers.Length == 1)
            {
                // A single cloud shows its count text, or an empty string when that text is null.
                // Several clouds show a dash.
                m_numberPointField.text = m_pointCloudHandlers[0].PointCount ?? "";
            }
            else
            {
                m_numberPointField.text = "-";
            }

            // Needs m_pointCloudHandlers to be set first. UpdateUI later overwrites the maximum it
            // sets.
            Init();

            new ComponentOption(m_application, Feature.POINTCLOUD, m_openContextMenu);
            m_componentBehaviour.SetMode(true);

            //Initial UI update to handle default point budget being different from the point cloud point count
            UpdateUI();
        }

        private void Start()
        {
            m_centerOnOrigin.onClick.AddListener(CenterOrigin);
            m_application.ApplyUiAppearance(transform);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, GARTATRO.RuntimeEditor.Theme.Light);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            // Restricted gives the Light theme and a non-interactive centre button; unrestricted
            // gives Dark.
            GARTATRO.RuntimeEditor.Theme theme = p_isRestricted ? GARTATRO.RuntimeEditor.Theme.Light : GARTATRO.RuntimeEditor.Theme.Dark;
            m_componentBehaviour.SetMode(!p_isRestricted, theme);
            m_centerOnOrigin.SetInteractable(!p_isRestricted);
        }

        private void OnPointCloudPasted(SceneEntity p_entity)
        {
            UpdateUI();
        }

        private void OnDestroy()
        {
            m_application.DataModel.Managers.PointClouds.EntitiesDataUpdated -= OnPointCloudPasted;
            m_centerOnOrigin.onClick.RemoveAllListeners();
        }

        private void CenterOrigin()
        {
            foreach (var pointcloud in m_pointCloudHandlers)
            {
                pointcloud.OctopclTreeServer.CenterOrigin();
                pointcloud.OctopclTreeServer.AlignFloor();
            }

            // Entities are refreshed in a second pass, after every server has been centred and
            // floor-aligned.
            foreach (var pointCloudEntity in m_entities)
            {
                pointCloudEntity.RefreshTransformHandler();
            }
        }

        private void Init()
        {
            // Only the first handler counts. Example: 2,000,000 points with a budget of 1,000,000
            // gives a maximum of 1,000,000.
            float maxValue =
                Math.Min(m_pointCloudHandlers.First().PointCountValue, (ulong)HardwareDependentPointBudget.Budget);

            m_rangeEditor.m_max = maxValue;
        }

        private void UpdateUI()
        {
            foreach (PointCloudHandler handler in m_pointCloudHandlers)
            {
                float value = Math.Min(handler.PointCountValue, (ulong)HardwareDependentPointBudget.Budget);

                if (m_application.DataModel.Selection.Entities.Count() == 1)
                {
                    value = Math.Min(handler.PointCountValue, (ulong)HardwareDependentPointBudget.Budget);

                    // float.Parse uses the current culture and throws on null or non-numeric count
                    // text.
                    m_rangeEditor.m_max = float.Parse(handler.PointCount);
                }
                else if (m_rangeEditor.HasMixedValues())
                {
                    // With mixed budgets, value becomes the smaller of the largest budget and the
                    // hardware budget. The maximum becomes the largest point count, so every
                    // handler gets the same values.
                    value = Math.Min(
                        (float)m_pointCloudHandlers.Max(p_p => p_p.PointBudget),
                        (float)HardwareDependentPointBudget.Budget);

                    m_rangeEditor.m_max =
                        m_pointCloudHandlers.Max(p_p => float.Parse(p_p.PointCount));
                }
                else
                {
                    m_rangeEditor.m_max = float.Parse(handler.PointCount);
                }

                // Example: budget 250,000 and value 1,000,000 give 1 − 0.25 = 0.75, which becomes
                // 75 + 1 = 76. A budget at or above value clamps to 0, giving 1. The result lies
                // between 1 and 101.
                float pointBudgetRatio = (float)(uint)(Mathf.Clamp(1 - handler.PointBudget / value, 0, 1) * 100) + 1;
                handler.UpdateminProjectedSize(pointBudgetRatio);
            }
        }
    }
}
