/*
 * Finds the XdeAsbPart owning this point by checking its own transform, then each ancestor, and
 * caches it in part. When setPartFromHierarchy is true, Awake, Reset and a Part read that finds
 * part null all run this search.
 */
using UnityEngine;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Interest Point")]
    public class XdeAsbInterestPoint : MonoBehaviour
    {
        [HideInInspector]
        public XdeAsbPart part;

        [HideInInspector]
        public bool setPartFromHierarchy = true;

        public XdeAsbPart Part
        {
            get {
                if(part == null)
                    Reset();
                return part;
            }
        }

        protected virtual void Reset()
        {
            if (setPartFromHierarchy)
                SetPart(transform);
        }

        protected virtual void Awake()
        {
            if (setPartFromHierarchy)
                SetPart(transform);
        }

        public void SetPart(Transform t)
        {
            if (t == null)
                return;

            part = t.GetComponent<XdeAsbPart>();

            if(part == null)
            {
                // Climbs one level per call; at the root, parent is null, so part stays null.
                SetPart(t.parent);
            }
        }
    }
}
