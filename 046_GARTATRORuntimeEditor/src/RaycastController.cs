namespace GARTATRO.RuntimeEditor
{
    /// <summary>Casts the application's rays into the scene.</summary>
    public class RaycastController
    {
    }
}
