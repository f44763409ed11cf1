// The settings dialog's content ("settings"), as the scene file holds it: the physics preset's choices, in the order of
// the presets (the dialog reads the choice's index as the preset), and the navigation panel with its navigations, one
// choice per navigation type, each with its panel of controls (blank, as missing art).
using System;
using System.Linq;
using UnityEngine;
using XRTwin.Settings;

namespace XRTwinPlayer
{
    static partial class Program
    {
        static readonly string[] s_presets = { "Default", "Assembly", "Insertion", "Accessibility", "Huge scene", "Haptic" };
        static readonly string[] s_navigations = { "Unity", "CATIA", "Inventor", "Revit", "SolidWorks", "SketchUp" };

        static GameObject SettingsContent()
        {
            GameObject content = Content<ProjectSettingsDialog>("settings");
            ProjectSettingsDialog dialog = content.GetComponent<ProjectSettingsDialog>();
            var preset = Scene.Add<TMPro.TMP_Dropdown>(Scene.Child(content, "preset"));
            preset.AddOptions(s_presets.ToList());
            Scene.Set(dialog, "m_preset", preset);

            GameObject panel = Scene.Child(content, "navigationComponent");
            Scene.Set(dialog, "m_navigationComponent", panel);
            NavigationSettings navigation = Scene.Add<NavigationSettings>(panel);
            Scene.Set(navigation, "m_navigationDatas", ((NavigationSoftware[])Enum.GetValues(typeof(NavigationSoftware)))
                .Select(p_software => new NavigationDatas { Name = s_navigations[(int)p_software], NavigationSoftware = p_software, ControlsDetails = Scene.Child(panel, p_software + "Controls") }).ToList());
            return content;
        }
    }
}
