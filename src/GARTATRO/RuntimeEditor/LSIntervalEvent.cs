/*
 * Declares a UnityEvent whose listeners receive an LSInterval argument.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GARTATRO.RuntimeEditor
{
    public class LSIntervalEvent : UnityEvent<LSInterval>
    {
    }
}
