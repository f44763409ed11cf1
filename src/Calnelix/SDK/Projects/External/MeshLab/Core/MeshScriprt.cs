using System.Collections.Generic;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.External.MeshLab.Core
{
    /// <summary>
    /// A MeshLab filter script (.mlx): &lt;FilterScript&gt; holding one &lt;filter name="..."&gt;
    /// per step, each with its &lt;Param type="..." value="..." name="..."/&gt; elements.
    /// </summary>
    [XmlRoot("FilterScript")]
    public class MeshScriprt
    {
        [XmlElement("filter")]
        public List<MeshFilter> Filters { get; set; } = new List<MeshFilter>();
    }

    public class MeshFilter
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("Param")]
        public List<FilterParam> Params { get; set; } = new List<FilterParam>();
    }

    /// <summary>
    /// Min and Max are written only for an absolute-or-percentage (RichAbsPerc) parameter.
    /// </summary>
    public class FilterParam
    {
        [XmlAttribute("type")]
        public TypeParam Type { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("min")]
        public string Min { get; set; }

        [XmlAttribute("max")]
        public string Max { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// A float parameter with its allowed range.
    /// </summary>
    public class BoundedFloat
    {
        public BoundedFloat(float value, float min, float max)
        {
            Value = value;
            Min = min;
            Max = max;
        }

        public float Value { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
    }
}
