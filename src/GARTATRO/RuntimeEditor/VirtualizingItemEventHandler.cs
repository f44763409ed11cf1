/*
 * Signature for handlers that receive an item container and its pointer event data.
 */
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    public delegate void VirtualizingItemEventHandler(VirtualizingItemContainer sender, PointerEventData eventData);
}
