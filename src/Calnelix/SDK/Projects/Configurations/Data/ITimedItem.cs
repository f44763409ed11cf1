/*
 * Contract for items that expose a date, read-only through the interface.
 */
using System;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    public interface ITimedItem
    {
        DateTime date { get; }
    }
}
