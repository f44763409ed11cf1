namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Handles the menu commands it lists: the application asks it to validate a command before the
    /// menu enables it, then to execute it.
    /// </summary>
    public interface ICommandHandler
    {
        string[] Commands { get; }
        bool Validate(MenuItemValidationArgs p_args);
        void Execute(string p_command);
    }
}
