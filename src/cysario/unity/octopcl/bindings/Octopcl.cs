namespace cysario.unity.octopcl.bindings
{
    /// <summary>
    /// The native octopcl library, as the binding classes of this namespace name it.
    /// </summary>
    public static class Octopcl
    {
        public const string Library = "octopcl";
    }
}
