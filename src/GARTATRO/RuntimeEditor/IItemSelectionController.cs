/*
 * Declares the pointer and selection side of a tree. It has handlers for selection changes,
 * clicks, double clicks, and item and pointer enter and exit. It also has events that pass on
 * selection changes, clicked or double-clicked items, and context menu requests carrying a menu
 * item list.
 */
using Battlehub.UIControls;
using System;
using System.Collections;
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    public interface IItemSelectionController
    {
        event Action<IEnumerable, bool> SelectionChanged;
        event Action<object> ItemDoubleClicked;
        event Action<object> ItemClicked;
        event Action<object, List<IMenuItem>> ItemContextRequested;

        void OnSelectionChanged(object p_sender, SelectionChangedArgs p_args);
        void OnItemDoubleClick(object p_sender, ItemArgs p_args);
        void OnItemClick(object p_sender, ItemArgs p_args);
        void OnItemEnter(object p_sender, ItemArgs p_args);
        void OnItemExit(object p_sender, ItemArgs p_args);
        void OnPointerEnter(object p_sender, PointerEventArgs p_args);
        void OnPointerExit(object p_sender, PointerEventArgs p_args);
    }
}
