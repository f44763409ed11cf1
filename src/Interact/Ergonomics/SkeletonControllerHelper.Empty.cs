/*
 * Declares no fields or behavior; attaching it only marks a GameObject as carrying this component
 * type.
 */
using UnityEngine;

namespace Interact.Ergonomics
{
    public class SkeletonControllerHelper : MonoBehaviour
    {
    }
}
