/*
 * Runs one CAD import at a time. Import activates the license and starts a background read of the
 * file into a model. When the worker completes, a non-empty model is optionally simplified and
 * handed to the creator together with the factory and mesher parameters. The creator's success and
 * failure callbacks, wired in the constructor, post-process the result and raise ImportSucceed or
 * ImportFailed. A fresh progress status per import is shared by reader, creator and observer, and
 * m_isImporting covers the span from starting the read until a success, a failure or an empty
 * model ends it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;
using GARTATRO.CadExchanger;
using GARTATRO.CadExchanger.Importer;
using GARTATRO.CadExchanger.Reader;
using GARTATRO.Tools;
using UnityEngine;

namespace GARTATRO.CadEx
{
	public class CadexModelImporter<T, TI> : IModelImporter where T : IObjectCreator, new() where TI : IInitializationStrategy, new()
	{
		/// <summary>
		/// Recreated for every import in ParseFileAsync and null until the first one, which is why
		/// CancelImport checks it.
		/// </summary>
		private cadex.Base_ProgressStatus m_status;
		private readonly ProgressObserver m_observer;
		private readonly IInitializationStrategy m_initializer;
		private readonly FileReader m_reader;
		private readonly IObjectCreator m_creator;
		private bool m_isImporting;
		private MeshQuality m_quality;
		private readonly cadex.Unity_ObjectFactoryParameters m_parameters;
		private readonly cadex.ModelAlgo_BRepMesherParameters m_mesher;
		/// <summary>
		/// Last angle set through AngularDeflection, kept in radians so HIGH quality can restore
		/// it; for example, 20 degrees is stored as about 0.349.
		/// </summary>
		private double m_angular;
		/// <summary>
		/// Last chordal deflection set through ChordalDeflection, restored when MeshQuality is set
		/// to HIGH.
		/// </summary>
		private double m_chordal;
		private string[] m_supportedFormat;

		/// <summary>
		/// Event fired when the import is finished successfully
		/// </summary>
		public event Action<ImportResult> ImportSucceed;

		/// <summary>
		/// Event fired when the import is finished with error
		/// </summary>
		public event Action<ExceptionResponse> ImportFailed;

		public string[] SupportedFormats
		{
			get { return m_supportedFormat; }
		}

		public bool IsImporting
		{
			get { return m_isImporting; }
		}

		public bool SubprocessMode
		{
			// Reads and writes the library's default settings object rather than a per-instance
			// field, so the value is shared with anything else using those defaults; true is the
			// fallback when nothing is stored.
			get { return cadex.Base_Settings.Default().BoolValue(cadex.Base_Settings.Id.TransmitFileReadingCommands_SM, true); }
			set { cadex.Base_Settings.Default().SetValue(cadex.Base_Settings.Id.TransmitFileReadingCommands_SM, value); }
		}
		
		public bool IsZup { get; set; }
		public bool UseSimplifier { get; set; }

		public bool IsVerbose
		{
			get { return m_creator.IsVerbose; }
			set { m_creator.IsVerbose = value; }
		}

		public Shader ModelShader
		{
			get { return m_parameters.Shader(); }
			set { m_parameters.SetShader(value); }
		}

		public bool ImportInformation
		{
			get { return m_parameters.ImportPMI(); }
			set { m_parameters.SetImportPMI(value); }
		}

		public float ScaleFactor
		{
			get { return m_parameters.ScaleFactor(); }
			set { m_parameters.SetScaleFactor(value); }
		}

		public bool MergeVertices
		{
			get { return m_parameters.MeshOptimization(); }
			set { m_parameters.SetMeshOptimization(value); }
		}

		public bool MergeTriangleSets
		{
			get { return m_parameters.MergeTriangleSets(); }
			set { m_parameters.SetMergeTriangleSets(value); }
		}

		public bool CreateLODs
		{
			get { return m_parameters.ImportLODs(); }
			set { m_parameters.SetImportLODs(value); }
		}

		public bool UsePolyRepresentation
		{
			get { return m_creator.UsePolyRepresentation; }
			set { m_creator.UsePolyRepresentation = value; }
		}

		public MeshQuality MeshQuality
		{
			get { return m_quality; }
			set
			{
				m_quality = value;
				// The lower levels use absolute chordal deflection (relative mode is off) and an
				// angular limit so large that it never applies. HIGH reapplies the last values
				// stored by the deflection setters, and the lower levels leave those values untouched.
				switch (m_quality)
				{
					case MeshQuality.VERY_LOW:
						// This is in degrees, converted to about 1745329 radians.
						m_mesher.SetAngularDeflection(Math.PI * 100000000 / 180.0);
						m_mesher.SetChordalDeflection(2.0);
						break;
					case MeshQuality.LOW:
						m_mesher.SetAngularDeflection(Math.PI * 100000000 / 180.0);
						m_mesher.SetChordalDeflection(0.5);
						break;
					case MeshQuality.MEDIUM:
						m_mesher.SetAngularDeflection(Math.PI * 100000000 / 180.0);
						m_mesher.SetChordalDeflection(0.1);
						break;
					case MeshQuality.HIGH:
						m_mesher.SetAngularDeflection(m_angular);
						m_mesher.SetChordalDeflection(m_chordal);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// The setter converts degrees to radians and the getter converts back, so writing 20 reads
		/// back as 20; after a lower MeshQuality the getter returns 100000000.
		/// </summary>
		public double AngularDeflection
		{
			get { return 180.0 * m_mesher.AngularDeflection() / Math.PI; }
			set
			{
				m_angular = Math.PI * value / 180.0;
				m_mesher.SetAngularDeflection(m_angular);
			}
		}

		public double ChordalDeflection
		{
			get { return m_mesher.ChordalDeflection(); }
			set
			{
				m_chordal = value;
				m_mesher.SetChordalDeflection(value);
			}
		}

		public bool ReadProperties
		{
			get { return m_creator.ReadProperties; }
			set { m_creator.ReadProperties = value; }
		}
		
		public bool AdaptToUnityCoordinates
		{
			get { return m_parameters.AdaptToUnityCoordinateSystem(); }
			set { m_parameters.SetAdaptToUnityCoordinateSystem(value); }
		}

		public Dictionary<int, PropertiesData> Properties { get; private set; }

		public CadexModelImporter()
		{
			m_status = null;
			m_supportedFormat = GARTATRO.CadExchanger.Reader.ReaderFactory.GetSupportedFormats();
			ToggleExceptions(true);
			
			m_observer = new ProgressObserver();
			m_observer.SetAllNotifyingThreads();

			m_initializer = new TI();
			m_reader = new FileReader();
			m_creator = new T()
			{
				Observer = m_observer
			};

			m_creator.CreationSucceed += OnImportSucceed;
			m_creator.CreationFailed += OnImportFailed;

			m_isImporting = false;
			// The factory and mesher parameters must exist before the property setters at the end
			// of the constructor run, because those setters write straight into them.
			m_parameters = new cadex.Unity_ObjectFactoryParameters();
			m_parameters.SetAdaptToUnityCoordinateSystem(true);
			m_parameters.SetLODsCulledTransitionValue(0.02f);
			m_parameters.SetMeshOptimization(true);
			m_parameters.SetMergeTriangleSets(false);
			m_parameters.SetImportPMI(false);

			m_mesher = new cadex.ModelAlgo_BRepMesherParameters();
			// Chordal deflection values are therefore absolute rather than relative.
			m_mesher.SetIsRelativeChordalDeflection(false);
			
			// Going through the properties also stores these values in m_angular and m_chordal, so
			// HIGH quality restores 20 degrees and 0.004 until a caller changes them; MeshQuality
			// itself is not set here.
			AngularDeflection = 20.0;
			ChordalDeflection = 0.004;
			SubprocessMode = false;
			IsZup = true;

			UseSimplifier = false;
		}

		public void TrackProgress(Action<float> p_progressHandler)
		{
			if (p_progressHandler != null)
			{
				m_observer.ProgressUpdated += p_progressHandler;
			}
		}

		public void UnTrackProgress(Action<float> p_progressHandler)
		{
			if (p_progressHandler != null)
			{
				m_observer.ProgressUpdated -= p_progressHandler;
			}
		}

		/// <summary>
		/// Cancels the creator and the current status, then detaches the observer from that status;
		/// the observer's cancel flag is set and cleared again within this call, leaving it ready
		/// for the next import.
		/// </summary>
		public void CancelImport()
		{
			m_creator.Cancel();
			m_observer.Cancel();
			if (m_status != null)
			{
				m_status.Cancel();
				m_status.Unregister(m_observer);
			}
			m_observer.Reset();
		}

		private void ToggleExceptions(bool p_enabled)
		{
			ExceptionHandler.EnableExceptions(p_enabled);
		}

		public void Import(string p_filepath, ImportData p_importData)
		{
			// Returns before initialization or license activation; neither this case nor a failed
			// activation raises ImportFailed or changes IsImporting.
			if (p_importData == ImportData.None)
			{
				Debug.LogError("ImportData is None, import canceled");
				return;
			}
			// The strategy is initialized and the requested data handed to the creator before
			// activation, so both happen even when activation then fails.
			m_initializer.Initialize();
			m_creator.ImportData = p_importData;
			var activated = cadex.LicenseManager.Activate(LicenseKey.Value());
			if (!activated)
			{
				Debug.LogError("Failed to activate CAD Exchanger license.");
				return;
			}
			ParseFileAsync(p_filepath);
		}

		private void ParseFileAsync(string p_cadFileName)
		{
			// A new status per import, shared by reader and creator, so progress from both reading
			// and object creation reaches the observer and its ProgressUpdated handlers.
			m_status = new cadex.Base_ProgressStatus();
			m_status.Register(m_observer);
			m_reader.ProgressStatus = m_status;
			m_creator.ProgressStatus = m_status;
			// Set before the worker starts, so IsImporting is already true when this method
			// returns.
			m_isImporting = true;
			var backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += (p_sender, p_args) =>
			{
				ExceptionResponse message;
				// DoWork runs on the worker's thread, so on a read failure ImportFailed is raised
				// from that thread rather than from the completion handler.
				if (!m_reader.Read(p_cadFileName, out message))
				{
					OnImportFailed(message);
					return;
				}
		
				// A successful read can still return a message, which is only logged as a warning.
				if (!string.IsNullOrEmpty(message.Message))
				{
					LogWarning(message.Message + " :\n" + message.AdditionalInfos);
				}
			};
			backgroundWorker.RunWorkerCompleted += (p_sender, p_args) =>
			{
				// An empty model ends the import without raising either event; only the flag is
				// cleared and the observer detached.
				if (m_reader.Model.IsEmpty())
				{
					m_isImporting = false;
					if (m_status != null)
					{
						m_status.Unregister(m_observer);
					}
				}
				else
				{
					CreateObject();
				}
			};
			backgroundWorker.RunWorkerAsync();
		}

		private void CreateObject()
		{
			// The created object is named after the file, e.g. "C:/parts/gear.step" gives "gear".
			var objName = Path.GetFileNameWithoutExtension(m_reader.Filepath);
			// With UseSimplifier the creator receives what the simplifier returns for the read
			// model at the high degree of simplification, instead of the read model itself.
			m_creator.Model = UseSimplifier ? SimplifyMesh() : m_reader.Model;
			m_creator.Create(objName, m_parameters, m_mesher);
		}

		private cadex.ModelData_Model SimplifyMesh()
		{
			var simplifierParams = new cadex.ModelSimplifier_MeshSimplifierParameters();
			simplifierParams.SetDegreeOfSimplification(cadex.ModelSimplifier_MeshSimplifierParameters.DegreeOfSimplificationType.DEGREE_HIGH);
			var simplifier = new cadex.ModelSimplifier_MeshSimplifier();
			simplifier.SetParameters(simplifierParams);
			return simplifier.Perform(m_reader.Model);
		}

		/// <summary>
		/// Collapses a mesh object into its parent when it is the parent's only child and the
		/// parent has no renderer: the parent gets the child's mesh and materials and the child is
		/// destroyed. For example, a node whose single child holds its triangles becomes one node
		/// carrying the mesh.
		/// </summary>
		private void MoveTriangleSetsToParent(MeshFilter[] p_meshes)
		{
			var gosToDestroy = new List<GameObject>();
			foreach (var meshFilter in p_meshes)
			{
				var parent = meshFilter.transform.parent;
				if (parent.childCount == 1 && !parent.GetComponent<MeshRenderer>())
				{
					var meshRenderer = parent.gameObject.AddComponent<MeshRenderer>();
					parent.gameObject.AddComponent<MeshFilter>().sharedMesh = meshFilter.sharedMesh;
					meshRenderer.sharedMaterials = meshFilter.GetComponent<MeshRenderer>().sharedMaterials;
					gosToDestroy.Add(meshFilter.gameObject);
				}
			}

			// Destruction waits until the loop ends, so no later iteration reads a destroyed
			// object and every childCount check sees the original hierarchy.
			foreach (var go in gosToDestroy)
			{
				UnityEngine.Object.DestroyImmediate(go);
			}
		}
		
		private void OnImportSucceed(ImportResult p_result)
		{
			// An empty result is turned into a failure, so IsImporting is cleared by
			// OnImportFailed rather than here.
			if (p_result.IsEmpty())
			{
				OnImportFailed(new ExceptionResponse("Could not create objects"));
				return;
			}

			m_isImporting = false;

			// Flattening, merging by material, property capture and rotation apply only when
			// information data was requested and a model object exists; otherwise Properties keeps
			// whatever it held before.
			if (p_result.HasData(ImportData.Information) && p_result.model != null)
			{
				var meshes = p_result.model.GetComponentsInChildren<MeshFilter>();
				MoveTriangleSetsToParent(meshes);
				p_result.model.MergeByMaterial();
				Properties = ReadProperties ? m_creator.Properties : null;

				if (!IsZup)
				{
					// Applied only when IsZup is false, as a -90 degree turn about the X axis.
					p_result.model.transform.Rotate(new Vector3(-90, 0, 0));
				}
			}
			ImportSucceed?.Invoke(p_result);
		}

		private void OnImportFailed(ExceptionResponse p_response)
		{
			// Clearing the model makes the worker's completion handler see an empty model, so no
			// object creation follows a read failure.
			if (m_reader.Model != null)
			{
				m_reader.Model.Clear();
			}
			m_status.Unregister(m_observer);
			m_isImporting = false;
			ImportFailed?.Invoke(p_response);
		}

		private void LogWarning(string p_message)
		{
			Debug.LogWarning(p_message);
		}
	}
}
