/*
 * Holds a project's descriptive and settings metadata: name, author, tags, dates, thumbnail
 * options, physics preset and graphics switches. Each field carries a distinct BinaryField index
 * from 0 to 12 for the XRTwin.Data serializer. The constructor gives empty values, and Default
 * gives the values used when only XML header data can be read. Copy overwrites every field in
 * place, so callers holding the same instance see the new values.
 */
using System;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin
{
    public class XRTwinProjectMetadata
    {
        /// <summary>
        /// The indices run 0 to 12 with no gaps or repeats, one per field.
        /// </summary>
        [BinaryField(0)] private string m_name;
        [BinaryField(1)] private string m_author;
        [BinaryField(2)] private string m_description;
        [BinaryField(3)] private string m_tags;
        [BinaryField(4)] private DateTime m_openingDate;
        [BinaryField(5)] private bool m_autoCaptureThumbnail;
        [BinaryField(6)] private string m_previewImage;
        [BinaryField(7)] private bool m_showContactArrows;
        [BinaryField(8)] private PhysicsEngineSettings.PhysicsEnginePreset m_preset;
        [BinaryField(9)] private float m_lod;
        [BinaryField(10)] private bool m_measureDetailed;
        [BinaryField(11)] private bool m_shadowsEnabled;
        [BinaryField(12)] private bool m_snapMeasure;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Author
        {
            get { return m_author; }
            set { m_author = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public string Tags
        {
            get { return m_tags; }
            set { m_tags = value; }
        }

        public DateTime OpeningDate
        {
            get { return m_openingDate; }
            set { m_openingDate = value; }
        }

        public bool AutoCaptureThumbnail
        {
            get { return m_autoCaptureThumbnail; }
            set { m_autoCaptureThumbnail = value; }
        }

        public string PreviewImage
        {
            get { return m_previewImage; }
            set { m_previewImage = value; }
        }

        public bool ShowContactArrows
        {
            get => m_showContactArrows;
            set => m_showContactArrows = value;
        }

        public PhysicsEngineSettings.PhysicsEnginePreset Preset
        {
            get => m_preset;
            set => m_preset = value;
        }

        public float LOD
        {
            get => m_lod;
            set => m_lod = value;
        }

        public bool MeasureDetailed
        {
            get => m_measureDetailed;
            set => m_measureDetailed = value;
        }

        public bool ShadowsEnabled
        {
            get => m_shadowsEnabled;
            set => m_shadowsEnabled = value;
        }

        public bool SnapMeasure
        {
            get => m_snapMeasure;
            set => m_snapMeasure = value;
        }

        /// <summary>
        /// m_tags is not assigned and stays null, unlike Default, which sets "V1.0".
        /// </summary>
        public XRTwinProjectMetadata()
        {
            m_name = null;
            m_author = null;
            m_description = null;
            m_openingDate = new DateTime();
            m_autoCaptureThumbnail = false;
            m_previewImage = null;
            m_showContactArrows = false;
            m_preset = PhysicsEngineSettings.PhysicsEnginePreset.DEFAULT;
            m_lod = 0f;
            m_measureDetailed = false;
            m_shadowsEnabled = false;
            m_snapMeasure = false;
        }

        /// <summary>
        /// All thirteen fields are copied, so the target takes on every value of the source.
        /// Strings are shared by reference, and a null argument throws.
        /// </summary>
        public void Copy(XRTwinProjectMetadata p_metadata)
        {
            m_name = p_metadata.m_name;
            m_author = p_metadata.m_author;
            m_description = p_metadata.m_description;
            m_tags = p_metadata.m_tags;
            m_openingDate = p_metadata.m_openingDate;
            m_autoCaptureThumbnail = p_metadata.m_autoCaptureThumbnail;
            m_previewImage = p_metadata.m_previewImage;
            m_showContactArrows = p_metadata.m_showContactArrows;
            m_preset = p_metadata.m_preset;
            m_lod = p_metadata.m_lod;
            m_measureDetailed = p_metadata.m_measureDetailed;
            m_shadowsEnabled = p_metadata.m_shadowsEnabled;
            m_snapMeasure = p_metadata.m_snapMeasure;
        }

        /// <summary>
        /// Starts from the constructor values, then sets readable placeholders. OpeningDate keeps
        /// its default value here; ReadProjectMetadata fills it in. PreviewImage is empty, and
        /// ReadProjectMetadata replaces an empty stored value only when the XML key is present.
        /// </summary>
        public static XRTwinProjectMetadata Default()
        {
            return new XRTwinProjectMetadata()
            {
                m_author = "Unknown",
                m_name = "Unknown",
                m_tags = "V1.0",
                m_description = String.Empty,
                m_previewImage = String.Empty,
                m_autoCaptureThumbnail = false,
                m_showContactArrows = false,
                m_preset = PhysicsEngineSettings.PhysicsEnginePreset.DEFAULT,
                m_lod = 98f,
                m_measureDetailed = false,
                m_shadowsEnabled = false,
                m_snapMeasure = false
            };
        }
    }
}
