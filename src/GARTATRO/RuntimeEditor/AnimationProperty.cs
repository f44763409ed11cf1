/*
 * Component holding two boolean flags that LSRuntimeAnimation animates.
 */
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public class AnimationProperty : MonoBehaviour
    {
        public bool m_interval;

        public bool m_key;
    }
}
