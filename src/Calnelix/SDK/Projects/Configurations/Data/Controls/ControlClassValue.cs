/*
 * One possible value of a control class, with an ID, a name and a color stored as a hexadecimal
 * string. The Color property converts between the two forms, and only HexaColor is serialized.
 */
using Calnelix.Serialization.Core;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Controls
{
	public class ControlClassValue
	{
        /// <summary>
        /// Fallback color with R=1, G=0, B=0, A=1, returned while HexaColor is null.
        /// </summary>
        Color _color = new Color{ R = 1, G = 0, B = 0, A = 1};
        [XmlAttribute]
        public int Id
        {
            get;
            set;
		}

        [XmlAttribute]
        public string Name
        {
            get;
            set;
        }

        [XmlAttribute]
        public string HexaColor
        {
            get;
            set;
        }
        [XmlIgnore]
        public Color Color
        {
            get
            {
                return HexaColor == null ? _color : HexToColor(HexaColor);
            }
            set
            {             
                _color = value;
                if (_color == null)
                {
                    HexaColor = "#FFFFFFFF";
                    return;
                }
    
                // Writes RRGGBBAA with no leading '#'. For example, R=1, G=0.5, B=0, A=1 gives FF,
                // 7F (127), 00 and FF, so the result is FF7F00FF. A channel above 1 produces three
                // hex digits.
                HexaColor = ((int)(255 * _color.R)).ToString("X2") +               
                ((int)(255 * _color.G)).ToString("X2") +
                ((int)(255 * _color.B)).ToString("X2") +
                ((int)(255 * _color.A)).ToString("X2");
                
            }
        }
        /// <summary>
        /// Strips any '#', then parses four hex pairs only when the string is 8 characters long.
        /// Any other length gives R=G=B=0 and A=1/255, and non-hex characters make int.Parse throw.
        /// </summary>
        private Color HexToColor(string hex)
        {
            if (hex.IndexOf('#') != -1)
			{
                hex = hex.Replace("#", "");
            }

            int r = 0;
            int g = 0;
            int b = 0;
            int a = 1;

            if (hex.Length == 8)
            {
                r = int.Parse(hex.Substring(0, 2), NumberStyles.AllowHexSpecifier);
                g = int.Parse(hex.Substring(2, 2), NumberStyles.AllowHexSpecifier);
                b = int.Parse(hex.Substring(4, 2), NumberStyles.AllowHexSpecifier);
                a = int.Parse(hex.Substring(6, 2), NumberStyles.AllowHexSpecifier);
            }

            return new Color { R = r / 255.0f, G = g / 255.0f, B = b / 255.0f, A = a / 255.0f};
        }
    }
}
