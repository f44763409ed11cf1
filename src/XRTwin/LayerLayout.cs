using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// The scene layers the application moves objects to: parts the raycasts must pass through,
    /// and the layer of selected target previews.
    /// </summary>
    [CreateAssetMenu(fileName = "LayerLayout", menuName = "XRTwin/Layer Layout")]
    public class LayerLayout : ScriptableObject
    {
        [SerializeField] private string m_ignoreRaycastLayer = "Ignore Raycast";
        [SerializeField] private string m_selectLayer = "Default";

        public void IgnoreRaycast(GameObject p_object) => SetLayerRecursively(p_object, m_ignoreRaycastLayer);

        public void Select(GameObject p_object) => SetLayerRecursively(p_object, m_selectLayer);

        private static void SetLayerRecursively(GameObject p_object, string p_layerName)
        {
            if (p_object == null) return;

            int l_layer = LayerMask.NameToLayer(p_layerName);
            foreach (Transform l_transform in p_object.GetComponentsInChildren<Transform>(true))
            {
                l_transform.gameObject.layer = l_layer;
            }
        }
    }
}
