namespace Interact.Immersion.Modes {

    /// <summary>
    /// This mode is never usable by the user.
    /// It automatically handles the switch to this mode when the user quit the previous
    /// one without selecting another mode. The <see cref="VRMenu.ModeController"/> handles
    /// the transparency and position of the menu to have the menu in the hands but not visible.
    /// </summary>
    public class NoneMode : Mode {
        /// <summary>
        /// Name of the associated input map.
        /// </summary>
        public override string InputMapName { get; protected set; } = "None";

        /// <summary>
        /// Both hooks are empty; the menu controller does the work when switching to this mode.
        /// </summary>
        protected override void OnEnableMode() { }

        protected override void OnDisableMode() { }

    }
}
