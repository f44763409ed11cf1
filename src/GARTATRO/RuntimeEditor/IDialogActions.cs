using System;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// A dialog content with its own confirm button: the action runs when it is pressed.
    /// </summary>
    public interface IDialogConfirmable
    {
        void AttachConfirmationAction(Action p_action);
    }

    /// <summary>
    /// A dialog content with its own close button.
    /// </summary>
    public interface IDialogCloseable
    {
        void AttachCloseAction(Action p_action);
    }

    /// <summary>
    /// A dialog content with its own cancel button.
    /// </summary>
    public interface IDialogCancelable
    {
        void AttachCancelAction(Action p_action);
    }
}
