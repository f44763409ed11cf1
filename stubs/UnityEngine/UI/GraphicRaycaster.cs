// Stand-in for Unity's UI package: GraphicRaycaster, which finds the graphics of its canvas under a screen
// position, reading the rectangles as screen space.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics { get; set; } = true;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var corners = new Vector3[4];
            foreach (var graphic in GetComponentsInChildren<Graphic>())
            {
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || graphic.rectTransform == null) continue;
                graphic.rectTransform.GetWorldCorners(corners);
                Vector2 p = eventData.position;
                if (p.x < corners[0].x || p.x > corners[2].x || p.y < corners[0].y || p.y > corners[2].y) continue;
                if (!graphic.Raycast(p)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject, module = this, depth = graphic.depth, screenPosition = p, index = resultAppendList.Count });
            }
        }
    }
}
