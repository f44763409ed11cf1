using UnityEngine;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>A button of the main menu bar: a click opens or closes its menu.</summary>
    public class MainMenuButton : MonoBehaviour, IPointerClickHandler
    {
        public string Text { get; set; }
        public MenuController MenuController { get; set; }

        public void OnPointerClick(PointerEventData p_eventData)
        {
            if (MenuController == null)
            {
                return;
            }
            if (MenuController.IsOpened)
                MenuController.Close();
            else
                MenuController.Open();
        }
    }
}
