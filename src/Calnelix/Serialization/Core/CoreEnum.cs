using System.ComponentModel;
using ProtoBuf;

#pragma warning disable RECS0017

namespace Calnelix.Serialization.Core
{
    /// <summary>
    /// Label display ENUM
    /// </summary>
    public enum LabelDisplayTypeEnum
    {
        /// <summary>
        /// Two dimension
        /// </summary>
        [Description("2D display")]
        TwoDim = 0,
        /// <summary>
        /// Three dimension facing the camera
        /// </summary>
        [Description("3D facing camera")]
        ThreeDimFaceCamera = 1,
        /// <summary>
        /// Three dimension fixed
        /// </summary>
        [Description("3D fixed")]
        ThreeDimFixed = 2,
        /// <summary>
        /// Three dimension fixed projected
        /// </summary>
        [Description("3D fixed projected")]
        ThreeDimFixedProjected = 3
    }

    /// <summary>
    /// ENUM LineShape options
    /// </summary>
    public enum LineShape
    {
        /// <summary>
        /// No explicit numbers here, so Continuous is 0 and is the default for any unset LineShape,
        /// and Dotted is 1. The Description text is the readable label, separate from the member
        /// name.
        /// </summary>
        [Description("Continuous")]
        Continuous,
        [Description("Dotted")]
        Dotted
    }
}
