/*
 * Copies each pose of an XdeDisplacementSkeletonDevice onto a matching list of scene transforms
 * every frame, and offers inspector buttons that show or hide the mesh renderers under this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace Interact.XdeExtension
{
    public class XdeDisplacementSkeletonDeviceMonitor : MonoBehaviour
    {
        public XdeDisplacementSkeletonDevice device;
        public List<Transform> nodes = new List<Transform>();

        [InspectorButton("ShowNodes")]
        public bool showNodes;
        [InspectorButton("HideNodes")]
        public bool hideNodes;

        /// <summary>
        /// Reset to default values.
        /// </summary>
        void Reset()
        {
            // Unity calls Reset in the editor when the component is added or reset, so the device
            // defaults to one on the same GameObject.
            device = GetComponent<XdeDisplacementSkeletonDevice>();
        }

        // Update is called once per frame
        void Update()
        {
            // nodes[i] mirrors DeviceData[i]: with 5 nodes and 3 poses, only the first three move;
            // null nodes are skipped.
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] != null
                    && i < device.DeviceData.Count)
                {
                    nodes[i].SetPositionAndRotation(device.DeviceData[i].position,
                        device.DeviceData[i].rotation);
                }
            }
        }

        public void ShowNodes()
        {
            ShowOrHideNodes(true);
        }

        public void HideNodes()
        {
            ShowOrHideNodes(false);
        }

        public void ShowOrHideNodes(bool show)
        {
            // Includes renderers on this object itself as well as on its active children.
            var components = GetComponentsInChildren<MeshRenderer>();
            foreach (var node in components)
            {
                node.enabled = show;
            }
        }
    }
}
