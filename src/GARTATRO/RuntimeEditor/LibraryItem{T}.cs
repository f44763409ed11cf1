/*
 * Named entry. GetItem matches Name exactly, and layouts are read by index.
 */
using System;

namespace GARTATRO.RuntimeEditor
{
    [System.Serializable]
    public class LibraryItem<T> where T : class
    {
        public string Name;
        public T Item;
    }
}
