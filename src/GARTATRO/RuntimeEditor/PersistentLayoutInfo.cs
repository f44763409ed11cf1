using System;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A serialized layout node: a split of two children (or a group of tabs) with a ratio, or a leaf
    /// naming the zone whose window it shows.
    /// </summary>
    [Serializable]
    public class PersistentLayoutInfo
    {
        public string WindowType;
        public bool IsVertical;
        public float Ratio;
        public bool CanDrag;
        public bool CanClose;
        public bool CanMaximize;
        public bool IsHeaderVisible;
        public bool IsOn;
        public PersistentLayoutInfo Child0;
        public PersistentLayoutInfo Child1;
        public PersistentLayoutInfo[] TabGroup = new PersistentLayoutInfo[0];
    }
}
