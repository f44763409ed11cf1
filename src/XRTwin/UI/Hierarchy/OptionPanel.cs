/*
 * Shows each filter as a checkbox option with an icon and a label. Enabling or disabling a filter
 * sets the checkbox, and every checkbox change, from the user or from code, raises FilterEnabled
 * or FilterDisabled.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using XRTwin.Data;

namespace XRTwin.UI.Hierarchy
{
    public class OptionPanel : FilterPanel<FilterOption>
    {
        protected override void EnableItem(FilterOption p_option)
        {
            // Setting isOn fires onValueChanged only when the value changes, so setting an option
            // that is already on raises nothing.
            p_option.Checkbox.isOn = true;
        }

        protected override void DisableItem(FilterOption p_option)
        {
            p_option.Checkbox.isOn = false;
        }

        protected override void InitializeItem(FilterOption p_option, EntityFilter p_filter, EntityFilterSprite p_sprite)
        {
            p_option.Icon = p_sprite.icon;
            p_option.Label = p_sprite.label;
            p_option.Checkbox.onValueChanged.AddListener((bool p_value) =>
            {
                if (p_value) OnFilterEnabled(p_filter);
                else OnFilterDisabled(p_filter);
            });
        }
    }
}
