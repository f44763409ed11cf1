namespace GARTATRO.RuntimeEditor
{
    /// <summary>A context menu item carrying what it acts on; validation receives the item as context.</summary>
    public class ContextMenuItem<T> : MenuItem
    {
        public T Context { get; set; }
    }
}
