/*
 * Obsolete viewer kept only to migrate scenes. It logs a warning on Start, and its Convert button
 * adds an XdeColliderViewer with the same monitor and collision color, then removes itself
 * immediately.
 */
using System;

using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Collision;

namespace RalmeTor.Ergo
{
    [Obsolete("Deprecated: you should use XdeCollisionViewer instead.")]
    [AddComponentMenu("")]
    public class XdeSkeletonCollisionViewer : MonoBehaviour
    {
        [InspectorButton(nameof(Convert), Core.BUTTON_CONDITION.NONE)]
        public bool convert;

        public XdeSkeletonCollisionMonitor monitor = null;

        public Color noCollisionColor = Color.white;
        public Color collisionColor = Color.red;

        /// <summary>
        /// DestroyImmediate runs last, after the new viewer has its settings copied.
        /// </summary>
        public void Convert()
        {
            XdeColliderViewer newViewer = gameObject.AddComponent<XdeColliderViewer>();
            newViewer.monitor = monitor;

            newViewer.collisionColor = collisionColor;

            DestroyImmediate(this);
        }

        private void Start()
        {
            Debug.LogWarning(gameObject.name + ": Please update the XdeSkeletonCollisionViewer component in the Inspector.", gameObject);
        }
    }
}
