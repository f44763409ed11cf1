using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// An additional camera of the Studio scene shown in a pop-up window: the window's label and
    /// rectangle (left, top, width, height in pixels), mono or stereo display, and the camera's pose relative
    /// to the object it follows (parent, or this object without one). The camera itself, Preview,
    /// is built while the component is enabled.
    /// </summary>
    public class CameraOpenGLGenerator : MonoBehaviour
    {
        public string label = "Camera";
        public int width = 640;
        public int height = 480;
        public int left = 0;
        public int top = 0;
        public Transform parent;

        [SerializeField] private bool m_mono = true;
        [SerializeField] private Vector3 m_localPosition = Vector3.zero;
        [SerializeField] private Quaternion m_localRotation = Quaternion.identity;

        public Camera Preview { get; private set; }

        public bool Mono
        {
            get => m_mono;
            set { m_mono = value; UpdatePreview(); }
        }

        public Vector3 LocalPosition
        {
            get => m_localPosition;
            set { m_localPosition = value; UpdatePreview(); }
        }

        public Quaternion LocalRotation
        {
            get => m_localRotation;
            set { m_localRotation = value; UpdatePreview(); }
        }

        private void OnEnable()
        {
            if (Preview == null)
            {
                var l_camera = new GameObject(label);
                l_camera.AddComponent<SerializerCuller>();
                Preview = l_camera.AddComponent<Camera>();
            }
            UpdatePreview();
        }

        private void OnDisable()
        {
            if (Preview != null) Destroy(Preview.gameObject);
            Preview = null;
        }

        private void UpdatePreview()
        {
            if (Preview == null) return;
            Preview.name = label;
            Preview.transform.SetParent(parent != null ? parent : transform, false);
            Preview.transform.localPosition = m_localPosition;
            Preview.transform.localRotation = m_localRotation;
        }
    }
}
