using System;
using GARTATRO.RuntimeEditor;

namespace XRTwin
{
    /// <summary>
    /// What a tool does on each pointer event of the scene view.
    /// </summary>
    public class MouseInteractions
    {
        public readonly InteractionAction Click = new InteractionAction();
        public readonly InteractionAction Release = new InteractionAction();
        public readonly InteractionAction Drag = new InteractionAction();
        public readonly InteractionAction Hover = new InteractionAction();
    }

    /// <summary>
    /// Listeners of one pointer event: a plain action, and actions on the closest hit or on all
    /// hits of a ray from the cursor, cast with <see cref="RaycastOptions"/>.
    /// </summary>
    public class InteractionAction
    {
        public event Action Action;
        public event Action<UniversalRaycastHit> ActionOnClosestHit;
        public event Action<UniversalRaycastHit[]> ActionOnAllHits;

        public RaycastOptions RaycastOptions { get; } = new RaycastOptions();

        public bool CanDoAnyAction() => Action != null || CanDoActionOnClosestHit() || CanDoActionOnAllHits();
        public bool CanDoActionOnClosestHit() => ActionOnClosestHit != null;
        public bool CanDoActionOnAllHits() => ActionOnAllHits != null;

        public void OnAction() => Action?.Invoke();
        public void OnActionOnClosestHit(UniversalRaycastHit p_hit) => ActionOnClosestHit?.Invoke(p_hit);
        public void OnActionOnAllHits(UniversalRaycastHit[] p_hits) => ActionOnAllHits?.Invoke(p_hits);
    }
}
