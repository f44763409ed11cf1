// Stand-in for the HSVPicker colour picker package: the picker's hex field, an input field that shows the picker's
// colour as hex and sets it from the hex typed (RRGGBB or RRGGBBAA, # optional) at the end of the edit.
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class HexColorField : MonoBehaviour
{
    public ColorPicker hsvpicker;
    public bool displayAlpha;
    InputField hexInputField;

    void Awake()
    {
        hexInputField = GetComponent<InputField>();
        hexInputField.onEndEdit.AddListener(UpdateColor);
        hsvpicker.onValueChanged.AddListener(UpdateHex);
    }

    void OnDestroy()
    {
        hexInputField.onEndEdit.RemoveListener(UpdateColor);
        hsvpicker.onValueChanged.RemoveListener(UpdateHex);
    }

    void UpdateHex(Color newColor)
    {
        Color32 c = newColor;
        hexInputField.text = "#" + c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + (displayAlpha ? c.a.ToString("X2") : "");
    }

    void UpdateColor(string newHex)
    {
        string hex = newHex.TrimStart('#');
        if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
        {
            if (hex.Length == 6) value = value << 8 | 0xFF;
            hsvpicker.CurrentColor = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }
        else
            Debug.Log("hex value is in the wrong format, valid formats are: #RRGGBB and #RRGGBBAA (# is optional)");
    }
}
