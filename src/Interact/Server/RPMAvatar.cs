/*
 * Moves each skinned mesh under an avatar onto layer 11 if its object name contains Eye, Head,
 * Face, Glasses, Hair or Teeth. Other renderers keep their layer.
 */
using UnityEngine;

namespace Interact.Server
{
    public static class RPMAvatar
    {

        public static void CullHead(GameObject p_avatar)
        {
            SkinnedMeshRenderer[] renderers = p_avatar.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach(SkinnedMeshRenderer renderer in renderers)
            {
                // Matching is a case-sensitive substring test, so a name such as "EyeLeft"
                // matches.
                if (
                    renderer.gameObject.name.Contains("Eye") ||
                    renderer.gameObject.name.Contains("Head") ||
                    renderer.gameObject.name.Contains("Face") ||
                    renderer.gameObject.name.Contains("Glasses") ||
                    renderer.gameObject.name.Contains("Hair") ||
                    renderer.gameObject.name.Contains("Teeth")
                    )
                {
                    renderer.gameObject.layer = 11;
                } 
            }
        }

    }
}
