using System;
using System.Collections.Generic;
using ProtoBuf;
using Calnelix.Serialization.Core;


#pragma warning disable RECS0017

namespace Calnelix.Serialization.CAE
{
    /// <summary>
    /// Type of field
    /// </summary>
    [ProtoContract]
    public enum FieldType
    {
        /// <summary>
        /// Values follow declaration order: SCALAR is 0, VECTORIAL is 1 and TENSORIAL is 2.
        /// protobuf-net stores the number, so reordering or inserting members changes how saved
        /// files decode. A field missing from the stream stays SCALAR.
        /// </summary>
        SCALAR, VECTORIAL, TENSORIAL
    }

    /// <summary>
    /// If the field is transient or static
    /// </summary>
    [ProtoContract]
    public enum AnalysisType
    {
        /// <summary>
        /// Same rule as FieldType: TRANSIENT is 0 and STATIC is 1, so a CAEField without this
        /// member reads back as TRANSIENT. Add new members only at the end.
        /// </summary>
        TRANSIENT, STATIC
    }


    /// <summary>
    /// Location of element field
    /// </summary>
    [ProtoContract]
    public enum LocationType
    {
        /// <summary>
        /// NODAL is 0, so every unset LocationType takes it. ELEMENTAL is 1 and NODALELEMENTAL is
        /// 2. These numbers are persisted, so keep the order.
        /// </summary>
        NODAL, ELEMENTAL, NODALELEMENTAL
    }

    /// <summary>
    /// A CAE.
    /// It has a name and a list of results
    /// A result correspond to a load case by example
    /// </summary>
    [ProtoContract]
    public class CAE
    {
        /// <summary>
        /// Node Guid of the CAE
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public Guid NodeGuid;

        /// <summary>
        /// Name of the CAE
        /// </summary>
        [ProtoMember(2, IsRequired = true)]
        public string Name;

        /// <summary>
        /// Version
        /// </summary>
        [ProtoMember(3, IsRequired = false)]
        public string Version;

        /// <summary>
        /// Legend
        /// </summary>
        [ProtoMember(4, IsRequired = false)]
        public CAELegend Legend;

        /// <summary>
        /// Optional ColorBar
        /// </summary>
        [ProtoMember(5, IsRequired = false)]
        public ColorBar ColorBar;

        /// <summary>
        /// CAE mesh
        /// </summary>
        [ProtoMember(6, IsRequired = false)]
        public MeshBase Mesh;

        /// <summary>
        /// A list of results
        /// </summary>
        [ProtoMember(7, IsRequired = false)]
        public List<CAEResult> Results;

        /// <summary>
        /// protobuf-net creates instances through this parameterless constructor before filling the
        /// members. No list or child object is created here. Results, Mesh, Legend and the rest
        /// stay null when absent from the data, so readers must check for null, not only for empty.
        /// </summary>
        public CAE()
        {
        }
    }

    /// <summary>
    /// Colorbar
    /// </summary>
    [ProtoContract]
    public class ColorBar
    {
        /// <summary>
        /// Legend
        /// </summary>
        [ProtoMember(1)]
        public CAELegend Legend;

        /// <summary>
        /// Values of the colobar
        /// </summary>
        [ProtoMember(3)]
        public List<float> Values;

        /// <summary>
        /// Related colors
        /// </summary>
        [ProtoMember(4)]
        public List<Color> Colors;
    }

    /// <summary>
    /// A result is a step as results of a load case by example
    /// </summary>
    [ProtoContract]
    public class CAEResult
    {
        /// <summary>
        /// Name of the result
        /// </summary>
        [ProtoMember(1)]
        public string Name;

        /// <summary>
        /// list of step
        /// </summary>
        [ProtoMember(2)]
        public List<CAEStep> Steps;
    }

    /// <summary>
    /// A step contains a list of field
    /// </summary>
    [ProtoContract]
    public class CAEStep
    {
        /// <summary>
        /// Name of the current step
        /// </summary>
        [ProtoMember(1)]
        public string Name;

        /// <summary>
        /// Label if not set, use the name
        /// </summary>
        [ProtoMember(2)]
        public string Label;

        /// <summary>
        /// Colorbar for the current step
        /// </summary>
        [ProtoMember(3)]
        public ColorBar ColorBar;

        /// <summary>
        /// A list of Field
        /// </summary>
        [ProtoMember(4)]
        public List<CAEField> Fields;
    }

    /// <summary>
    /// a CAE field.
    /// A field is linked to one label
    /// One field can be scalar, vectorial or tensorial
    /// </summary>
    [ProtoContract]
    public class CAEField
    {
        /// <summary>
        /// Name of the field
        /// </summary>
        [ProtoMember(1)]
        public string Name;

        /// <summary>
        /// Type of the field
        /// </summary>
        [ProtoMember(2)]
        public FieldType FieldType;

        /// <summary>
        /// Analysis of the field
        /// </summary>
        [ProtoMember(3)]
        public AnalysisType AnalysisType;

        /// <summary>
        /// Location of the field
        /// </summary>
        [ProtoMember(4)]
        public LocationType LocationType;

        /// <summary>
        /// List of descriptor for each compoent
        /// </summary>
        [ProtoMember(5)]
        public List<string> ComponentsDescriptors;

        /// <summary>
        /// Optional ColorBar
        /// </summary>
        [ProtoMember(6)]
        public ColorBar ColorBar;

        /// <summary>
        /// A list of values in color
        /// </summary>
        [ProtoMember(7)]
        public List<Color> Values;
    }

    /// <summary>
    /// Legend of a given colorbar
    /// </summary>
    [ProtoContract]
    public class CAELegend
    {
        /// <summary>
        /// Title
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public string Title;

        /// <summary>
        /// A list of substrings and their colours
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        public Dictionary<string, Color> SubStrings;
    }
}
