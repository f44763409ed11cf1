using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>A button of the shell whose interactable state a subclass may show otherwise.</summary>
    public class UIButton : Button
    {
        public virtual void SetInteractable(bool p_interactable)
        {
            interactable = p_interactable;
        }
    }
}
