/*
 * Assigns the given material to the Renderer on this same GameObject, which must have one.
 */
using UnityEngine;

namespace Interact.Ergonomics
{
    public partial class PlatformMaterialHandler : MonoBehaviour
    {
        public void SetMaterial(Material p_material)
        {
            var l_renderer = GetComponent<Renderer>();
            l_renderer.material = p_material;
        }
    }
}
