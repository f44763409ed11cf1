namespace GARTATRO.RuntimeEditor
{
    /// <summary>The context menu that opens at the pointer with the given items.</summary>
    public interface IContextMenu
    {
        bool IsOpened { get; }
        void Open(IMenuItem[] p_items);
        void Close();
    }
}
