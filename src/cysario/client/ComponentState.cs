/*
 * Holds a component's raw state bytes and a bounding box given as minimum corner plus size.
 */
using UnityEngine;

namespace cysario.client
{
    class ComponentState
    {
        public byte[] state;
        public Vector3 bounding_box_min;
        public Vector3 bounding_box_size;
    }
}
