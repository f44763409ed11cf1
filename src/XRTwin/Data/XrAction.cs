/*
 * Base for undoable actions: its constructor registers the subclass's Undo, Redo and
 * OnRecordDestroyed as the handlers the undo service calls for records of type T. XRUndoService
 * must therefore be resolvable through IOC before any action is created.
 */
using Battlehub.RTCommon;

using LS.Undo;


namespace XRTwin.Data
{
    public abstract class XRAction<T> where T : IRecord
    {
        protected XRAction()
        {
            XRUndoService l_xRUndoService = IOC.Resolve<XRUndoService>();
            l_xRUndoService.RegisterUndoAction<T>(Undo);
            l_xRUndoService.RegisterRedoAction<T>(Redo);
            l_xRUndoService.RegisterRemovedAction<T>(OnRecordDestroyed);
        }

        protected abstract void Undo(T p_record);
        protected abstract void Redo(T p_record);
        protected abstract void OnRecordDestroyed(T p_record);
    }
}
