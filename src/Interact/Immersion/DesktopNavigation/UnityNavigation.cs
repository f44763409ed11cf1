namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// Rules for CAD Unity software user experience.
    /// </summary>
    public class UnityNavigation : Navigation
    {
        /// <summary>
        /// Only the name is overridden; every input rule comes from the base navigation.
        /// </summary>
        override internal string GetName()
        {
            return "Unity";
        }
    }
}
