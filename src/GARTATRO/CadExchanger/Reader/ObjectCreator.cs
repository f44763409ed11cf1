/*
 * Coordinates an import run that builds a Unity model object, a drawing object, or both from a
 * cadex model, leaving the actual building to subclasses. Create checks the model and the
 * ImportData flags, sets a state for each step and starts the model step, or the drawing step when
 * only that is requested. Subclasses report back through the protected completed and failed
 * callbacks. A finished model chains into the drawing step, and the final outcome raises one
 * public event before the shared name and result are reset. ParseProperties turns scene graph
 * element properties into data keyed by GameObject instance ID.
 */
using cadex;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;
using GARTATRO.CadExchanger.Visitor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.CadExchanger.Reader
{
    /// <summary>
    /// Runs model creation and drawing creation one after another and reports a single success,
    /// failure or cancellation for both.
    /// </summary>
    public abstract class ObjectCreator : IObjectCreator
    {
        /// <summary>
        /// SKIPPED marks a step that was not requested and PROCESSING a requested one; both are set
        /// only in Create. COMPLETED and FAILED are set only by the matching callbacks.
        /// </summary>
        protected enum CreationState
        {
            SKIPPED,
            PROCESSING,
            COMPLETED,
            FAILED,
        }

        public event Action<ImportResult> CreationSucceed;
        public event Action<ExceptionResponse> CreationFailed;
        public event Action CreationCanceled;

        public abstract Dictionary<int, PropertiesData> Properties { get; }
        protected abstract void CancelInternal();
        protected abstract void CreateModelInternal(string p_name,
                                                    Unity_ObjectFactoryParameters p_parameters,
                                                    ModelAlgo_BRepMesherParameters p_mesher);
        protected abstract void CreateDrawingInternal(string p_name);

        /// <summary>
        /// Cleanup does not reset these, so after a run they keep their last values until the next
        /// Create.
        /// </summary>
        private CreationState m_modelCreationState;
        private CreationState m_drawingCreationState;
        /// <summary>
        /// Collects the model and then the drawing across both steps; between runs it is default,
        /// with both fields null.
        /// </summary>
        private ImportResult m_result;
        /// <summary>
        /// Kept so the drawing step, which may start from the model callback, gets the same name
        /// that Create received.
        /// </summary>
        private string m_name;

        protected CreationState ModelState => m_modelCreationState;
        protected CreationState DrawingState => m_drawingCreationState;

        public ModelData_Model Model { get; set; }
        public ProgressObserver Observer { get; set; }
        public Base_ProgressStatus ProgressStatus { get; set; }
        public bool UsePolyRepresentation { get; set; }
        public bool IsVerbose { get; set; }
        public ImportData ImportData { get; set; }
        public bool ReadProperties { get; set; }

        /// <summary>
        /// Model starts empty, so Create fails unless the caller fills or replaces it first.
        /// ImportData and ReadProperties keep their defaults.
        /// </summary>
        protected ObjectCreator()
        {
            Model = new ModelData_Model();
            Observer = null;
            ProgressStatus = null;
            UsePolyRepresentation = false;
            IsVerbose = false;
        }

        /// <summary>
        /// Destroys objects already made for the current run, then lets the subclass stop its own
        /// work.
        /// </summary>
        public void Cancel()
        {
            // m_result is a value type cleared to default, so the fields are null when no run is
            // active.
            if (m_result.model != null)
            {
                UnityEngine.Object.Destroy(m_result.model);
            }

            if (m_result.drawing != null)
            {
                UnityEngine.Object.Destroy(m_result.drawing);
            }

            // Cancel neither raises CreationCanceled nor resets m_result; only OnCreationCanceled
            // does both.
            CancelInternal();
        }

        public void Create(string p_name,
                           Unity_ObjectFactoryParameters p_parameters,
                           ModelAlgo_BRepMesherParameters p_mesher)
        {
            // Checked before any state is set, so an empty model fails synchronously and leaves
            // the step states from the previous run.
            if (Model.IsEmpty())
            {
                Log("Model is empty, creation early return with OnCreationFailed raise", LogType.Error);
                OnCreationFailed(new ExceptionResponse("Model is empty"));
                return;
            }

            m_name = p_name;
            m_result = new ImportResult(ImportData);

            // Both flags may be set. The model is then built first and the drawing starts from
            // OnModelCreationCompleted.
            bool shouldCreateModel = (ImportData & ImportData.Model) == ImportData.Model;
            bool shouldCreateDrawing = (ImportData & ImportData.Drawing) == ImportData.Drawing;

            // With only the Drawing flag, the model is SKIPPED and the drawing PROCESSING, so the
            // else-if branch below starts the drawing directly.
            m_modelCreationState = shouldCreateModel ? CreationState.PROCESSING : CreationState.SKIPPED;
            m_drawingCreationState = shouldCreateDrawing ? CreationState.PROCESSING : CreationState.SKIPPED;

            Log($"Creation start, ModelState : {m_modelCreationState}; DrawingState : {m_drawingCreationState}",
                LogType.Log);

            if (ModelState == CreationState.PROCESSING)
            {
                CreateModelInternal(p_name, p_parameters, p_mesher);
            }
            else if (DrawingState == CreationState.PROCESSING)
            {
                CreateDrawingInternal(p_name);
            }
            else
            {
                // Reached when neither flag is set and both states are SKIPPED.
                Log($"ImportData is {ImportData}, no data to create, early return with OnCreationFailed raise", LogType.Error);
                OnCreationFailed(new ExceptionResponse("ImportData given is None"));
            }
        }

        /// <summary>
        /// Success is reported only after the drawing step too, when it was requested.
        /// </summary>
        protected void OnModelCreationCompleted(GameObject p_model)
        {
            m_result.model = p_model;
            m_modelCreationState = CreationState.COMPLETED;

            // Reads the state Create set, so the drawing runs here only when both flags were
            // requested.
            if (DrawingState == CreationState.PROCESSING)
            {
                CreateDrawingInternal(m_name);
            }
            else
            {
                OnCreationSucceed(m_result);
            }
        }

        /// <summary>
        /// A model failure ends the run, so a requested drawing is never started.
        /// </summary>
        protected void OnModelCreationFailed(ExceptionResponse p_response)
        {
            m_result.model = null;
            m_modelCreationState = CreationState.FAILED;
            OnCreationFailed(p_response);
        }

        protected void OnDrawingCreationCompleted(GameObject p_drawing)
        {
            m_result.drawing = p_drawing;
            m_drawingCreationState = CreationState.COMPLETED;
            // When both steps ran, m_result already holds the model from OnModelCreationCompleted,
            // so the success result carries both objects.
            OnCreationSucceed(m_result);
        }

        protected void OnDrawingCreationFailed(ExceptionResponse p_response)
        {
            m_result.drawing = null;
            m_drawingCreationState = CreationState.FAILED;
            OnCreationFailed(p_response);
        }

        /// <summary>
        /// The subscribers get the result before Cleanup resets it.
        /// </summary>
        private void OnCreationSucceed(ImportResult p_result)
        {
            CreationSucceed?.Invoke(p_result);
            Cleanup();
        }

        /// <summary>
        /// Protected so subclasses can report failures that do not belong to either step; Create
        /// also uses it.
        /// </summary>
        protected void OnCreationFailed(ExceptionResponse p_exception)
        {
            CreationFailed?.Invoke(p_exception);
            Cleanup();
        }

        /// <summary>
        /// Raises CreationCanceled, then resets the state.
        /// </summary>
        protected void OnCreationCanceled()
        {
            CreationCanceled?.Invoke();
            Cleanup();
        }

        private void Cleanup()
        {
            #region Reset ivars
            m_name = string.Empty;
            // Resetting to default nulls both fields, which the null checks in Cancel rely on.
            m_result = default(ImportResult);
            #endregion
        }

        protected void Log(string p_message, LogType p_type)
        {
            // Prefixes the concrete subclass name, e.g. "[SomeCreator] Creation start, …".
            string message = $"[{GetType().Name}] {p_message}";
            if (IsVerbose)
            {
                // Nothing is logged unless IsVerbose is set. LogType values other than Error, Log
                // and Warning match no case and are dropped silently.
                switch (p_type)
                {
                    case LogType.Error:
                        UnityEngine.Debug.LogError(message);
                        break;
                    case LogType.Log:
                        UnityEngine.Debug.Log(message);
                        break;
                    case LogType.Warning:
                        UnityEngine.Debug.LogWarning(message);
                        break;
                }
            }
        }

        /// <summary>
        /// Keyed by GameObject instance ID. One visitor is reused, so ClaimData has to hand over
        /// and reset its data for each element.
        /// </summary>
        protected Dictionary<int, PropertiesData> ParseProperties(
            Dictionary<UnityEngine.GameObject, ModelData_SceneGraphElement> p_elements)
        {
            var parsedProps = new Dictionary<int, PropertiesData>();
            var visitor = new PropertiesVisitor();

            foreach (var (go, sge) in p_elements)
            {
                // Elements without properties get no entry, so lookups by instance ID must handle
                // a missing key.
                if (sge.Properties() != null)
                {
                    sge.Properties().Accept(visitor);
                    parsedProps.Add(go.GetInstanceID(), visitor.ClaimData());
                }
            }

            return parsedProps;
        }
    }
}
