using System;

namespace GARTATRO.CadEx.Data
{
    /// <summary>
    /// What an import asks for and what its result holds. Model and Drawing choose the objects made;
    /// Information adds the post-processing of the model (merge by material, properties, orientation).
    /// </summary>
    [Flags]
    public enum ImportData
    {
        None = 0,
        Model = 1,
        Drawing = 2,
        Information = 4,
        Geometry = Model | Information,
        Mesh = Model | Information,
        Feature = Model | Information,
        MeshAndPMI = Mesh | Drawing,
    }
}
