using System.Linq;
using UnityEngine;

namespace Interact.Immersion.DesktopNavigation
{
    /// <summary>
    /// This class contains all the functions necessary to calculate the path of the focus on the object.
    /// </summary>
    public static class Focus
    {
        /// <summary>
        /// Calculates a focus point.
        /// </summary>
        /// <param name="p_camera">The camera to get the fov from.</param>
        /// <param name="p_bounds">The bounds containing the object.</param>
        /// <returns>A focus point.</returns>
        public static FocusPoint CalculateFocus(Camera p_camera, Bounds p_bounds)
        {
            // Initialize a boundary with an extent.
            if (p_bounds.extents == Vector3.zero)
            {
                // A zero-size bounds, which CalculateBounds returns when no renderer is found, is
                // treated as a unit cube, so the radius is about 0.87 instead of 0.
                p_bounds.extents = Vector3.one * 0.5f;
            }

            var radius = p_bounds.extents.magnitude;
            var targetPosition = p_bounds.center;

            // The distance at which a sphere of this radius fits the vertical field of view:
            // radius 1 and fov 60 give 1 / sin(30°) = 2.
            var distance = Mathf.Abs(radius / Mathf.Sin(p_camera.fieldOfView * Mathf.Deg2Rad / 2));
            // Keeps the whole sphere beyond the near clip plane; the upper limit is open.
            distance = Mathf.Clamp(distance, p_camera.nearClipPlane + radius, float.PositiveInfinity);

            /* 
             * Stocking the result positions before actually assigning anything avoid a breaking error 
             * with some plugin / view type.
             */
            var closeUpPosition = targetPosition - (distance * p_camera.transform.forward);

            return new FocusPoint
            {
                closeUpPosition = closeUpPosition,
                targetPosition = targetPosition,
                distance = distance,
            };
        }

        /// <summary>
        /// Calculated the position for the focus while panning based on the vertical and horizontal axes rotation.
        /// </summary>
        /// <param name="p_position">The position to be calculated.</param>
        /// <param name="p_right">The right axis.</param>
        /// <param name="p_up">The up axis.</param>
        /// <param name="p_targetPosition">The target position to focus on.</param>
        /// <returns>A new position based off where the target and right and up vector.</returns>
        public static Vector3 CalculatePanFocus(Vector3 p_position, Vector3 p_right, Vector3 p_up, Vector3 p_targetPosition)
        {
            // Only the parts of the offset along the right and up axes are kept, so the camera
            // slides in its view plane without moving forward or back.
            Vector3 directionTopivot = p_targetPosition - p_position;

            // Project the curentPosition in the viewport frame coordinate by both vectors to get translationVector
            Vector3 xAxisTranslation = Vector3.Project(directionTopivot, p_right);
            Vector3 yAxisTranslation = Vector3.Project(directionTopivot, p_up);

            // To calculate the position to the new pivot we need to add the projected vector on x and y axis
            // and add the current Position too.
            Vector3 focusPosition = p_position + xAxisTranslation + yAxisTranslation;

            return focusPosition;
        }

        /// <summary>
        /// Calculates the bounds based off a transform array.
        /// </summary>
        /// <param name="p_targets">The transform array to calculate the bounds from.</param>
        /// <returns>The new bounds calculated from the transforms.</returns>
        public static Bounds CalculateBounds(Transform[] p_targets)
        {
            CalculateBoundsResult result = new CalculateBoundsResult();

            // An empty array gives no renderer, so the result is a zero bounds centered at the
            // origin.
            foreach (var transform in p_targets)
            {
                ProcessBounds(transform, result);
            }

            if (result.initialized)
            {
                return result.bounds;
            }
            else
            {
                // Used when no renderer exists in any hierarchy; the center is the mean of the
                // root positions and the size is zero.
                return new Bounds(CenterPoint(p_targets.Select(p_transform => p_transform.position).ToArray()), Vector3.zero);
            }
        }

        /// <summary>
        /// Calculates the center point of the bounds of several vectors3.
        /// </summary>
        /// <param name="p_points">The point used to calculate the center of the bounds they are in.</param>
        /// <returns>The center of a bounds.</returns>
        private static Vector3 CenterPoint(Vector3[] p_points)
        {
            Vector3 centerPoint = Vector3.zero;

            if (p_points == null || p_points.Length == 0)
            {
                return centerPoint;
            }

            foreach (var point in p_points)
            {
                centerPoint += point;
            }

            return centerPoint / p_points.Length;
        }

        /// <summary>
        /// Recursively processes the bounds of renderers within the hierarchy of a given transform, updating
        /// the specified bounds calculation result.
        /// </summary>
        /// <param name="p_transform">The transform to process.</param>
        /// <param name="p_result">The result where the bounds are stored.</param>
        private static void ProcessBounds(Transform p_transform, CalculateBoundsResult p_result)
        {
            // Get the renderer component of current transform.
            var renderer = p_transform.GetComponent<Renderer>();
            // Only a Renderer adds bounds; objects without one still have their children searched.
            if (renderer != null)
            {
                AddRendererBounds(renderer, p_result);
            }

            // Process the enfant transform, if any.
            foreach (Transform child in p_transform)
            {
                ProcessBounds(child, p_result);
            }
        }

        /// <summary>
        /// Encapsulates the bounds of a renderer into the calculation result.
        /// </summary>
        /// <param name="p_renderer">The renderer component to get bounds from.</param>
        /// <param name="p_result">The bounds calculation to encapsulate renderer bounds into.</param>
        private static void AddRendererBounds(Renderer p_renderer, CalculateBoundsResult p_result)
        {
            // Get the renderer bounds
            var rendererBounds = p_renderer.bounds;

            // If not initialized, initialize the bounds with the renderer bounds
            if (!p_result.initialized)
            {
                // The first renderer's bounds are copied rather than encapsulated, so the default
                // bounds at the origin never stretch the result.
                p_result.bounds = rendererBounds;
                p_result.initialized = true;
            }
            else
            {
                // If already initialized, encapsulate the renderer bounds with the current bounds
                p_result.bounds.Encapsulate(rendererBounds);
            }
        }

        /// <summary>
        /// A reference type, so the recursive calls all update one shared result.
        /// </summary>
        private class CalculateBoundsResult
        {
            public Bounds bounds;
            public bool initialized;
        }

        internal static float EaseOutCubic(float p_progress)
        {
            // Maps progress 0..1 to 0..1 and slows near the end: 0.5 gives -0.125 + 1 = 0.875.
            return --p_progress * p_progress * p_progress + 1;
        }
    }
}
