/*
 * Lets an item be enabled, disabled or toggled, with an event carrying an item when its activation
 * changes.
 */
using System;

namespace GARTATRO.Utility.Data
{
    public interface IActivatable<T> where T : IItem
    {
        event Action<T> ActivationChanged;
        bool IsActivated { get; set; }
        void Enable ();
        void Disable ();
        void ToggleActivation ();
    }
}
