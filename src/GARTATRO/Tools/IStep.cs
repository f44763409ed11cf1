/*
 * Gives a step settable enabled and forced flags.
 */
namespace GARTATRO.Tools
{
    public interface IStep
    {
        bool IsEnabled { get; set; }
        bool IsForced { get; set; }
    }
}
