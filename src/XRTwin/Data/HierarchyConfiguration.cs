/*
 * Bundles the permission flags a hierarchy view reads for an entity type; Default sets every flag
 * true except isGlobal. ModelConfiguration returns this default for every type, and
 * XRModelConfiguration returns it for types without an entry.
 */
namespace XRTwin.Data
{
    [System.Serializable]
    public struct HierarchyConfiguration
    {
        public bool canOpenContextMenu;
        public bool canDuplicate;
        public bool canDelete;
        public bool canDrag;
        public bool canInspect;
        public bool canSelect;
        public bool isGlobal;
        public bool canReparentScenePart;

        /// <summary>
        /// Default parameter is the same as original Runtime Editor configuration. 
        /// </summary>
        public static HierarchyConfiguration Default()
        {
            return new HierarchyConfiguration() { canOpenContextMenu = true, canDuplicate = true, canDelete = true, canDrag = true, canInspect = true, canSelect = true, isGlobal = false, canReparentScenePart = true };
        }
    }
}
