namespace GARTATRO.CadEx.Data
{
    /// <summary>
    /// Tessellation presets, coarse to fine; the last one keeps the deflections set by hand. The
    /// importers and the application name the same four levels differently.
    /// </summary>
    public enum MeshQuality
    {
        VERY_LOW = 0, Low = VERY_LOW, Poor = VERY_LOW,
        LOW = 1, Medium = LOW, Normal = LOW,
        MEDIUM = 2, High = MEDIUM,
        HIGH = 3, Custom = HIGH,
    }
}
