/*
 * Supplies input to the virtualizing tree. Multi-select and range-select count as pressed while
 * any key in their configurable lists is held, read through the legacy Input API, and cancel is
 * never reported.
 */
using Battlehub.UIControls;
using System.Linq;
using UnityEngine;

namespace XRTwin.RTE.TreeView
{
    public class XRVirtualizingItemsControlInput : VirtualizingItemsControlInputProvider
    {
        [SerializeField]
        public KeyCode[] MultiselectKeys = new KeyCode[] { KeyCode.LeftControl };
        [SerializeField]
        public KeyCode[] RangeselectKeys = new KeyCode[] { KeyCode.LeftShift };

        public override bool IsFunctionalButtonPressed => MultiselectKeys.Any(p_key => Input.GetKey(p_key));
        public override bool IsFunctional2ButtonPressed => RangeselectKeys.Any(p_key => Input.GetKey(p_key));
        public override bool IsCancelButtonDown => false;
    }
}
