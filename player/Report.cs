// The reporting mode's risk report, as the scene file holds it: the ReportManager with its template's cells (the Excel
// template beside the program, Template/Hazard table.xlsx: the session sheet, the hazard table copied per activity, the
// priority list) and the popup it answers in, under the GUI canvas; the session's keys (KeysComponent with its session
// data) that the report is written from; the reporting window ("timeline", laid under the 3D view by the replay layout
// that the reporting mode applies) with its timeline (XRTimelineController), its play controls and its two buttons, whose
// persistent calls are "Add activity" (the timeline's CreateActivity, at the current sample) and "Export report"
// (ReportManager.CreateReport, handed the scene's KeysComponent). The timeline's art (meshes, materials) is blank. The
// launcher's replay list ("replay"): the ReplayDialog with its grid and the ReplayItem prefab, whose watch button runs
// "loadreplay" for its replay.
using System.Linq;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.UI;
using XRTwin;

namespace XRTwinPlayer
{
    static partial class Program
    {
        static ReportManager s_report;
        static KeysComponent s_keys;

        /// <summary>The template's cells in the Excel template's sheets (column x, row y) and its priority list's columns.</summary>
        internal static void ReportCells(ReportTemplate p_template)
        {
            p_template.m_sessionSheet = 0;
            p_template.m_hazardTableSheet = 1;
            p_template.m_priorityListSheet = 2;
            // the session sheet's values, beside their labels (column x, row y)
            p_template.m_sessionName = new Vector2Int(1, 0);
            p_template.m_date = new Vector2Int(1, 1);
            p_template.m_autor = new Vector2Int(1, 2);
            p_template.m_site = new Vector2Int(1, 3);
            p_template.m_workstation = new Vector2Int(1, 4);
            p_template.m_description = new Vector2Int(1, 5);
            // the hazard table: the activity's fields, then before (column 1) and after (column 2) the measures, then its picture
            p_template.m_keyIDHazardTableSheet = new Vector2Int(1, 0);
            p_template.m_title = new Vector2Int(1, 1);
            p_template.m_location = new Vector2Int(1, 2);
            p_template.m_impactofHazard = new Vector2Int(1, 3);
            p_template.m_activityName = new Vector2Int(1, 4);
            p_template.m_TypeOfHazard = new Vector2Int(1, 5);
            p_template.m_descriptionPreMeasures = new Vector2Int(1, 7);
            p_template.m_likelihoodOccurrencePreMeasures = new Vector2Int(1, 8);
            p_template.m_frequencyExposurePreMeasures = new Vector2Int(1, 9);
            p_template.m_degreeOfPossibleHarmPreMeasures = new Vector2Int(1, 10);
            p_template.m_numberPersonsRiskPreMeasures = new Vector2Int(1, 11);
            p_template.m_hazardRatingNumberHazardPreMeasures = new Vector2Int(1, 12);
            p_template.m_riskLevelHazardPreMeasures = new Vector2Int(1, 13);
            p_template.m_descriptionPostMeasures = new Vector2Int(2, 7);
            p_template.m_likelihoodOccurrencePostMeasures = new Vector2Int(2, 8);
            p_template.m_frequencyExposurePostMeasures = new Vector2Int(2, 9);
            p_template.m_degreeOfPossibleHarmPostMeasures = new Vector2Int(2, 10);
            p_template.m_numberPersonsRiskPostMeasures = new Vector2Int(2, 11);
            p_template.m_hazardRatingNumberHazardPostMeasures = new Vector2Int(2, 12);
            p_template.m_riskLevelHazardPostMeasures = new Vector2Int(2, 13);
            p_template.m_positionStart = new Vector2Int(1, 14);
            p_template.m_positionFinish = new Vector2Int(3, 30);
            // the priority list's columns, under its header row
            p_template.m_colPriority = 0;
            p_template.m_keydIDPriorityListSheet = 1;
            p_template.m_descriptionPriorityListSheet = 2;
            p_template.m_hazardRatingPriorityListSheet = 3;
            p_template.m_riskLevelPriorityListSheet = 4;
            p_template.m_widthPriority = 2560;
            p_template.m_widthId = 5120;
            p_template.m_widthDescription = 15360;
            p_template.m_widthHrn = 2560;
            p_template.m_widthRiskLevel = 5120;
            p_template.m_height = 600;
        }

        /// <summary>The report, its popup and the session's keys; the replay controller with the replay layout.</summary>
        static void Report()
        {
            ReportTemplate template = Scene.Asset<ReportTemplate>();
            ReportCells(template);

            // the popup (its title and message laid by Wire), put under the canvas tagged GUI when it shows
            Scene.Root("GUI").tag = "GUI";
            LSPopup popup = Scene.Add<LSPopup>(Scene.Prefab("LSPopup"));
            // its progress slider shows only while a report is exported
            popup.m_slider = Scene.Add<Slider>(Scene.Child(popup.gameObject, "slider"));
            popup.m_slider.gameObject.SetActive(false);
            // its buttons, labelled by the apply and cancel texts: apply runs the popup's event, cancel and close dismiss it
            popup.m_applyButton = Scene.Add<Button>(Scene.Child(popup.gameObject, "applyButton"));
            popup.m_applyText = Scene.Add<Text>(Scene.Child(popup.m_applyButton.gameObject, "applyText"));
            Call(popup.m_applyButton.onClick, popup.InvokeEvent);
            popup.m_cancelButton = Scene.Add<Button>(Scene.Child(popup.gameObject, "cancelButton"));
            popup.m_cancelText = Scene.Add<Text>(Scene.Child(popup.m_cancelButton.gameObject, "cancelText"));
            Call(popup.m_cancelButton.onClick, popup.Destroy);
            popup.m_close = Scene.Add<Button>(Scene.Child(popup.gameObject, "close"));
            Call(popup.m_close.onClick, popup.Destroy);
            s_report = Scene.Add<ReportManager>(Scene.Root("Report"));
            Scene.Set(s_report, "m_reportTemplate", template);
            Scene.Set(s_report, "m_lsPopup", popup);
            GameObject session = Scene.Root("Session");
            CustomSessionData data = Scene.Add<CustomSessionData>(session);
            data.m_lsPopup = popup;
            // the Studio's environments: none in this scene (the application's own switch the environment)
            Scene.Empty(data, "m_environmentManager");
            s_keys = Scene.Add<KeysComponent>(session);

            // the reporting mode's layout: the 3D view over the reporting window
            var layout = Scene.Asset<WindowLayout>();
            Scene.Set(layout, "m_root", new PersistentLayoutInfo { IsOn = true, TabGroup = new[]
                { new PersistentLayoutInfo { WindowType = "V", IsVertical = true, Ratio = 0.75f }, new PersistentLayoutInfo { WindowType = "T", Ratio = 0.25f } } });
            Scene.Set(Scene.Add<ReplayController>(Scene.Root("ReplayController")), "m_layout", layout);
        }

        /// <summary>The reporting window: the timeline of the replay, its play controls and its buttons.</summary>
        static GameObject Reporting()
        {
            GameObject content = Content<XRTimelineController>("timeline");
            XRTimelineController timeline = content.GetComponent<XRTimelineController>();
            // the timeline's scroll view, its whole length shown
            GameObject scroll = Scene.Child(content, "scrollRect");
            Scene.Add<RectTransform>(scroll);
            ScrollRect scrollRect = Scene.Add<ScrollRect>(scroll);
            scrollRect.viewport = Scene.Add<RectTransform>(Scene.Child(scroll, "viewport"));
            scrollRect.content = Scene.Add<RectTransform>(Scene.Child(scrollRect.viewport.gameObject, "content"));
            scrollRect.horizontalScrollbar = Scene.Add<Scrollbar>(Scene.Child(scroll, "horizontalScrollbar"));
            scrollRect.horizontalScrollbar.size = 1f;
            scrollRect.verticalScrollbar = Scene.Add<Scrollbar>(Scene.Child(scroll, "verticalScrollbar"));
            scrollRect.verticalScrollbar.size = 1f;
            Scene.Set(timeline, "m_scrollRect", scrollRect);
            Scene.Set(timeline, "m_ruler", Scene.Add<XRTimelineRuler>(Scene.Child(content, "ruler")));
            Scene.Set(timeline, "m_trackHeight", 26u);
            // the ruler's scales, the shortest first
            Scene.Set(timeline, "m_scales", new[] { (TimelineScale.Unit.SECOND, 1f), (TimelineScale.Unit.SECOND, 5f), (TimelineScale.Unit.SECOND, 10f), (TimelineScale.Unit.SECOND, 30f),
                (TimelineScale.Unit.MINUTE, 1f), (TimelineScale.Unit.MINUTE, 5f), (TimelineScale.Unit.MINUTE, 15f), (TimelineScale.Unit.HOUR, 1f) }
                .Select(p_scale => Scale(p_scale.Item1, p_scale.Item2)).ToArray());
            XRTimelineLabel labels = Scene.Add<XRTimelineLabel>(Scene.Child(content, "labels"));
            Scene.Set(labels, "m_scrollRect", scrollRect);
            // the activities' drawing: blank art
            RecordToTimelineOption option = Scene.Asset<RecordToTimelineOption>();
            foreach (string material in new[] { "m_emptyTimelineMaterial", "m_inactiveTimelineMaterial", "m_defaultActivityMaterial", "m_tickMaterial" })
                Scene.Set(option, material, new Material(Shader.Find("Standard")));
            foreach (string mesh in new[] { "m_defaultTimelineObjectShape", "m_transitionMesh", "m_tickMesh", "m_noteMesh" })
                Scene.Set(option, mesh, new Mesh());
            Scene.Set(timeline, "m_recordToTimelineOption", option);

            // the buttons' persistent calls, on the timeline shown and on the scene's report and keys
            ReportButton("addActivity", "Add activity", content).onClick.AddListener(() => Object.FindObjectOfType<XRTimelineController>().CreateActivity());
            ReportButton("exportReport", "Export report", content).onClick.AddListener(() => s_report.CreateReport(s_keys));
            return content;
        }

        /// <summary>
        /// The replay list: its grid, a tile per replay of the project (its date, duration and description, its delete and
        /// watch buttons; the watch button with a warning shows instead for a replay of another scene).
        /// </summary>
        static GameObject ReplayContent()
        {
            GameObject content = Content<ReplayDialog>("replay");
            GameObject tile = Scene.Prefab("replayItem");
            ReplayItem item = Scene.Add<ReplayItem>(tile);
            Scene.Set(item, "m_backGround", Scene.Add<RectTransform>(tile));
            Part<TMPro.TextMeshProUGUI>(item, "m_date", tile);
            Part<TMPro.TextMeshProUGUI>(item, "m_duration", tile);
            Part<TMPro.TMP_InputField>(item, "m_description", tile);
            Button delete = TextButton(tile, "delete", "Delete");
            Call(delete.onClick, item.DeleteReplay);
            Scene.Set(item, "m_delete", delete);
            Scene.Set(item, "m_watchButton", Labelled<GARTATRO.XRSuite.UI.XRButton>(tile, "watchButton", "Watch"));
            Scene.Set(item, "m_warningWatchButton", Labelled<GARTATRO.XRSuite.UI.XRButton>(tile, "warningWatchButton", "Watch"));
            Scene.Set(Scene.Add<ReplayGridController>(Scene.Child(content, "grid")), "m_itemPrefab", tile);
            return content;
        }

        static TimelineScale Scale(TimelineScale.Unit p_unit, float p_value)
        {
            var scale = new TimelineScale();
            Scene.Set(scale, "m_unit", p_unit);
            Scene.Set(scale, "m_value", p_value);
            return scale;
        }

        static Button ReportButton(string p_name, string p_label, GameObject p_parent)
        {
            GameObject button = Scene.Child(p_parent, p_name);
            Scene.Add<TMPro.TextMeshProUGUI>(Scene.Child(button, "label")).text = p_label;
            return Scene.Add<Button>(button);
        }
    }
}
