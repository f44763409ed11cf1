/*
 * Declares the per-row view of a tree item: its label and icon, selection and highlight visuals
 * with their colors, edit mode, the UIControl behind it, and an update event that passes the
 * delegate itself.
 */
using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public interface IItemDelegate
    {
        event Action<IItemDelegate> ItemUpdated;
        UIControl Control { get; }

        string GetLabel();
        void SetLabel(string p_value);
        Sprite GetIcon();
        void SetIcon(Sprite p_value);

        void ShowSelection();
        void HideSelection();
        void SetSelectionColor(Color p_color);

        void ShowHighlight();
        void HideHighlight();
        void SetHighlightColor(Color p_color);

        void BeginEdit();
        void EndEdit();
    }
}
