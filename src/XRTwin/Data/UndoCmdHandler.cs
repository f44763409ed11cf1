/*
 * Connects the "undo" and "redo" menu commands to the application's undo service. Validate enables
 * each command only while the service can undo or redo, and Execute forwards the command.
 */
using GARTATRO.RuntimeEditor;

namespace XRTwin.Data
{
    public class UndoCmdHandler : ICommandHandler
    {
        /// <summary>
        /// A new array is built on every read.
        /// </summary>
        public string[] Commands => new string[]
        {
            UNDO_CMD,
            REDO_CMD
        };

        private readonly XRApplication m_application;

        private const string UNDO_CMD = "undo";
        private const string REDO_CMD = "redo";

        public UndoCmdHandler(XRApplication p_application)
        {
            m_application = p_application;
        }

        public bool Validate(MenuItemValidationArgs p_args)
        {
            if (p_args.Command == UNDO_CMD)
            {
                return m_application.XRUndoService.CanUndo;
            }
            if (p_args.Command == REDO_CMD)
            {
                return m_application.XRUndoService.CanRedo;
            }

            // Any other command is reported as unavailable; Execute ignores it.
            return false;
        }

        public void Execute(string p_cmd)
        {
            switch (p_cmd)
            {
                case UNDO_CMD:
                    m_application.XRUndoService.Undo();
                    break;

                case REDO_CMD:
                    m_application.XRUndoService.Redo();
                    break;
            }
        }
    }
}
