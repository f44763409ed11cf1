/*
 * Draws timeline items as meshes into the command buffer of a camera component. Init attaches that
 * component, UpdateGraphics stores the view and scroll values and a snapshot of the items, and the
 * refresh handler turns each item's visible time span into a quad transform and records a
 * DrawMesh. Start must have run, and Init must have been called, before UpdateGraphics. Otherwise
 * the stored arguments or the camera component are still null.
 */
namespace GARTATRO.RuntimeEditor
{
    using Battlehub.RTCommon;
    using UnityEngine;
    using UnityEngine.Rendering;
    using System.Linq;

    public class TimelineRenderer : MonoBehaviour
    {
        Camera camera;

        RTECamera rteCamera;

        protected virtual void Start()
        {
            m_updateGraphicsArgs = new UpdateGraphicsArgs();
        }

        /// <summary>
        /// Removes any earlier camera component and its handler first, so a repeated Init does not
        /// leave two components drawing.
        /// </summary>
        public void Init(Camera p_camera)
        {
            if (rteCamera) { rteCamera.CommandBufferRefresh -= OnCommandBufferRefresh; Destroy(rteCamera); rteCamera = null; }
            camera = p_camera;
            rteCamera = camera.gameObject.AddComponent<RTECamera>();
            rteCamera.Event = CameraEvent.BeforeImageEffects;
            rteCamera.CommandBufferRefresh += OnCommandBufferRefresh;
        }

        void OnDestroy()
        {
            if (rteCamera) { rteCamera.CommandBufferRefresh -= OnCommandBufferRefresh; Destroy(rteCamera); rteCamera = null; }
        }

        private UpdateGraphicsArgs m_updateGraphicsArgs;

        /// <summary>
        /// Holds the values from the most recent UpdateGraphics for the refresh handler to read.
        /// </summary>
        private class UpdateGraphicsArgs
        {
            public Vector2 viewportSize;

            public Vector2 contentSize;

            public Vector2 normalizedOffset;

            public Vector2 normalizedSize;

            public Vector2 interval;

            public ITimelineDrawable[] drawableObjects;

            public bool reverseOrder;
        }

        public void UpdateGraphics(Vector2 p_viewportSize, 
                                    Vector2 p_contentSize, 
                                    Vector2 p_normalizedOffset, 
                                    Vector2 p_normalizedSize, 
                                    Vector2 p_interval, 
                                    System.Collections.Generic.IEnumerable<ITimelineDrawable> p_drawableObjects, 
                                    bool p_reverseOrder = true)
        {
            m_updateGraphicsArgs.viewportSize = p_viewportSize;
            m_updateGraphicsArgs.contentSize = p_contentSize;
            m_updateGraphicsArgs.normalizedOffset = p_normalizedOffset;
            m_updateGraphicsArgs.normalizedSize = p_normalizedSize;
            m_updateGraphicsArgs.interval = p_interval;
            // Copies the sequence into an array, so later changes to the caller's collection are
            // not seen until the next UpdateGraphics.
            m_updateGraphicsArgs.drawableObjects = p_drawableObjects.ToArray();
            m_updateGraphicsArgs.reverseOrder = p_reverseOrder;
            rteCamera.RefreshCommandBuffer();
        }

        protected virtual void OnCommandBufferRefresh(IRTECamera p_camera)
        {
            Vector2 _viewportSize = m_updateGraphicsArgs.viewportSize;
            Vector2 _contentSize = m_updateGraphicsArgs.contentSize;
            // Half the viewport's width-to-height ratio is the left edge in units where the
            // viewport height is 1. For a 400x100 viewport the ratio is 4, so the edges are at -2
            // and +2.
            float _viewportRatio = _viewportSize.x/_viewportSize.y;

            _viewportRatio *= .5f;
            // The time at the left edge of the view. With content 1000, viewport 400 and offset
            // 0.5, this is 300, so times 300 to 700 are visible.
            float _contentOffset = (_contentSize.x - _viewportSize.x) * m_updateGraphicsArgs.normalizedOffset.x;

            // Records the draws from the last item to the first, reversing their order in the
            // command buffer.
            if(m_updateGraphicsArgs.reverseOrder)
            {
                for (int i = m_updateGraphicsArgs.drawableObjects.Length - 1; i >= 0; --i)
                {
                    // Clips the item to the visible span. An item starting at 250 and lasting 200
                    // gives the span 300 to 450: 150 long, so a scale of 1.5.
                    var _TimeOrigin = Mathf.Max(m_updateGraphicsArgs.drawableObjects[i].OriginTime, _contentOffset);
                    var _TimeEnd = Mathf.Min(m_updateGraphicsArgs.drawableObjects[i].OriginTime + m_updateGraphicsArgs.drawableObjects[i].Duration, _contentOffset + _viewportSize.x);
                    float _CroppedTime = _TimeEnd - _TimeOrigin;
                    float _Scale = _CroppedTime/_viewportSize.y;
                    // The clamp to 0 puts items that start before the view at its left edge. In
                    // the example, 250-300 clamps to 0.
                    float _Origin = Mathf.Clamp(m_updateGraphicsArgs.drawableObjects[i].OriginTime - _contentOffset, 0, m_updateGraphicsArgs.drawableObjects[i].OriginTime) / _viewportSize.y;

                    // Centres the quad: half its width plus its left edge, minus half the
                    // viewport. In the example this is 0.75+0-2=-1.25, so its left edge sits at
                    // -2.
                    Vector3 _Position = new Vector3((_Scale * .5f) + _Origin - _viewportRatio, 0, 2);
                    Vector3 _Scaling = new Vector3(_Scale, .5f, 1);

                    ITimelineDrawable _GraphicsObject;
                    Matrix4x4 _GraphicsMatrix;

                    // The item may change the position and scale, and returns the drawable whose
                    // mesh and material are used.
                    _GraphicsObject = m_updateGraphicsArgs.drawableObjects[i].ProcessDrawable(_Position, Quaternion.identity, _Scaling, out _GraphicsMatrix);

                    rteCamera.CommandBuffer.DrawMesh(_GraphicsObject.Graphics, _GraphicsMatrix, _GraphicsObject.Material, 0);
                }
            }
            else
            {
                // Same placement as above, but recorded from the first item to the last.
                for (int i = 0; i < m_updateGraphicsArgs.drawableObjects.Length; ++i)
                {
                    var _TimeOrigin = Mathf.Max(m_updateGraphicsArgs.drawableObjects[i].OriginTime, _contentOffset);
                    var _TimeEnd = Mathf.Min(m_updateGraphicsArgs.drawableObjects[i].OriginTime + m_updateGraphicsArgs.drawableObjects[i].Duration, _contentOffset + _viewportSize.x);
                    float _CroppedTime = _TimeEnd - _TimeOrigin;
                    float _Scale = _CroppedTime/_viewportSize.y;
                    float _Origin = Mathf.Clamp(m_updateGraphicsArgs.drawableObjects[i].OriginTime - _contentOffset, 0, m_updateGraphicsArgs.drawableObjects[i].OriginTime) / _viewportSize.y;

                    Vector3 _Position = new Vector3((_Scale * .5f) + _Origin - _viewportRatio, 0, 2);
                    Vector3 _Scaling = new Vector3(_Scale, .5f, 1);

                    ITimelineDrawable _GraphicsObject;
                    Matrix4x4 _GraphicsMatrix;

                    _GraphicsObject = m_updateGraphicsArgs.drawableObjects[i].ProcessDrawable(_Position, Quaternion.identity, _Scaling, out _GraphicsMatrix);

                    rteCamera.CommandBuffer.DrawMesh(_GraphicsObject.Graphics, _GraphicsMatrix, _GraphicsObject.Material, 0);
                }
            }
        }
    }
}
