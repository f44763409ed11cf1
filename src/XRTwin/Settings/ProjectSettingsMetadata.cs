/*
 * Declares the metadata keys a project stores for its settings, each paired with a MetadataInfo
 * that gives its keyword type.
 */
using System.Collections.Generic;
using RalmeTor.Studio;
using RalmeTor.Studio.Metadata;

namespace XRTwin.Settings
{
    public class ProjectSettingsMetaData : MetadataManager.CustomMetadata
    {
        /// <summary>
        /// The expression body builds a new dictionary on each read, so changes made to a returned
        /// dictionary are not kept. There are eight keys. Preset is declared as STRING and LOD as
        /// FLOAT, and the last key, typed DICT, sits outside the XRTwinSettings prefix.
        /// </summary>
        public override Dictionary<string, MetadataInfo> MetadataInfos =>
            new Dictionary<string, MetadataInfo>()
            {
                { "XRTwinSettings_ShowConsole", new MetadataInfo(true, KeywordType.BOOLEAN) },
                { "XRTwinSettings_ShowContactArrows", new MetadataInfo(true, KeywordType.BOOLEAN) },
                { "XRTwinSettings_Preset", new MetadataInfo(true, KeywordType.STRING) },
                { "XRTwinSettings_LOD", new MetadataInfo(true, KeywordType.FLOAT) },
                { "XRTwinSettings_MeasureDetail", new MetadataInfo(true, KeywordType.BOOLEAN) },
                { "XRTwinSettings_ShadowsEnabled", new MetadataInfo(true, KeywordType.BOOLEAN) },
                { "XRTwinSettings_SnapMeasure", new MetadataInfo(true, KeywordType.BOOLEAN) },
                { "XRTwin_Activities_Notes", new MetadataInfo(true, KeywordType.DICT) },
            };
    }
}
