/*
 * Dropdown editor for UnitType values. It finds a value's option index to select that entry and
 * copy its label into the indicator. Mixed values show a dash, and unmatched values show an empty
 * label. Choosing an entry stores the value, refreshes the display and ends the edit.
 */
using Battlehub.RTEditor;
using TMPro;
using XRTwin.Utilities;

namespace XRTwin
{
    public class OptionsEditorUnit : OptionsEditor<UnitType>
    {
        protected override void SetInputField(UnitType p_value)
        {
            if (HasMixedValues())
            {
                m_mixedValuesIndicator.text = "-";
                return;
            }

            int l_valueIndex;
            if (TryGetIndex(p_value, out l_valueIndex))
            {
                m_input.value = l_valueIndex;
                m_mixedValuesIndicator.text = m_input.options[l_valueIndex].text;
            }
            else
            {
                m_mixedValuesIndicator.text = "";
            }
        }

        protected bool TryGetIndex(UnitType p_value, out int p_index)
        {
            for (int i = 0; i < Options.Length; ++i)
            {
                if ((UnitType)Options[i].Value == p_value)
                {
                    p_index = i;
                    return true;
                }
            }
            // Reports -1 and false when no option holds the value; if several options hold it, the
            // first one wins.
            p_index = -1;
            return false;
        }

        protected override void OnValueChanged(int p_index)
        {
            SetValue(ToValue(p_index));
            SetInputField(ToValue(p_index));
            EndEdit(true);
        }

    }
}
