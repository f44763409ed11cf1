/*
 * Bundles the permission flags an inspector view reads for an entity type; CanTransform is true
 * when any of move, rotate or scale is allowed.
 */
namespace XRTwin.Data
{
    [System.Serializable]
    public struct InspectorConfiguration
    {
        public bool canRename;
        public bool canHide;
        public bool canCopyValues;
        public bool canPastValues;
        public bool canRemoveComponent;
        public bool canMove;
        public bool canRotate;
        public bool canScale;

        public bool CanTransform { get { return canMove || canRotate || canScale; } }

        /// <summary>
        /// Default parameters is the same as original Runtime Editor configuration.
        /// </summary>
        public static InspectorConfiguration Default()
        {
            // Every flag is true except canRemoveComponent, so CanTransform is true by default.
            return new InspectorConfiguration() { canCopyValues = true, canPastValues = true, canRemoveComponent = false, canMove = true, canRotate = true, canScale = true, canRename = true, canHide = true };
        }
    }
}
