/*
 * Adapts a CAD model importer to the ResourceLoader contract. Configuration opens an
 * import-settings dialog bound to the importer, and loading hands the source path to the importer
 * and starts the import. The importer's start, end, failure and progress events are subscribed
 * once in the constructor and forwarded to the base loader. On completion, the imported model and
 * drawing objects go to the data model's managers, and CAD properties collected by the importer
 * are attached to entities created during that hand-off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XRTwin.UI;
using GARTATRO.CadEx.Data;
using GARTATRO.RuntimeEditor;
using UnityEngine;


namespace XRTwin.Data
{
	public class ModelImporterController : ResourceLoader
	{
		public override string[] Filter                  { get { return this.m_modelImporter.Filter; } }
		public override string[] SupportedFormats        { get { return this.m_modelImporter.SupportedFormats; } }
		/// <summary>
		/// Always true, so MultiLoader calls Configure on this loader, which shows the settings
		/// dialog, before its file is loaded.
		/// </summary>
		public override bool IsConfigurationRequired     { get { return true; } }


		/// <summary>
		/// Holds the main message and the additional details of the most recent failed import.
		/// Nothing here resets it after a later success.
		/// </summary>
		public KeyValuePair<string, string> ExceptionHolder { get; private set; }


		private readonly string        m_cadCmd;
		private Sprite                 m_import;

		private readonly ModelImporter m_modelImporter;
		private readonly XRApplication m_application;


		public override string FileType
		{
			get 
			{
				return "3D Model";
			}
		}


		/// <summary>
		/// The importer is bound to the scene controller's root object and the two shaders.
		/// p_cadCmd identifies the dialog window that CreateDialogWindow opens during
		/// configuration.
		/// </summary>
		public ModelImporterController(XRApplication p_application, SceneObjectController p_sceneController, string p_cadCmd, Shader p_standardShader, Shader p_transparentShader) : base("CAD", "Loading CAD file")
		{
			this.m_application = p_application;

			this.m_cadCmd        = p_cadCmd;
			this.m_modelImporter = new ModelImporter(p_sceneController.SceneObject, p_standardShader, p_transparentShader);
			
			CancelAction = m_modelImporter.CancelImport;

			SubscribeEvent();
		}


		protected override void DoConfigure()
		{
			OpenDialog(SourceFilePath);
		}
		
		protected override void DoLoad()
		{
			this.m_modelImporter.FileFullName = SourceFilePath;
			this.m_modelImporter.ImportModel();
		}


		private void SubscribeEvent()
		{
			this.m_modelImporter.ImportCadStarted += OnImportCadStarted;
			this.m_modelImporter.ImportEnded      += OnImportEnded;
			this.m_modelImporter.ImportFailed     += OnImportFailed;
			this.m_modelImporter.ProgressUpdated  += UpdateProgress;
		}

		private void UnsubscribeEvent()
		{
			this.m_modelImporter.ImportCadStarted -= OnImportCadStarted;
			this.m_modelImporter.ImportEnded      -= OnImportEnded;
			this.m_modelImporter.ImportFailed     -= OnImportFailed;
			this.m_modelImporter.ProgressUpdated  -= UpdateProgress;
		}
		
		
		
		private void OpenDialog(string p_path)
		{
			var dialog = this.m_application.WindowManager.CreateDialogWindow(this.m_cadCmd);
			dialog.HeaderText = "Import settings";
			var modelImportDialog = dialog.GetDialogContent<ModelImportDialog>().FirstOrDefault();
			// The path is set before Init so the dialog is initialised for the file being
			// configured. DoLoad sets it again before importing.
			this.m_modelImporter.FileFullName = p_path; 
			modelImportDialog.Init(this.m_modelImporter);
			
			// These two dialog outcomes are the only places here that call OnConfigurationDone or
			// OnConfigurationAborted.
			modelImportDialog.Accepted += p_dialog => OnConfigurationDone();
			modelImportDialog.Rejected += p_dialog => OnConfigurationAborted();
		}


		
		private void OnImportCadStarted()
		{
			OnImportStarted();
		}

		/// <summary>
		/// Logs the main message, keeps both texts in ExceptionHolder, then forwards them to the
		/// base loader's failure handling. The success flag and the import result are not read.
		/// </summary>
		private void OnImportFailed(bool p_success, string p_mainResponse, string p_additionalInfos, ImportResult p_cadResult)
		{
			Debug.Log(p_mainResponse);
			ExceptionHolder = new KeyValuePair<string, string>(p_mainResponse, p_additionalInfos);
			OnImportFailed(p_mainResponse, p_additionalInfos);
		}
		
		private void OnImportEnded(bool p_success, string p_mainResponse, string p_additionalInfos, ImportResult p_cadResult)
		{
			// A part counts only if the import result reports it. When both parts are present, any
			// part whose hierarchy has no MeshRenderer is destroyed and skipped. For example, a
			// model with renderers plus a drawing without any loads only the model and destroys
			// the drawing object. Both end notifications below run in every case.
			var cad     = p_cadResult.HasData(ImportData.Model);
			var drawing = p_cadResult.HasData(ImportData.Drawing);
			if (cad && drawing)
			{
				if (p_cadResult.model.GetComponentsInChildren<MeshRenderer>().Length == 0)
				{
					cad = false;
					UnityEngine.Object.Destroy(p_cadResult.model);
				}
				
				if (p_cadResult.drawing.GetComponentsInChildren<MeshRenderer>().Length == 0)
				{
					drawing = false;
					UnityEngine.Object.Destroy(p_cadResult.drawing);
				}
			}
			
			if (cad)
			{
				LoadCadModel(p_cadResult.model);
			}
			
			if (drawing)
			{
				LoadDrawing(p_cadResult.drawing);
			}
			
			OnImportEnded();
			OnFileLoaded();
		}
		
		private void LoadCadModel(GameObject p_model)
		{
			// Property handlers are attached only around OnCadLoaded, so only entity-creation
			// events raised while that call runs receive CAD properties. Removing them afterwards
			// leaves later creations untouched.
			if (this.m_modelImporter.ModelExchangeSettings.ReadProperties)
			{
				this.m_application.DataModel.Managers.Nodes .EntitiesCreated += OnCadNodesCreated;
				this.m_application.DataModel.Managers.Models.EntitiesCreated += OnCadNodesCreated;
			}
			
			this.m_application.DataModel.Managers.Models.OnCadLoaded(p_model);

			if (this.m_modelImporter.ModelExchangeSettings.ReadProperties)
			{
				this.m_application.DataModel.Managers.Nodes .EntitiesCreated -= OnCadNodesCreated;
				this.m_application.DataModel.Managers.Models.EntitiesCreated -= OnCadNodesCreated;
			}
		}
		
		private void LoadDrawing(GameObject p_drawing)
		{
			this.m_application.DataModel.Managers.Drawings.OnDrawingLoaded(p_drawing);
		}
		
		private void OnCadNodesCreated(EntityCreationEvent p_creationEvent)
		{
			// Properties is keyed by the Unity instance ID of each entity's scene object. Entities
			// with no scene part, or with no entry, are skipped.
			if (this.m_modelImporter.Properties == null)
			{
				return;
			}

			foreach (var entity in p_creationEvent.Entities)
			{
				if (entity.ScenePart == null)
				{
					continue;
				}
				
				var instanceId = entity.ScenePart.GetInstanceID();
				if (!this.m_modelImporter.Properties.TryGetValue(instanceId, out var properties))
				{
					continue;
				}

				// The feature is added before its behaviour is fetched. Each key/value pair is
				// then copied, with the stored value cast to a string dictionary.
				entity.AddFeature(Feature.CAD_PROPERTIES);
				if (entity.TryGetBehaviour<CadPropertiesBehaviour>(Feature.CAD_PROPERTIES, out var behaviour))
				{
					foreach (var pair in (Dictionary<string, string>)properties)
					{
						behaviour.AddProperty(pair.Key, pair.Value);
					}
				}
			}
		}
	}
}
