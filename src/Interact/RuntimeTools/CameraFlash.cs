/*
 * Fades a white flash on the required Image: each Flash call starts a coroutine that sets the
 * Image to opaque white and lowers its alpha by the frame time until it reaches zero, which takes
 * about one second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Interact.RuntimeTools
{
    [RequireComponent(typeof(Image))]
    public class CameraFlash : MonoBehaviour
    {
        private Image           m_image;

        void Start()
        {
            m_image = GetComponent<Image>();
        }

        public void Flash()
        {
            StartCoroutine(FlashRoutine());
        }

        private IEnumerator FlashRoutine()
        {
            Color m_color = new Color(1f, 1f, 1f, 1f);
            m_image.color = m_color;

            while (m_color.a > 0f)
            {
                m_color.a -= Time.deltaTime;
                m_image.color = m_color;

                yield return null;
            }

            // The last step can leave alpha slightly below zero, so it is set back to exactly
            // zero.
            m_color.a = 0f;
            m_image.color = m_color;
        }
    }
    
}
