/*
 * Serializable pair of a token name and whether it is mandatory.
 */
using System;

namespace LicenseManager.Core
{
    [Serializable]
    internal struct Token
    {
        public string Name;
        public bool Mandatory;
    }
}
