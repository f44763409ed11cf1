using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    public class ToggleImage : MonoBehaviour
    {
        /// <summary>
        /// Represent up and down sprites
        /// </summary>
        [SerializeField] 
        private List<Sprite> m_sprites = new List<Sprite>();

        /// <summary>
        /// Simple wrapping for toggle handling
        /// </summary>
        private UnityEngine.UI.Toggle m_toggle;

        private void Start()
        {
            // Also searches this object itself. ChangeState relies on this lookup having run.
            m_toggle = GetComponentInParent<UnityEngine.UI.Toggle>();
        }

        public void ChangeState()
        {
            // Index 0 is the sprite for the off state and index 1 is the sprite for the on state,
            // so the list needs at least two entries.
            if (!m_toggle.isOn)
            {
                // Each sprite is paired with a fixed size, so any change to a sprite also needs
                // its matching size changed.
                GetComponent<Image>().sprite = m_sprites[0];
                //Quick fix for weird indentation
                GetComponent<RectTransform>().sizeDelta = new Vector2(22, 23);
            }
            else
            {
                GetComponent<Image>().sprite = m_sprites[1];
                //Quick fix for weird indentation
                GetComponent<RectTransform>().sizeDelta = new Vector2(16, 23);
            }
            
        }
    }
}
