/*
 * Exposes a GameObject's mesh, scale and a per-object ID for intersection tests, and raises events
 * when the intersection state flips. SetIntersection is edge-triggered: it changes the intersects
 * flag and fires On or Off only when the value actually changes.
 */
using UnityEngine;
using cysario.unity.octopcl.bindings;

namespace cysario.unity
{
    public class OctopclMeshCollider : MonoBehaviour
    {
        public delegate void IntersectTriggerOnEvent();
        public delegate void IntersectTriggerOffEvent();

        [ShowOnly]
        public bool intersects = false;

        public event IntersectTriggerOnEvent IntersectTriggerOn;
        public event IntersectTriggerOffEvent IntersectTriggerOff;


        /// <summary>
        /// Only a MeshFilter is required; it does not check whether that filter holds a mesh.
        /// </summary>
        public bool Valid()
        {
            if (GetComponent<MeshFilter>() == null)
            {
                return false;
            }
            return true;    // can be computed from faces
        }

        // used as uits for internal mesh refrences
        public int MeshUID()
        {
            // The GameObject's instance ID is unique among live objects during a session, so it
            // can tell meshes apart.
            return this.gameObject.GetInstanceID();
        }

        public Mesh Mesh()
        {
            if (Valid())
            {
                // sharedMesh is the asset that all users of the mesh share, so editing it affects
                // all of them.
                return GetComponent<MeshFilter>().sharedMesh;
            }
            return null;
        }

        // get the object scale
        public Vector3 Scale()
        {
            if (Valid())
            {
                // lossyScale is the world scale, including parent scaling.
                return this.gameObject.transform.lossyScale;
            }
            return Vector3.one;
        }

        // Set the current intersection flag
        public void SetIntersection(bool on)
        {
            // Calling twice with the same value fires nothing, because each branch requires the
            // state to change.
            if (!on && intersects)
            {
                intersects = on;
                if (IntersectTriggerOff != null)
                {
                    IntersectTriggerOff();
                }
            }
            if (on && !intersects)
            {
                intersects = on;

                if (IntersectTriggerOn != null)
                {
                    IntersectTriggerOn();
                }
            }
        }
    }
}
