/*
 * Converts text to numbers, booleans, Unity vectors and colors, and back, and formats byte counts
 * for display. Every numeric parse goes through ConvertToFloat, which turns commas into dots and
 * parses with the invariant culture. Integer, boolean, vector and color parsing therefore share
 * its rules and its result of 0 on failure. Vector and color strings lose parentheses and tabs and
 * are split on commas. List strings are split on ';' or '|' by Split, and each trimmed entry goes
 * to a scalar or vector parser.
 */
using System.Globalization;

using UnityEngine;

namespace GARTATRO.String
{
    public static class StringManager
    {
        /// <summary>
        /// Vector and color components are split on commas, so by the time ConvertToFloat sees a
        /// part it holds no comma to turn into a decimal point.
        /// </summary>
        private static readonly char[] m_vectorSeparator = new char[] { ',' };
        /// <summary>
        /// Allows up to twelve optional fractional digits with no trailing zeros, so 1.5f is
        /// written as "1.5" and 2f as "2".
        /// </summary>
        public static readonly string defaultFormat = "0.############";
        /// <summary>
        /// Split treats ';' and '|' the same as list separators.
        /// </summary>
        public static readonly string[] listSeparator = new string[] { ";", "|" };

        /// <summary>
        /// Tries "true" or "false" first. Otherwise the text is read as a number truncated to int,
        /// so "1" or "1.7" gives true, while "0" or unparsable text gives false. Any other number,
        /// such as "2", returns value, which the failed TryParse left false.
        /// </summary>
        public static bool ConvertToBool(string str)
        {
            bool value = false;
            if (bool.TryParse(str, out value))
                return value;
            else
            {
                int ivalue = ConvertToInt(str);
                if (ivalue == 0)
                    return false;
                else if (ivalue == 1)
                    return true;
                else
                    return value;
            }
        }

        /// <summary>
        /// Because commas become dots, "3,5" and "3.5" both give 3.5, but "1,234.5" becomes
        /// "1.234.5" and gives 0. A failed parse leaves value at 0 and is not reported, so "abc"
        /// and "0" look the same. A null str throws at Replace.
        /// </summary>
        public static float ConvertToFloat(string str)
        {
            float value = 0;
            str = str.Replace(',', '.');
            System.IFormatProvider provider = CultureInfo.InvariantCulture;
            // Float allows surrounding spaces, a sign and an exponent, so " -2.5e1" parses to -25.
            float.TryParse(str, NumberStyles.AllowDecimalPoint | NumberStyles.Float, provider, out value);
            return value;
        }

        public static int ConvertToInt(string str)
        {
            // Truncates toward zero, so "2.9" gives 2 and "-2.9" gives -2.
            return (int)ConvertToFloat(str);
        }

        /// <summary>
        /// Tabs are removed anywhere in the string, not only at the ends. Empty entries are kept,
        /// so "a;;b" gives three entries with an empty middle one, and "" gives one empty entry.
        /// </summary>
        public static string[] Split(string str)
        {
            str = str.Replace("\t", "");
            string[] entries = str.Split(listSeparator, System.StringSplitOptions.None);
            for (int i = 0; i < entries.Length; i++)
            {
                // Trimming removes the spaces around each entry, so " 1 | 2 " gives "1" and "2".
                entries[i] = entries[i].Trim();
            }
            return entries;
        }

        /// <summary>
        /// Both "(1, 2)" and "1,2" parse to (1, 2). Parts beyond the second are ignored, and a
        /// string with no comma throws IndexOutOfRangeException at parts[1].
        /// </summary>
        public static Vector2 ConvertToVector2(string str)
        {
            Vector2 vector = Vector2.zero;
            str = str.Replace("(", "");
            str = str.Replace(")", "");
            str = str.Replace("\t", "");
            var parts = str.Split(m_vectorSeparator);
            vector.x = ConvertToFloat(parts[0]);
            vector.y = ConvertToFloat(parts[1]);
            return vector;
        }

        /// <summary>
        /// Works like ConvertToVector2 with a third component: "(1, 2, 3)" gives (1, 2, 3), and
        /// fewer than three comma-separated parts throw.
        /// </summary>
        public static Vector3 ConvertToVector3(string str)
        {
            Vector3 vector = Vector3.zero;
            str = str.Replace("(", "");
            str = str.Replace(")", "");
            str = str.Replace("\t", "");
            var parts = str.Split(m_vectorSeparator);
            vector.x = ConvertToFloat(parts[0]);
            vector.y = ConvertToFloat(parts[1]);
            vector.z = ConvertToFloat(parts[2]);
            return vector;
        }

        /// <summary>
        /// Components are read on a 0–255 scale and divided by 255, so "255, 51, 0" gives r = 1, g
        /// = 0.2, b = 0. A missing component keeps Color.black's value, so with three parts alpha
        /// stays 1 (opaque).
        /// </summary>
        public static Color ConvertToColor(string str)
        {
            Color color = Color.black;
            str = str.Replace("(", "");
            str = str.Replace(")", "");
            str = str.Replace("\t", "");
            var parts = str.Split(m_vectorSeparator);
            if (parts.Length > 0)
                color.r = ConvertToFloat(parts[0]) / 255f;
            if (parts.Length > 1)
                color.g = ConvertToFloat(parts[1]) / 255f;
            if (parts.Length > 2)
                color.b = ConvertToFloat(parts[2]) / 255f;
            if (parts.Length > 3)
                color.a = ConvertToFloat(parts[3]) / 255f;
            // A negative component such as "-10" ends at 0.
            if (color.r < 0f)
                color.r = 0f;
            if (color.g < 0f)
                color.g = 0f;
            if (color.b < 0f)
                color.b = 0f;
            if (color.a < 0f)
                color.a = 0f;
            if (color.r > 255f)
                color.r = 255f;
            if (color.g > 255f)
                color.g = 255f;
            if (color.b > 255f)
                color.b = 255f;
            if (color.a > 255f)
                color.a = 255f;
            return color;
        }

        /// <summary>
        /// Each list entry becomes one vector, so "1,2,3;4,5,6" gives two vectors. An empty entry,
        /// for example after a trailing separator, throws in ConvertToVector3.
        /// </summary>
        public static Vector3[] ConvertToVector3Array(string strValue)
        {
            string[] entries = Split(strValue);
            Vector3[] vectorArray = new Vector3[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                vectorArray[i] = ConvertToVector3(entries[i]);
            }
            return vectorArray;
        }

        /// <summary>
        /// Unlike the vector array, empty or unparsable entries become 0 instead of throwing, so
        /// "1;;2" gives {1, 0, 2}.
        /// </summary>
        public static float[] ConvertToFloatArray(string strValue)
        {
            string[] entries = Split(strValue);
            float[] values = new float[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                values[i] = ConvertToFloat(entries[i]);
            }
            return values;
        }

        /// <summary>
        /// Unity writes "(x, y)". Removing the parentheses leaves "x, y", the form ConvertToVector2
        /// accepts.
        /// </summary>
        public static string ConvertToString(Vector2 value)
        {
            string str = value.ToString(defaultFormat);
            str = str.Replace("(", "");
            return str.Replace(")", "");
        }

        public static string ConvertToString(Vector3 value)
        {
            string str = value.ToString(defaultFormat);
            str = str.Replace("(", "");
            return str.Replace(")", "");
        }

        /// <summary>
        /// Gives "x, y, z, w" by the same parenthesis stripping as the vector overloads.
        /// </summary>
        public static string ConvertToString(Quaternion value)
        {
            string str = value.ToString(defaultFormat);
            str = str.Replace("(", "");
            return str.Replace(")", "");
        }

        /// <summary>
        /// Scales each 0–1 component to 0–255 with no decimals, in the layout ConvertToColor reads:
        /// Color(1, 0.2, 0, 1) gives "255, 51, 0, 255".
        /// </summary>
        public static string ConvertToString(Color value)
        {
            string red = (value.r * 255f).ToString("0");
            string green = (value.g * 255f).ToString("0");
            string blue = (value.b * 255f).ToString("0");
            string alpha = (value.a * 255f).ToString("0");
            return red + ", " + green + ", " + blue + ", " + alpha;
        }

        /// <summary>
        /// Dispatches on p_type, not on the runtime type of value, so value must really be of that
        /// type or the unboxing cast throws. Quaternion and every other type fall back to
        /// value.ToString(), which throws for a null value.
        /// </summary>
        public static string ConvertToString(object value, System.Type p_type)
        {
            if (p_type == typeof(Vector2))
                return ConvertToString((Vector2)value);
            else if (p_type == typeof(Vector3))
                return ConvertToString((Vector3)value);
            else if (p_type == typeof(Color))
                return ConvertToString((Color)value);
            else
                return value.ToString();
        }

        /// <summary>
        /// Divides by 1024 while the running quotient exceeds 1024 to pick a unit, then prints
        /// value / 1024^exponent with two decimals. For example, 1536 takes one division, giving
        /// "1.50 Kb". Exactly 1024 takes no division and prints "1024 byte". p_divideOnceMore moves
        /// up one more unit, so 500 prints "0.49 Kb".
        /// </summary>
        public static string ConvertToByteSize(long value, bool p_useOctetNotation = false, bool p_divideOnceMore = false)
        {
            // Zero and negative sizes both print as zero.
            if (value < 1)
                return (p_useOctetNotation) ? "0 octet" : "0 byte";

            long divisor = value;
            int exponent = 0;
            double factor = 1;

            while (divisor > 1024)
            {
                exponent++;
                factor *= 1024;
                divisor /= 1024;
            }

            if (p_divideOnceMore)
            {
                exponent++;
                factor *= 1024;
            }

            switch (exponent)
            {
                case 1:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " Ko" : " Kb");

                case 2:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " Mo" : " Mb");

                case 3:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " Go" : " Gb");

                case 4:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " To" : " Tb");

                case 5:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " Po" : " Pb");

                case 6:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " Eo" : " Eb");

                case 7:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " Zo" : " Zb");

                case 8:
                    return ((double)value / factor).ToString("F", NumberFormatInfo.InvariantInfo) + ((p_useOctetNotation) ? " Yo" : " Yb");

                // Exponent 0 lands here and prints the raw count with no decimals.
                default:
                    return value.ToString() + ((p_useOctetNotation) ? " octet" : " byte");
            }
        }
    }
}
