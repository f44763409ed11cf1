/*
 * Scene settings for attaching a tracked skeleton through an ART device. The timers and the
 * visibility flag are hidden from the inspector, so they keep their 0.5 and true defaults unless
 * code sets them. skeletonTracker names the tracker whose skeleton, device and tracker component
 * the component's Configure reads.
 */
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/ART Skeleton Smart Attach")]
    public class XdeArtSkeletonSmartAttach : XdeBehaviour
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCArtSkeletonSmartAttach m_art;

        [HideInInspector]
        public float attachTimer = 0.5f;
        [HideInInspector]
        public float detachTimer = 0.5f;
        [HideInInspector]
        public bool detachWhenNotVisible = true;

        public XdeSkeletonTracker skeletonTracker;

        /**************** ACCESSORS ***************/
        public override IUnityComponent UnityComponent
        {
            get
            {
                return m_art;
            }
        }

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_art.RegisterBehaviour(this);
            }
        }

        /**************** PRIVATE METHODS ***************/
        void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor; this picks the
            // tracker on the same GameObject, or null if there is none.
            skeletonTracker = GetComponent<XdeSkeletonTracker>();
        }
    }
}
