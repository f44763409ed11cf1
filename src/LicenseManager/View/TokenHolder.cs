/*
 * Shows one token as a name label and an icon, and stores its description and Theme for other code
 * to read. The Color setter tints the label through a GameObject extension and sets the icon color
 * directly. Pointer enter and pointer press turn the outline image on, and pointer exit turns it
 * off.
 */
using LicenseManager.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LicenseManager.View
{
    public class TokenHolder : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerExitHandler
    {
        [SerializeField]
        private TMP_Text m_tokenName;
        [SerializeField]
        private Image m_icon;
        [SerializeField]
        private Image m_outline;

        private bool Outline { set => m_outline.enabled = value; }
        public string Text { set => m_tokenName.text = value; }
        public Color Color
        {
            set
            {
                m_tokenName.gameObject.Color(value);
                m_icon.color = value;
            }
        }
        public Sprite Icon { set => m_icon.sprite = value; }
        public virtual string Description
        {
            get => m_description;
            set => m_description = value;
        }
        protected string m_description;
        /// <summary>
        /// Holds the theme chosen when the token was created; LicenseTokens reads it later to pick
        /// this entry's color.
        /// </summary>
        public Theme State { get; set; }

        #region EVENT SYSTEM
        public void OnPointerEnter(PointerEventData p_eventData)
        {
            Outline = true;
        }

        /// <summary>
        /// A press also shows the outline, so it appears even without a prior enter event. Only
        /// exit hides it.
        /// </summary>
        public void OnPointerDown(PointerEventData p_eventData)
        {
            Outline = true;
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            Outline = false;
        }
        #endregion
    }
}
