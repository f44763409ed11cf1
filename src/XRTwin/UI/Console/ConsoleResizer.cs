/*
 * Resizes a RectTransform vertically while its handle is dragged. It moves the top edge
 * (offsetMax) by the pointer's vertical motion, after clamping both the current and the previous
 * pointer position between a lower bound and either the screen size or no upper limit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace XRTwin.UI.Console
{
    [DisallowMultipleComponent]
    public class ConsoleResizer : MonoBehaviour, IDragHandler
    {
        [SerializeField] private RectTransform _resizeRoot = null;
        [SerializeField] private Vector2 _minSize = Vector2.zero;
        [SerializeField] private bool _lockInScreen = true;

        public void OnDrag(PointerEventData eventData)
        {
            // Lower bound is the bottom-left offset plus the minimum size, so the top edge cannot
            // come closer than _minSize to the bottom edge.
            var lhs = _resizeRoot.offsetMin + _minSize;
            var rhs = _lockInScreen ? new Vector2(Screen.width, Screen.height) : new Vector2(float.PositiveInfinity, float.PositiveInfinity);

            // Component-wise product zeroes the x part, so horizontal drag motion never changes
            // the size.
            var posDelta = (Vector2.up * eventData.delta);
            var pos = eventData.position;
            var posMinusDelta = pos - posDelta;
            var posClamped = new Vector2(Mathf.Clamp(pos.x, lhs.x, rhs.x), Mathf.Clamp(pos.y, lhs.y, rhs.y));

            var posMinusDeltaClamped = new Vector2(Mathf.Clamp(posMinusDelta.x, lhs.x, rhs.x), Mathf.Clamp(posMinusDelta.y, lhs.y, rhs.y));
            // Clamping both ends gives the delta actually allowed. E.g. lhs.y 150 and a pointer
            // moving from y 140 to y 160 gives 150 to 160, so the height grows by 10 instead of
            // 20.
            var deltaCorrected = posClamped - posMinusDeltaClamped;
            _resizeRoot.offsetMax += deltaCorrected;
        }
    }
}
