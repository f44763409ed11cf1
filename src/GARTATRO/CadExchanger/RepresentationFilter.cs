namespace GARTATRO.CadExchanger
{
    /// <summary>
    /// Enumerate to decribe properties for BRepFilter.
    /// </summary>
    public enum RepresentationFilter
    {
        /// <summary>
        /// Keep only BREP objects.
        /// </summary>
        BREP_ONLY = 0,

        /// <summary>
        /// Keep only POLY objects.
        /// </summary>
        POLY_ONLY = 1,

        /// <summary>
        /// Same as BREP_ONLY: keep what is not POLY.
        /// </summary>
        NONE = BREP_ONLY,
    }
}
