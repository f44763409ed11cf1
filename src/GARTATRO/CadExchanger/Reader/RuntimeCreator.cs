/*
 * Turns an already loaded CAD model into Unity objects in two stages. On a BackgroundWorker it
 * checks the model with PolyValidator and, when that check fails, meshes it through BRepFilter
 * under the shared ProgressStatus. The completion handler then checks for cancellation or a filter
 * error and starts Unity_ObjectFactory.CreateAsync. When ReadProperties is set, the factory fills
 * a GameObject-to-scene-element map that OnFactoryCompleted turns into Properties before reporting
 * success. CancelInternal reaches the factory stage through the m_factory field that the
 * completion handler sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using cadex;

using GARTATRO.CadEx.Data;
using static GARTATRO.CadEx.Exception.ExceptionHandler;
using GARTATRO.CadExchanger.Visitor;
using UnityEngine;

namespace GARTATRO.CadExchanger.Reader
{
    /// <summary>
    /// Runtime version of object creator
    /// </summary>
    public class RuntimeCreator : ObjectCreator
    {
        private Unity_ObjectFactory m_factory;

        private Dictionary<GameObject, ModelData_SceneGraphElement> m_sceneGraphElements;

        private Dictionary<int, PropertiesData> m_properties;
        /// <summary>
        /// Gets the dictionary containing part id as a key and 
        /// path to serialized model as a value. Null if property reading was disabled.
        /// </summary>
        public override Dictionary<int, PropertiesData> Properties
        {
            get
            {
                return m_properties;
            }
        }

        /// <summary>
        /// Method that cancels BRepFilter and Unity_ObjectFactory operations. 
        /// </summary>
        protected override void CancelInternal()
        {
            // Outside PROCESSING there is nothing to stop, so the call returns at once.
            if (ModelState != ObjectCreator.CreationState.PROCESSING)
            {
                return;
            }

            // if Tessellation or Unity_ObjectFactory is in progress, 
            // we need to unregister handlers, otherwise it will lead to unwanted throw / memory corruption.
            // then cancel all ongoing operations.
            if (m_factory != null)
            {
                m_factory.ProgressStatus().Unregister(Observer);
                m_factory.ProgressStatus().Cancel();
                // Clearing the field makes a second cancel skip this block even while the state is
                // still PROCESSING.
                m_factory = null;
            }
        }

        protected override void CreateModelInternal(string p_name, Unity_ObjectFactoryParameters p_parameters, ModelAlgo_BRepMesherParameters p_mesher)
        {
            // A cancel made before this call ends the import here, before any background work
            // starts.
            if (ProgressStatus.WasCanceled())
            {
                Log("ProgressStatus.WasCanceled() catch, canceling import", LogType.Log);

                OnCreationCanceled();
                return;
            }
            var l_polyVisitor = new PolyValidator();

            var l_bgw = new BackgroundWorker();
            l_bgw.DoWork += (p_sender, p_args) =>
            {
                // Runs off the calling thread. The filter is applied only when PolyValidator
                // reports false, and any exception thrown here reaches RunWorkerCompleted as
                // p_args.Error.
                Model.Accept(l_polyVisitor);
                if (!l_polyVisitor.Result())
                {
                    // The second argument is the inverse of UsePolyRepresentation; the scope ties
                    // filter progress to ProgressStatus and is disposed when filtering ends.
                    var lk_filter = new BRepFilter(p_mesher, !UsePolyRepresentation);
                    using (lk_filter.ProgressScope = new Base_ProgressScope(ProgressStatus))
                    {
                        lk_filter.SetProgressRange(Model);
                        Model.ApplyFilter(lk_filter);
                    }
                }
            };
            l_bgw.RunWorkerCompleted += (p_sender, p_args) =>
            {
                // Cancellation is checked before the error, so a cancelled run reports
                // CreationCanceled even if filtering also threw.
                if (ProgressStatus.WasCanceled())
                {
                    Log("ProgressStatus.WasCanceled() catch, canceling import", LogType.Log);
                    OnCreationCanceled();
                    return;
                }
                if (p_args.Error != null)
                {
                    Log("Exception : [" + p_args.Error.Message + "] caught during model filtering, CreationFailed raise", LogType.Error);
                    OnModelCreationFailed(new GARTATRO.CadEx.Exception.ExceptionResponse(p_args.Error.Message));
                    return;
                }
                m_factory = new Unity_ObjectFactory();
                m_factory.SetParameters(p_parameters);
                if (Observer != null)
                {
                    m_factory.SetProgressStatusObserver(Observer);
                }

                try
                {
                    // A fresh map is made on each run but passed only when properties are wanted;
                    // with null, OnFactoryCompleted sets Properties to null.
                    m_sceneGraphElements = new Dictionary<GameObject, ModelData_SceneGraphElement>();
                    if (ReadProperties == true)
                    {
                        m_factory.CreateAsync(Model, p_name, OnFactoryCompleted, m_sceneGraphElements);
                    }
                    else
                        m_factory.CreateAsync(Model, p_name, OnFactoryCompleted, null);
                }
                catch (Base_Exception e)
                {
                    // Only a Base_Exception thrown by the CreateAsync call itself becomes a
                    // CreationFailed response here.
                    Log("Exception : [" + e.Message + "] caught during Unity_ObjectFactory.CreateAsync call, CreationFailed raise", LogType.Error);
                    OnModelCreationFailed(CreateResponse(e));
                }
            };

            l_bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Event handler for Unity_ObjectFactory.CreateAsync callback.
        /// </summary>
        /// <param name="p_object">The unity GameObject returned by Unity_ObjectFactory.CreateAsync call</param>
        private void OnFactoryCompleted(GameObject p_object)
        {
            // Properties are parsed before success is reported, so success handlers can already
            // read them.
            m_properties = ReadProperties ? ParseProperties(m_sceneGraphElements) : null;
            OnModelCreationCompleted(p_object);
        }

        protected override void CreateDrawingInternal(string p_name)
        {
            // Drawings skip the mesh and Unity factory stages; DrawingFactory reports back through
            // the completion, failure and cancel handlers passed to it.
            var l_factory = new DrawingFactory(Model, ProgressStatus);
            l_factory.CreateAsync(p_name, OnDrawingCreationCompleted, OnDrawingCreationFailed, OnCreationCanceled);
        }
    }
}
