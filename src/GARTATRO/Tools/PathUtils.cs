/*
 * String-cleaning helpers for turning names into file-safe text. RemoveDiacritics replaces
 * accented Latin, Greek and Cyrillic letters with ASCII spellings from a lookup table.
 * GetValidAsciiString keeps only printable ASCII other than space, and FilterFileName strips the
 * characters Windows forbids in file names. Each method walks the input one character at a time
 * and returns a new string. Order matters when combining them: running the ASCII filter before
 * transliteration would drop accented letters instead of converting them.
 */
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace GARTATRO.Tools
{
    public static class PathUtils
    {
        /// <summary>
        /// Each key is a set of characters that all map to its value, so lookups scan the keys
        /// rather than using dictionary hashing. An empty value deletes the character, and a value
        /// can be longer than one character; for example, ß becomes ss.
        /// </summary>
        private static Dictionary<string, string> FILTER_MAP =
            new Dictionary<string, string> ()
            {
                { "äæǽ", "ae" }, {"öœ", "oe"}, {"ü", "ue"}, {"Ä", "Ae"}, {"Ü", "Ue"},
                {"Ö", "Oe"}, {"ÀÁÂÃÄÅǺĀĂĄǍΑΆẢẠẦẪẨẬẰẮẴẲẶА", "A"},
                {"àáâãåǻāăąǎªαάảạầấẫẩậằắẵẳặа", "a" }, {"Б", "B"}, {"б", "b"},
                {"ÇĆĈĊČ", "C"}, {"çćĉċč", "c"}, {"Д", "D"}, {"д", "d"},
                {"ÐĎĐΔ", "Dj"}, {"ðďđδ", "dj"}, {"ÈÉÊËĒĔĖĘĚΕΈẼẺẸỀẾỄỂỆЕЭ", "E"},
                {"èéêëēĕėęěέεẽẻẹềếễểệеэ", "e"}, {"Ф", "F"}, {"ф", "f"},
                {"ĜĞĠĢΓГҐ", "G"}, {"ĝğġģγгґ", "g"}, {"ĤĦ", "H"}, {"ĥħ", "h"},
                {"ÌÍÎÏĨĪĬǏĮİΗΉΊΙΪỈỊИЫ", "I"}, {"ìíîïĩīĭǐįıηήίιϊỉịиыї", "i"},
                {"Ĵ", "J"}, {"ĵ", "j"}, {"ĶΚК", "K"}, {"ķκк", "k"},
                {"ĹĻĽĿŁΛЛ", "L"}, {"ĺļľŀłλл", "l"}, {"М", "M"}, {"м", "m"},
                {"ÑŃŅŇΝН", "N"}, {"ñńņňŉνн", "n"},
                {"ÒÓÔÕŌŎǑŐƠØǾΟΌΩΏỎỌỒỐỖỔỘỜỚỠỞỢО", "O"},
                {"òóôõōŏǒőơøǿºοόωώỏọồốỗổộờớỡởợо", "o"}, {"П", "P"}, {"п", "p"},
                {"Ŕ", "R"}, {"ŕ", "r"}, {"ŚŜŞȘŠΣС", "S"}, {"śŝşșšſσςс", "s"},
                {"ȚŢŤŦτТ", "T"}, {"țţťŧт", "t"},
                {"ÙÚÛŨŪŬŮŰŲƯǓǕǗǙǛŨỦỤỪỨỮỬỰУ", "U"},
                {"ùúûũūŭůűųưǔǖǘǚǜυύϋủụừứữửựу", "u"}, {"ÝŸŶΥΎΫỲỸỶỴЙ", "Y"},
                {"ýÿŷỳỹỷỵй", "y"}, {"В", "V"}, {"в", "v"}, {"Ŵ", "W"},
                {"ŵ", "w"}, {"Ź", "Z"}, {"ź", "z"}, {"ÆǼ", "AE"}, {"ß", "ss"},
                {"Ĳ", "IJ"}, {"ĳ", "ij"}, {"Œ", "OE"}, {"ƒ", "f"}, {"ξ", "ks"},
                {"π", "p"}, {"β", "v"}, {"μ", "m"}, {"ψ", "ps"}, {"Ё", "Yo"},
                {"ё", "yo"}, {"Є", "Ye"}, {"є", "ye"}, {"Ї", "Yi"}, {"Ж", "Zh"},
                {"ж", "zh"}, {"Х", "Kh"}, {"х", "kh"}, {"Ц", "Ts"}, {"ц", "ts"},
                {"Ч", "Ch"}, {"ч", "ch"}, {"Ш", "Sh"}, {"ш", "sh"}, {"Щ", "Shch"},
                {"щ", "shch"}, {"ЪъЬь", "" }, {"Ю", "Yu"}, {"ю", "yu"}, {"Я", "Ya"},
                {"я", "ya"}, {"’", "\'"}
            };

        /// <summary>
        /// For each input character the whole table is scanned, and the first entry whose key
        /// contains it wins. A character listed in two keys, such as Ä, gets the value of whichever
        /// entry the enumeration reaches first. Unmatched characters, including plain ASCII, pass
        /// through unchanged, so "Café" becomes "Cafe". The cost grows with input length times
        /// table size, and a null input throws on Length.
        /// </summary>
        public static string RemoveDiacritics(string p_origin)
        {
            StringBuilder sb = new StringBuilder(p_origin.Length);
            foreach (var c in p_origin)
            {
                bool found = false;
                foreach (var entry in FILTER_MAP)
                {
                    if (entry.Key.IndexOf(c) != -1)
                    {
                        sb.Append(entry.Value);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps codes 33 to 127, so spaces, tabs, line breaks and every non-ASCII character are
        /// dropped; for example, "a b-é" becomes "ab-".
        /// </summary>
        public static string GetValidAsciiString(string p_origin)
        {
            StringBuilder sb = new StringBuilder(p_origin.Length);
            foreach (char c in p_origin)
            {
                if (IsValidAsciiChar(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Both bounds are exclusive: 32 (space) fails and 127 passes.
        /// </summary>
        private static bool IsValidAsciiChar(char p_char)
        {
            int intChar = p_char;
            if (intChar < 128 && intChar > 32)
            {
                return true;
            }
            return false;
        }

        private static char[] FORBIDDEN_WINDOWSFILE_CHARACTERS = new char[]
        {
            '<', '>', ':', '"', '/', '\\', '|', '?', '*'
        };
    
        /// <summary>
        /// Removes only the nine listed characters and keeps everything else, including spaces and
        /// non-ASCII text; for example, "a:b?.txt" becomes "ab.txt".
        /// </summary>
        public static string FilterFileName(string p_input)
        {
            StringBuilder sb = new StringBuilder();
            foreach(var c in p_input)
            {
                if(! FORBIDDEN_WINDOWSFILE_CHARACTERS.Contains(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }

   
}
