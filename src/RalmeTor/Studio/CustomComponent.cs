/*
 * Each frame, copies the public showMesh and colorValue fields onto the attached MeshRenderer's
 * visibility and material color.
 */
using UnityEngine;

namespace RalmeTor.Studio
{
    public class CustomComponent : MonoBehaviour
    {
        private MeshRenderer meshRenderer;

        private void Awake()
        {
            // Cached once, so a MeshRenderer must be on the same GameObject before Awake.
            meshRenderer = GetComponent<MeshRenderer>();
        }

        private void Update()
        {
            meshRenderer.enabled = showMesh;
            // Reading material gives this renderer its own material instance, so objects that
            // share the material keep their color.
            meshRenderer.material.color = colorValue;
        }


        public bool showMesh = true;
        public int intParam = 3;
        public float floatParam = 1.2f;
        public string stringParam = "hello";
        public bool boolParam = true;
        public Color colorParam = Color.red;
        public Color colorValue = Color.red;
    }
}
