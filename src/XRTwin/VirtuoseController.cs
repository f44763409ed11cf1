/*
 * Reads and writes the manipulator configuration XML, and tests whether a device answers at a
 * given address. LoadVirtuoseConfigurationFile reads only the first child of the root Manipulators
 * element into a VirtuoseConfig and fills defaults for absent attributes.
 * SaveVirtuoseConfigurationFile writes one Virtuose element inside a new Manipulators root,
 * replacing the file. The path last loaded, or last saved with a non-empty path, is kept in
 * m_filePath, so a save with an empty path rewrites that file. Numbers are read and written with
 * the invariant culture, so files read the same in every locale.
 */
using UnityEngine;
using VirtuoseOutput;
using System;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Text;

namespace XRTwin
{
    public class VirtuoseController
    {
        /// <summary>
        /// A plain value struct returned by out and passed by value. The three factors and the kt,
        /// bt, kr and br gains are neither loaded nor saved, so they stay zero after a load.
        /// </summary>
        public struct VirtuoseConfig
        {
            public int clawPlusButton;
            public int clawMinusButton;
            public int triggerSource;
            public int triggerIndex;
            public float clawMin, clawMax;

            public string address;
            public int buttonMode; //0 = None mode, 1 = default mode, 2 = Advanced Mode
            public int attachButton;
            public int detachButton;
            public int lockButton;
            public Vector3 baseFrame;
            public bool controlTranslationActive;
            public bool controlRotationActive;
            public double controlRadius;
            public double controlAngle;
            public string description;

            public double translationFactor, virtuoseForceFactor, controlFactor;

            public float kt;
            public float bt;
            public float kr;
            public float br;
        }

        /// <summary>
        /// The style and culture used by ParseFloat, so "0.5" parses as one half whatever the
        /// system locale is.
        /// </summary>
        NumberStyles m_numberStyle;
        CultureInfo m_cultureInfo;

        string m_filePath;

        #region Public Methods

        public VirtuoseController() {

            m_numberStyle = NumberStyles.Number;
            m_cultureInfo = CultureInfo.InvariantCulture;
        }

        public bool LoadVirtuoseConfigurationFile(string p_scenePath, out VirtuoseConfig p_virtuoseConfig) {
            m_filePath = p_scenePath;
            p_virtuoseConfig = new VirtuoseConfig();

            XmlDocument v_doc = new XmlDocument();
            // A null resolver keeps the document from fetching external resources such as DTDs
            // while it loads.
            v_doc.XmlResolver = null;
            // Load throws if the file is missing or is not well-formed XML, and nothing here
            // catches that exception.
            v_doc.Load(m_filePath);
            XmlElement xmlReader = v_doc.DocumentElement;

            // This absolute XPath matches only when the root element itself is Manipulators;
            // otherwise the method returns false.
            XmlNode manipulatorsNode = xmlReader.SelectSingleNode("/Manipulators");
            if (manipulatorsNode == null) return false;//No Manipulator Node  
            // Only the first child node is read, so any later manipulators in the file are
            // ignored.
            XmlNode firstVirtuoseConfig = manipulatorsNode.FirstChild;
            if (firstVirtuoseConfig == null) return false;
            string desc = firstVirtuoseConfig.Attributes["name"]?.Value;

            // Ip, SpeedControl and ClawAngle are used without null checks, so those elements must
            // exist. BaseFrame and Buttons are guarded with ?. and fall back to defaults.
            string address = firstVirtuoseConfig["Ip"].Attributes["address"]?.Value;

            XmlNode controlSpeed = firstVirtuoseConfig["SpeedControl"];
            bool t_active = ParseBool(controlSpeed.Attributes["translation"]?.Value);
            // A radius of 0.1 and an angle of 30 apply when the attribute is absent or empty;
            // translation and rotation default to false.
            float t_value = ParseFloat(controlSpeed.Attributes["radius"]?.Value, 0.1f);
            bool r_active = ParseBool(controlSpeed.Attributes["rotation"]?.Value);
            float r_value = ParseFloat(controlSpeed.Attributes["angle"]?.Value, 30f);

            XmlNode baseFrame = firstVirtuoseConfig["BaseFrame"];
            float x = ParseFloat(baseFrame?.Attributes["X"]?.Value);
            float y = ParseFloat(baseFrame?.Attributes["Y"]?.Value);
            float z = ParseFloat(baseFrame?.Attributes["Z"]?.Value);

            XmlNode buttons = firstVirtuoseConfig["Buttons"];
            string mode = buttons?.Attributes["mode"]?.Value;
            int b_mode;
            // Only these exact spellings are matched. Any other spelling, such as "Advanced", or a
            // missing mode, becomes the default mode 1.
            if(mode == "NONE" || mode == "none") {
                b_mode = 0;
            }
            else if(mode == "ADVANCED" || mode == "advanced"){
                b_mode = 2;
            }
            else {
                b_mode = 1;
            }

            // Absent button attributes become -1 and absent trigger values become 0. A value that
            // is not an integer makes Int32.Parse throw.
            int v_lock = ParseInt(buttons?.Attributes["lock"]?.Value, -1);
            int clawP = ParseInt(buttons?.Attributes["claw_plus"]?.Value, -1);
            int clawM = ParseInt(buttons?.Attributes["claw_minus"]?.Value, -1);
            int attach = ParseInt(buttons?.Attributes["attach"]?.Value, -1);
            int detach = ParseInt(buttons?.Attributes["detach"]?.Value, -1);
            int triggerSource = ParseInt(buttons?.Attributes["trigger_source"]?.Value, 0);
            int triggerIndex = ParseInt(buttons?.Attributes["trigger_index"]?.Value, 0);

            XmlNode clawAngles = firstVirtuoseConfig["ClawAngle"];
            // Missing claw limits parse as 0.
            float clawMin = ParseFloat(clawAngles.Attributes["min"]?.Value);
            float clawMax = ParseFloat(clawAngles.Attributes["max"]?.Value);

            p_virtuoseConfig.attachButton = attach;
            p_virtuoseConfig.detachButton = detach;
            p_virtuoseConfig.clawPlusButton = clawP;
            p_virtuoseConfig.clawMinusButton = clawM;
            p_virtuoseConfig.lockButton = v_lock;
            p_virtuoseConfig.triggerSource = triggerSource;
            p_virtuoseConfig.triggerIndex = triggerIndex;
            p_virtuoseConfig.clawMax = clawMax;
            p_virtuoseConfig.clawMin = clawMin;
            p_virtuoseConfig.address = address;
            p_virtuoseConfig.buttonMode = b_mode;
            p_virtuoseConfig.baseFrame = new Vector3(x, y, z);
            p_virtuoseConfig.controlTranslationActive = t_active;
            p_virtuoseConfig.controlRadius = t_value;
            p_virtuoseConfig.controlRotationActive = r_active;
            p_virtuoseConfig.controlAngle = r_value;
            p_virtuoseConfig.description = desc;

            return true;
        }

        /// <summary>
        /// Builds the Virtuose element as text, then writes it inside a Manipulators root, which is
        /// the layout LoadVirtuoseConfigurationFile reads.
        /// </summary>
        public void SaveVirtuoseConfigurationFile(int p_index, VirtuoseConfig p_virtuoseConfig, string p_path) {
            StringBuilder xmlString = new StringBuilder();

            VirtuoseConfig v_v = p_virtuoseConfig;

            // Text values are XML-escaped before they are appended.
            xmlString.Append("  <Virtuose name=\"").Append(System.Security.SecurityElement.Escape(v_v.description)).Append("\">\n");

            xmlString.Append("    <Ip address=\"").Append(System.Security.SecurityElement.Escape(v_v.address)).Append("\"/>\n");

            //speedController
            xmlString.Append("    <SpeedControl")
                .Append(" translation=\"" + v_v.controlTranslationActive + "\"")
                .Append(" radius=\"" + v_v.controlRadius.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                .Append(" rotation=\"" + v_v.controlRotationActive + "\"")
                .Append(" angle=\"" + v_v.controlAngle.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                .Append("/>\n");

            //base Frame
            xmlString.Append("    <BaseFrame")
                .Append(" X=\"" + v_v.baseFrame.x.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                .Append(" Y=\"" + v_v.baseFrame.y.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                .Append(" Z=\"" + v_v.baseFrame.z.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                .Append("/>\n");

            //buttons
            xmlString.Append("    <Buttons")
                .Append(" mode=");
            // Mode 1 is written as "default", which the loader maps back to 1 through its fallback
            // branch.
            if (v_v.buttonMode == 0)
            {
                xmlString.Append("\"none\"");
            }
            else if (v_v.buttonMode == 1)
            {
                xmlString.Append("\"default\"");

            }
            else if(v_v.buttonMode == 2)
            {
                xmlString.Append("\"advanced\"");
            }
            // Buttons equal to -1 are left out, and the loader restores them to -1 by default. The
            // two trigger attributes are also left out when they equal -1.
            if (v_v.lockButton != -1)
            {
                xmlString.Append(" lock=\"" + v_v.lockButton.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"");
            }
            if (v_v.clawPlusButton != -1)
            {
                xmlString.Append(" claw_plus=\"" + v_v.clawPlusButton.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"");
            }
            if (v_v.clawMinusButton != -1)
            {
                xmlString.Append(" claw_minus=\"" + v_v.clawMinusButton.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"");
            }
            if (v_v.attachButton != -1)
            {
                xmlString.Append(" attach=\"" + v_v.attachButton.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"");
            }
            if (v_v.detachButton != -1)
            {
                xmlString.Append(" detach=\"" + v_v.detachButton.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"");
            }
            if(v_v.triggerSource != -1) {
                xmlString.Append(" trigger_source=\"" + v_v.triggerSource.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"");
            }
            if (v_v.triggerIndex != -1) {
                xmlString.Append(" trigger_index=\"" + v_v.triggerIndex.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"");
            }
            xmlString.Append("/>\n");

            //ClawConfig
            xmlString.Append("    <ClawAngle")
                .Append(" min=\"" + v_v.clawMin.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                .Append(" max=\"" + v_v.clawMax.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                .Append("/>\n");

            xmlString.Append("  </Virtuose>\n");

            // An empty or null path keeps m_filePath, the last file loaded or saved.
            if (!String.IsNullOrEmpty(p_path))
            {
                m_filePath = p_path;
            }
            // StreamWriter creates or truncates the file, so whatever manipulators it held are
            // replaced by this single one.
            using (var outfile = new StreamWriter(m_filePath))
            {
                outfile.WriteLine("<Manipulators>");
                outfile.Write(xmlString);
                outfile.WriteLine("</Manipulators>");
            }
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Boolean.Parse accepts "true" or "false" in any letter case, even with surrounding
        /// whitespace, and throws FormatException on any other text. Null or empty input gives the
        /// default.
        /// </summary>
        bool ParseBool(string p_value, bool p_defaultValue = false)
        {
            if (!String.IsNullOrEmpty(p_value))
                return Boolean.Parse(p_value);
            else
                return p_defaultValue;
        }

        int ParseInt(string p_value, int p_defaultValue = 0)
        {
            if (!String.IsNullOrEmpty(p_value))
                return Int32.Parse(p_value);
            else
                return p_defaultValue;
        }

        /// <summary>
        /// Tries float first, then double as a second attempt cast down to float. Text that neither
        /// accepts is logged and the default is returned, whereas ParseInt and ParseBool throw in
        /// that case.
        /// </summary>
        float ParseFloat(string p_value, float p_defaultValue = 0f)
        {
            if (!String.IsNullOrEmpty(p_value))
            {
                float v_float;
                double v_double;
                if (float.TryParse(p_value, m_numberStyle, m_cultureInfo, out v_float))
                {
                    return v_float;

                }
                else if (double.TryParse(p_value, m_numberStyle, m_cultureInfo, out v_double))
                {
                    return (float)v_double;
                }
                Debug.LogError("Field does not have the proper format" + p_value);
            }
         
            return p_defaultValue;
        }

        #endregion

        #region Connexion

        /// <summary>
        /// Opens a native context to the address and closes it at once; a non-zero handle counts as
        /// reachable. A null or empty address returns false without calling the library.
        /// </summary>
        public bool TestVirtuoseConnection(string p_address)
        {
            if (String.IsNullOrEmpty(p_address))
            {
                return false;//Empty addr
            }

            IntPtr virtCtx = VirtuoseAPI.VirtOpen(p_address);

            if (virtCtx != IntPtr.Zero)
            {
                VirtuoseAPI.VirtClose(virtCtx);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
