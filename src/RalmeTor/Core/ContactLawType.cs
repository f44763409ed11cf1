namespace RalmeTor.Core
{
    /// <summary>
    /// Type of the contact law.
    /// </summary>
    public enum ContactLawType
    {
        /// <summary>
        /// These are the contact laws the engine can apply.
        /// </summary>
        Signorini,
        Coulomb,
        CoulombContensou
    }
}
