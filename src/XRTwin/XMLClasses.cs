/*
 * Declares the XML shapes that XmlSerializer reads and writes: body and synthesis data with
 * posture lines, effort-computation lines, per-zone result rows, and the session metadata that
 * CustomSessionData keeps in session_data.xml. Each public field's XmlElement name fixes its tag.
 * The PascalCase properties wrap the same fields and are marked XmlIgnore, so each value appears
 * only once in the XML. XMLData, XMLComputeEffortData and XMLSyntheseData share the root DONNEES,
 * so the root name alone does not tell which of them a document holds. Renaming a tag string
 * changes the format on both read and write.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace XRTwin
{
    #region XML
    // Body
    [Serializable]
    [XmlRoot("DONNEES")]
    public class XMLData
    {
        // For UI functions (RULA / OWAS / NIOSH)
        [XmlElement("POIDSKG")]
        public float _weight;
        [XmlElement("CODEPONDERATION")]
        public string _ponderationCode;
        /// <summary>
        /// With XmlElement on a list, each item is written as its own LIGNES element directly under
        /// DONNEES, with no wrapping container; on read, every LIGNES element is collected back
        /// into the list.
        /// </summary>
        [XmlElement("LIGNES")]
        public List<XMLLines> _lines;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Because of its defaults, a new
        /// object writes an empty CODEPONDERATION and no LIGNES, and a document that lacks those
        /// elements reads back as "" and an empty list rather than null.
        /// </summary>
        public XMLData()
        {
            _weight = 0;
            _ponderationCode = "";
            _lines = new List<XMLLines>();
        }
        /// <summary>
        /// XmlIgnore stops the wrapper property from being written as a second element beside its
        /// field.
        /// </summary>
        [XmlIgnore]
        public float Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }
        [XmlIgnore]
        public List<XMLLines> Lines
        {
            get { return _lines; }
            set { _lines = value; }
        }

    }


    // Body
    [Serializable]
    [XmlRoot("DONNEES")]
    public class XMLComputeEffortData
    {
        // For Effort Computation functions
        [XmlElement("LIGNES")]
        public List<XMLComputEffortLines> _lines;

        /// <summary>
        /// Starts with an empty list, so a document with no LIGNES reads back as zero lines rather
        /// than null; each line holds only posture code, angle and laterality.
        /// </summary>
        public XMLComputeEffortData()
        {
            _lines = new List<XMLComputEffortLines>();
        }
        [XmlIgnore]
        public List<XMLComputEffortLines> Lines
        {
            get { return _lines; }
            set { _lines = value; }
        }

    }


    // Synthese
    [Serializable]
    [XmlRoot("DONNEES")]
    public class XMLSyntheseData
    {
        [XmlElement("POIDSKG")]
        public float _weight;
        [XmlElement("CODEPONDERATION")]
        public string _ponderationCode;

        [XmlElement("RESULTATS")]
        public int _results;

        [XmlElement("NUMTACHE")]
        public int _taskNumber;
        [XmlElement("LIBTACHE")]
        public string _taskLabel;

        [XmlElement("NUMACTIVITE")]
        public int _activityNumber;
        [XmlElement("LIBACTIVITE")]
        public string _activityLabel;

        [XmlElement("DESCRIPTIONACTIVITE")]
        public string _description;

        [XmlElement("LIGNES")]
        public List<XMLLines> _lines;

        /// <summary>
        /// Every field gets a default, so a new object writes every scalar element: strings as
        /// empty elements and numbers as 0.
        /// </summary>
        public XMLSyntheseData()
        {
            _taskNumber = 0;
            _taskLabel = "";
            _activityNumber = 0;
            _activityLabel = "";
            _weight = 0;
            _ponderationCode = "";
            _results = 0;
            _description = "";
            _lines = new List<XMLLines>();
        }
        [XmlIgnore]
        public string TaskLabel
        {
            get { return _taskLabel; }
            set { _taskLabel = value; }
        }
        [XmlIgnore]
        public int TaskNumber
        {
            get { return _taskNumber; }
            set { _taskNumber = value; }
        }
        [XmlIgnore]
        public float Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }
        [XmlIgnore]
        public string PonderationCode
        {
            get { return _ponderationCode; }
            set { _ponderationCode = value; }
        }
        [XmlIgnore]
        public int ActivityNumber
        {
            get { return _activityNumber; }
            set { _activityNumber = value; }
        }
        [XmlIgnore]
        public string ActivityLabel
        {
            get { return _activityLabel; }
            set { _activityLabel = value; }
        }
        [XmlIgnore]
        public int Results
        {
            get { return _results; }
            set { _results = value; }
        }
        [XmlIgnore]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        [XmlIgnore]
        public List<XMLLines> Lines
        {
            get { return _lines; }
            set { _lines = value; }
        }
    }

    // POSTE
    [Serializable]
    [XmlRoot("POSTE")]
    public class XMLResultSyntheseData
    {
        /// <summary>
        /// There is no constructor, so note and detail start null: a new instance writes no NOTE or
        /// DETAIL element, only COULEUR as 0. Each detail item is written as a DETAIL element; the
        /// LIGNE root of XMLResultSyntheseLine applies only when a line is serialized on its own.
        /// </summary>
        [XmlElement("NOTE")]
        public string note;
        [XmlElement("COULEUR")]
        public int couleur;
        [XmlElement("DETAIL")]
        public List<XMLResultSyntheseLine> detail;
    }

    /// <summary>
    /// Root SESSION with six string elements. The tag names must match the strings that
    /// CustomSessionData.InitXML passes to GetElementsByTagName, which is case-sensitive, including
    /// the mixed-case Author. With no constructor, unset fields are null and left out of the
    /// output.
    /// </summary>
    [Serializable]
    [XmlRoot("SESSION")]
    public class Session
    {
        [XmlElement("Author")]
        public string author;
        [XmlElement("SITE")]
        public string site;
        [XmlElement("WORKSTATION")]
        public string workstation;
        [XmlElement("DESCRIPTION")]
        public string description;
        [XmlElement("SESSION_NAME")]
        public string sessionName;
        [XmlElement("DIRECTORY")]
        public string directory;
    }

    /// <summary>
    /// One posture row inside LIGNES. The constructor sets "" and zeros, so writing it never drops
    /// an element.
    /// </summary>
    [Serializable]
    public class XMLLines
    {
        [XmlElement("CODEPOSTURE")]
        public string _postureCode;
        [XmlElement("NIVEAU")]
        public int _level;
        [XmlElement("FREQUENCEPOSTURE")]
        public float _postureFrequency;

        [XmlIgnore]
        public string PostureCode
        {
            get { return _postureCode; }
            set { _postureCode = value; }
        }
        [XmlIgnore]
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }
        [XmlIgnore]
        public float PostureFrequency
        {
            get { return _postureFrequency; }
            set { _postureFrequency = value; }
        }

        public XMLLines()
        {
            _postureCode = "";
            _level = 0;
            _postureFrequency = 0;
        }
    }

    /// <summary>
    /// One effort row whose laterality is stored under LATERALITE and exposed as PostureLaterality;
    /// as with XMLLines, the defaults avoid null strings.
    /// </summary>
    [Serializable]
    public class XMLComputEffortLines
    {
        [XmlElement("CODEPOSTURE")]
        public string _postureCode;
        [XmlElement("ANGLE")]
        public float _angle;
        [XmlElement("LATERALITE")]
        public string _lateralite;

        [XmlIgnore]
        public string PostureCode
        {
            get { return _postureCode; }
            set { _postureCode = value; }
        }
        [XmlIgnore]
        public float Angle
        {
            get { return _angle; }
            set { _angle = value; }
        }
        [XmlIgnore]
        public string PostureLaterality
        {
            get { return _lateralite; }
            set { _lateralite = value; }
        }

        public XMLComputEffortLines()
        {
            _postureCode = "";
            _angle = 0;
            _lateralite = "";
        }
    }

    /// <summary>
    /// Every value, including numeric-looking frequencies, efforts and notes, is a string, so the
    /// XML text is kept exactly as written, with no number parsing. Five per-level groups plus a
    /// total cover text colour, frequency, effort, note and background colour.
    /// </summary>
    [Serializable]
    [XmlRoot("LIGNE")]
    public class XMLResultSyntheseLine
    {
        [XmlElement("ZONE")]
        public string zone;
        [XmlElement("COULEURTEXTE_NIVEAU1")]
        public string couleurtxt1;
        [XmlElement("COULEURTEXTE_NIVEAU2")]
        public string couleurtxt2;
        [XmlElement("COULEURTEXTE_NIVEAU3")]
        public string couleurtxt3;
        [XmlElement("COULEURTEXTE_NIVEAU4")]
        public string couleurtxt4;
        [XmlElement("COULEURTEXTE_NIVEAU5")]
        public string couleurtxt5;
        [XmlElement("COULEURTEXTE_TOTAL")]
        public string couleurtxt_total;
        [XmlElement("FREQUENCE_NIVEAU1")]
        public string freq_level1;
        [XmlElement("FREQUENCE_NIVEAU2")]
        public string freq_level2;
        [XmlElement("FREQUENCE_NIVEAU3")]
        public string freq_level3;
        [XmlElement("FREQUENCE_NIVEAU4")]
        public string freq_level4;
        [XmlElement("FREQUENCE_NIVEAU5")]
        public string freq_level5;
        [XmlElement("FREQUENCE_TOTAL")]
        public string freq_total;
        [XmlElement("EFFORT_NIVEAU1")]
        public string effort_level1;
        [XmlElement("EFFORT_NIVEAU2")]
        public string effort_level2;
        [XmlElement("EFFORT_NIVEAU3")]
        public string effort_level3;
        [XmlElement("EFFORT_NIVEAU4")]
        public string effort_level4;
        [XmlElement("EFFORT_NIVEAU5")]
        public string effort_level5;
        [XmlElement("EFFORT_TOTAL")]
        public string effort_total;
        [XmlElement("NOTE_NIVEAU1")]
        public string note_level1;
        [XmlElement("NOTE_NIVEAU2")]
        public string note_level2;
        [XmlElement("NOTE_NIVEAU3")]
        public string note_level3;
        [XmlElement("NOTE_NIVEAU4")]
        public string note_level4;
        [XmlElement("NOTE_NIVEAU5")]
        public string note_level5;
        [XmlElement("NOTE_TOTAL")]
        public string note_total;
        [XmlElement("COULEURFOND_NIVEAU1")]
        public string couleur_fond1;
        [XmlElement("COULEURFOND_NIVEAU2")]
        public string couleur_fond2;
        [XmlElement("COULEURFOND_NIVEAU3")]
        public string couleur_fond3;
        [XmlElement("COULEURFOND_NIVEAU4")]
        public string couleur_fond4;
        [XmlElement("COULEURFOND_NIVEAU5")]
        public string couleur_fond5;
        [XmlElement("COULEURFOND_TOTAL")]
        public string couleur_total;
    }
    #endregion
}
