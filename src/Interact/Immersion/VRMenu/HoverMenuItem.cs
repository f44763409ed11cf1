using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Interact.Immersion.VRMenu
{
/// <summary>
/// Moves one shared hover image onto whichever item the pointer enters, offset by m_imageOffset in
/// world space.
/// </summary>
public class HoverMenuItem : MonoBehaviour
{
    [SerializeField]
    private Image m_image;
    [SerializeField]
    private Vector3 m_imageOffset;

    /// <summary>
    /// Disables hover image on start.
    /// </summary>
    public void OnEnable()
    {
        m_image.enabled = false;
    }

    /// <summary>
    /// Shows hover image when mouse is on this button.
    /// </summary>
    public void OnPointerEnter(BaseEventData data)
    {
        PointerEventData pointerEventData = (PointerEventData)data;
        m_image.enabled = true;
        // Places the image at the entered object's position, not at this item's position.
        transform.position = pointerEventData.pointerEnter.transform.position + m_imageOffset;
    }

    /// <summary>
    /// Hides hover image when mouse is not on this button.
    /// </summary>
    public void OnPointerExit(BaseEventData data)
    {
        m_image.enabled = false;
    }
}

}
