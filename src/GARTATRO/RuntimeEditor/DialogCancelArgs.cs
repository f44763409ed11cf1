/*
 * Holds a single Cancel flag that starts false, for a receiver to set.
 */
namespace GARTATRO.RuntimeEditor
{
    public class DialogCancelArgs
    {
        public bool Cancel = false;
    }
}
