/*
 * Selection for items: select, partial select, unselect or toggle, with a three-valued check state
 * and an event carrying an item when the selection changes.
 */
using System;

namespace GARTATRO.Utility.Data
{
    public interface ISelectable<T> where T : IItem
    {
        event Action<T> SelectionChanged;
        bool IsSelectable { get; }
        SelectionState Check {get; set;}
        void Select();
        void SelectPartially();
        void Unselect();
        void ToggleSelection ();
    }

    public enum SelectionState
    {
        NONE,
        SELECTED,
        UNDEFINED
    }
}
