using cadex;

using System;
using System.Collections.Generic;

using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;

namespace GARTATRO.CadExchanger.Reader
{
    /// <summary>
    /// Interface for object creator.
    /// Tries to load CAD file and convert it to object.
    /// </summary>
    public interface IObjectCreator
    {
        /// <summary>
        /// Event to register for success import result.
        /// </summary>
        event Action<ImportResult> CreationSucceed;

        /// <summary>
        /// Event to register for notify that something was wrong during import.
        /// </summary>
        event Action<ExceptionResponse> CreationFailed;

        /// <summary>
        /// Event to register when import was canceled manually or inside inner function.
        /// </summary>
        event Action CreationCanceled;

        /// <summary>
        /// The instance of CAD model.
        /// </summary>
        ModelData_Model Model
        {
            get;
            set;
        }

        /// <summary>
        /// The instance of custom observer.
        /// </summary>
        ProgressObserver Observer
        {
            get;
            set;
        }

        /// <summary>
        /// The instance of observer status.
        /// </summary>
        Base_ProgressStatus ProgressStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Passed inverted to BRepFilter as its second argument when a model has to be meshed.
        /// </summary>
        bool UsePolyRepresentation
        {
            get;
            set;
        }

        /// <summary>
        /// Whether to enable logging.
        /// </summary>
        bool IsVerbose
        {
            get;
            set;
        }
        /// <summary>
        /// Import settings carried alongside the model for this creator.
        /// </summary>
        ImportData ImportData
        {
            get;
            set;
        }

        /// <summary>
        /// Whether to read model properties.
        /// </summary>
        bool ReadProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the dictionary containing part id as a key and serialized model properties as a value. Null if property reading was disabled.
        /// </summary>
        Dictionary<int, PropertiesData> Properties
        {
            // Set once creation completes; read only after CreationSucceed.
            get;
        }

        /// <summary>
        /// Cancel import operation.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Main method to start model creation process.
        /// Apply mesher parameters and convert CAD model to object structure.
        /// </summary>
        /// <param name="p_name">Object Name.</param>
        /// <param name="p_parameters">Parameters to configure CAD factory.</param>
        /// <param name="p_mesher">Parameters to configure model mesher.</param>
        void Create(string p_name, Unity_ObjectFactoryParameters p_parameters, ModelAlgo_BRepMesherParameters p_mesher);
    }
}
