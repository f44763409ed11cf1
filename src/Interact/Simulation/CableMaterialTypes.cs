namespace Interact.Simulation
{
    /// <summary> The cable materials that CableLibrary holds presets for. </summary>
    public enum CableMaterialTypes { RUBBER, BRONZE, COPPER, STEEL, NYLON, PLASTIC, ZINC, IRON, ALUMINIUM }
}
