/*
 * Handles the library load and save menu commands, which are enabled only while the application is
 * in design mode. A command opens a Windows file dialog and stores the chosen path on the
 * LibraryLoader as scenePath, then starts the loader's load or save. The loader's started and
 * ended events open a progress dialog, feed it each frame from Update, and close it again. Saving
 * also runs whenever one of four entity managers raises EntitySavedInLibrary. After a load, the
 * new part is merged, given mesh colliders and parsed into the data model. The user may then swap
 * it in for the selected entity.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tools;
using UnityEngine;
using RalmeTor.Studio;
using XRTwin.Data;
using XRTwin.Utilities;

namespace XRTwin.AppLogic.Scene
{
  public class LibrarySerializationController : MonoBehaviour, ICommandHandler
  {
    /// <summary>
    /// Passed to CreateDialogWindow as the dialog window type; it is not a menu command and is not
    /// listed in Commands.
    /// </summary>
    const string PROGRESS_DIALOG_CMD = "progress";
    /// <summary>
    /// Names listed in Commands and matched by Execute; any other name passed to Execute does
    /// nothing.
    /// </summary>
    const string LOAD_LIBRARY_CMD    = "loadlibrary";
    const string SAVE_LIBRARY_CMD    = "savelibrary";

    [SerializeField] XRApplication m_application   = default;
    [SerializeField] LibraryLoader m_libraryLoader = default;

    /// <summary>
    /// Built in Awake because it needs the serialized application reference.
    /// </summary>
    WarningManager m_warningManager = default;
    /// <summary>
    /// Set when a progress dialog opens and cleared by OnClosedProgress. Update tests these as
    /// Unity objects, so a null or destroyed dialog stops the bar updates.
    /// </summary>
    ProgressDialog m_loadingLibraryProgress;
    ProgressDialog m_savingLibraryProgress;

    /// <summary>
    /// Set by entering design mode and cleared by leaving it; Validate returns it for both
    /// commands, so the library menu items follow the mode.
    /// </summary>
    bool m_canUseLibrary;
    /// <summary>
    /// True while no operation runs. The started events set these to false and the ended events set
    /// them back, so Update pushes progress only during a load or save.
    /// </summary>
    bool m_loadingEnded;
    bool m_savingEnded;

    public string[] Commands => new[] { LOAD_LIBRARY_CMD, SAVE_LIBRARY_CMD };

    void Awake()
    {
      m_warningManager = new WarningManager( m_application );
      m_canUseLibrary  = false;
      m_loadingEnded   = true;
      m_savingEnded    = true;
    }

    void OnEnable()
    {
      // Every subscription made here is undone in OnDisable, so a disabled controller receives no
      // loader, manager or mode events.
      m_application.RegisterHandler( this );

      m_libraryLoader.LoadingStarted += OnLoadingLibraryStarted;
      m_libraryLoader.PostLoadingEnded += OnLoadingLibraryEnded;
      m_libraryLoader.SavingStarted += OnSavingLibraryStarted;
      m_libraryLoader.SavingEnded += OnSavingLibraryEnd;

      // A save from any of the four managers takes the same path as the menu command. SaveLibrary
      // takes no argument, so it works from the current selection, not from whichever entity
      // raised the event.
      m_application.DataModel.Managers.Nodes.EntitySavedInLibrary      += SaveLibrary;
      m_application.DataModel.Managers.Models.EntitySavedInLibrary     += SaveLibrary;
      m_application.DataModel.Managers.RigidBodies.EntitySavedInLibrary += SaveLibrary;
      m_application.DataModel.Managers.Groups.EntitySavedInLibrary     += SaveLibrary;
      
      m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEnter;
      m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExit;
    }

    void OnDisable()
    {
      m_application.UnregisterHandler( this );
      m_libraryLoader.LoadingStarted -= OnLoadingLibraryStarted;
      m_libraryLoader.PostLoadingEnded -= OnLoadingLibraryEnded;
      m_libraryLoader.SavingStarted -= OnSavingLibraryStarted;
      m_libraryLoader.SavingEnded -= OnSavingLibraryEnd;
      
      m_application.DataModel.Managers.Nodes.EntitySavedInLibrary      -= SaveLibrary;      
      m_application.DataModel.Managers.Models.EntitySavedInLibrary     -= SaveLibrary;
      m_application.DataModel.Managers.RigidBodies.EntitySavedInLibrary -= SaveLibrary;
      m_application.DataModel.Managers.Groups.EntitySavedInLibrary     -= SaveLibrary;
      
      m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEnter;
      m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExit;
    }
    
    void Update()
    {
      // Updating the loading importing progress bar
      if ( m_loadingLibraryProgress && !m_loadingEnded )
      {
        UpdateLoadingLibraryProgress();
      }
      
      if ( m_savingLibraryProgress && !m_savingEnded )
      {
        UpdateSavingLibraryProgress();
      }
    }
   
    public bool Validate( MenuItemValidationArgs p_args )
    {
      return m_canUseLibrary;
    }

    public void Execute( string p_cmd )
    {
      switch ( p_cmd )
      {
        case LOAD_LIBRARY_CMD:
          LoadLibrary();
          break;
        case SAVE_LIBRARY_CMD:
          SaveLibrary();
          break;
      }
    }

    void LoadLibrary()
    {
      // Accepts .xrlib and .xbf files. On OK, BrowseFile has already written the path to the
      // loader's scenePath; filePath here is only logged.
      if ( BrowseFile( m_libraryLoader, "Load Library", out var filePath, "xrlib", "xbf" ) )
      {
        Debug.Log( $"[{GetType().Name}] Start loading library at path {filePath}" );
        // SaveLibrary sets libraryTarget to the entity being saved, so it is reset here before a
        // load.
        m_libraryLoader.libraryTarget = null;
        m_libraryLoader.LoadLibraryPart();
      }
    }

    void SaveLibrary()
    {
      // Exactly one entity must be selected; both an empty selection and several entities show the
      // warning.
      if ( !( m_application.DataModel.Selection.Entities.Count() == 1 ) )
      {
        m_warningManager.OpenWarningDialog( m_application.IconLibrary.FetchDialog( "warning" ).icon, "Save Library ", "Please select only one item from hierarchy ", string.Empty, "OK", "" );
        return;
      }
      var entityToSave = m_application.DataModel.Selection.Entities.First();
      // Player, environment and scenario entities are all refused with the same message.
      if (  entityToSave.EntityType == EntityType.PLAYER || entityToSave.EntityType == EntityType.ENVIRONMENT || entityToSave.EntityType == EntityType.SCENARIO)
      {
        m_warningManager.OpenWarningDialog( m_application.IconLibrary.FetchDialog( "warning" ).icon, "Save Library ", "we can not save player or environment", string.Empty, "OK", "" );
        return;
      }
      
      // The target is set before the file dialog opens, so it stays set even when the user
      // cancels.
      m_libraryLoader.libraryTarget = entityToSave.ScenePart;
      // SaveFile forces the .xrlib extension and leaves the final path on the loader as scenePath.
      if ( SaveFile( m_libraryLoader, "Save Library", entityToSave.Name, out var filePath,
              "xrlib" ) )
      {
        Debug.Log( $"[{GetType().Name}] Start saving entity {entityToSave.Name} as library at path {filePath}" );
        m_libraryLoader.SaveLibraryPart();
      }
    }
    
    void OnLoadingLibraryStarted()
    {
      m_loadingEnded = false;
      var progressBarDialog = CreateProgressDialog( "XR Library import" );
      InitLoadingLibraryProgress( progressBarDialog );
    }


    void OnLoadingLibraryEnded()
    {
      Debug.Log( $"[{GetType().Name}] Loading library ended" );
      // Assumes OnLoadingLibraryStarted has already created this dialog.
      m_loadingLibraryProgress.CloseDialog();
      m_loadingEnded = true;

      var model = m_libraryLoader.LoadedScenePart;

      // The merge runs first, so colliders are built from the MeshFilters left after merging.
      model.MergeByMaterial();
      InteractionUtils.CreateMeshCollider( model.GetComponentsInChildren<MeshFilter>() );
      // The parsed entity is captured by the replace callback below.
      var modelEntity = m_application.DataModel.ParseObject( model, false );
      
      // If only one entity is selected, then we can replace it with the loaded one, we ask the user before doing so
      if ( m_application.DataModel.Selection.Entities.Count() == 1 && m_application.DataModel.Selection.Entities.First().HierarchyConfiguration.canDelete )
      {
        var selectedEntity = m_application.DataModel.Selection.Entities.First();
        var dialog = m_application.WindowManager.CreateDialogWindow( "warning" );
        dialog.HeaderText = "Load library ";
        var warningDialog = dialog.GetDialogContent<WarningDialog>().FirstOrDefault();
        warningDialog.Init(
          m_application.IconLibrary.FetchDialog( "import" ).icon, "Yes", "No",
          $"Do you want to replace the selected object with the library element ? ",
          $"Choose Yes to replace the currently selected object in the scene with the chosen library object. Choose No to import the library object at the root of the scene hierarchy, creating a new instance." );
        // The entity replaced is the one checked when the prompt opened, even if the selection
        // changes before the user accepts. A root entity with no parent is not replaced.
        warningDialog.Accepted += ( _ ) =>
        {
          Debug.Log($"[{GetType().Name}] Replace current selection with loaded entity" );
          var entityToReplace = selectedEntity;
          if (entityToReplace.Parent == null)
          {
            return;
          }
          var entityToReplaceParent = entityToReplace.Parent;
          // The index is read before the insert, so the loaded entity takes the old one's slot
          // under the same parent; for example, a child at index 2 is replaced by a new child at
          // index 2.
          var index                 = entityToReplaceParent.GetChildIndex( entityToReplace );
          // The selection is cleared before the old entity is destroyed, so the destroyed entity
          // never stays selected.
          m_application.DataModel.Selection.ClearSelection();
          (modelEntity as SceneEntity).ScenePart.transform.position = (entityToReplace as SceneEntity).ScenePart.transform.position;
          (modelEntity as SceneEntity).ScenePart.transform.rotation = (entityToReplace as SceneEntity).ScenePart.transform.rotation;
          // Only position and rotation were copied above; the loaded part keeps its own scale. The
          // new entity is inserted before the old one is removed.
          entityToReplaceParent.AddChild( modelEntity, index, true );
          m_application.DataModel.DestroyEntity(entityToReplace as SceneEntity );
          m_application.DataModel.Selection.UpdateSelectionIfNecessary( new[] { modelEntity as SceneEntity } );
          m_application.DataModel.Invalidate();
        };
      }
    }
    
    void OnSavingLibraryStarted()
    {
      m_savingEnded = false;
      var progressBarDialog = CreateProgressDialog( "XR Library export" );
      InitSavingLibraryProgress( progressBarDialog );
    }
    
    void OnSavingLibraryEnd(bool p_sucess)
    {
      // Assumes OnSavingLibraryStarted has already created this dialog.
      m_savingLibraryProgress.CloseDialog();
      m_savingEnded = true;

      // Success only writes a log line, while failure also shows a warning dialog.
      if ( p_sucess )
      {
        Debug.Log( $"[{GetType().Name}] Library saving ended successfully" );
      }
      else
      {
        Debug.LogWarning( $"[{GetType().Name}] Library saving failed" );
        m_warningManager.OpenWarningDialog( m_application.IconLibrary.FetchDialog( "warning" ).icon,
          "Save Library failed", "Could not save library file", string.Empty, "OK", "" );
      }
    }

    void UpdateLoadingLibraryProgress()
    {
      // Loading counts for 90% of the bar and post-loading for 10%. For example, LoadingProgress 1
      // and PostLoadingProgress 0.5 give 0.9 + 0.05 = 0.95.
      var postLoadingProgress = m_libraryLoader.LoadingProgress * 0.9f + m_libraryLoader.PostLoadingProgress * 0.1f;
      m_loadingLibraryProgress.ProgressBarManager.SetProgress( postLoadingProgress );
    }

    void UpdateSavingLibraryProgress()
    {
      float savingProgress = m_libraryLoader.SavingProgress;
      m_savingLibraryProgress.ProgressBarManager.SetProgress( savingProgress );
    }

    void OnDesignEnter()
    {
      m_canUseLibrary = true;
    }

    void OnDesignExit()
    {
      m_canUseLibrary = false;
    }

    Dialog CreateProgressDialog( string p_title )
    {
      // Both progress dialogs use the same window type and differ only in their header text.
      var dialog = m_application.WindowManager.CreateDialogWindow( PROGRESS_DIALOG_CMD );
      dialog.HeaderText = p_title;
      return dialog;
    }

    void InitLoadingLibraryProgress( Dialog p_dialog )
    {
      m_loadingLibraryProgress = p_dialog.GetDialogContent<ProgressDialog>().First();
      m_loadingLibraryProgress.Init("Loading Library file", "Please Wait ...", 1, 1, 1f );
      // Closing either the loading or the saving dialog runs OnClosedProgress.
      m_loadingLibraryProgress.Closed += OnClosedProgress;
    }
    
    void InitSavingLibraryProgress( Dialog p_dialog )
    {
      m_savingLibraryProgress = p_dialog.GetDialogContent<ProgressDialog>().First();
      m_savingLibraryProgress.Init("Saving Library file", "Please Wait ...", 1, 1, 1f );
      m_savingLibraryProgress.Closed += OnClosedProgress;
    }

    void OnClosedProgress( DialogContent obj )
    {
      // Both references are cleared whichever dialog closed, so Update stops feeding both bars.
      m_loadingLibraryProgress = null;
      m_savingLibraryProgress  = null;
    }

    /// <summary>
    /// Opens in the directory of the loader's last scenePath, or in Unity's data path when that
    /// path is empty. At least one extension is required, and only the first two are used: "xrlib"
    /// and "xbf" give "XR Files (*.xrlib,*.xbf) | *.xrlib;*.xbf". On OK, the path goes to both
    /// p_filePath and p_loader.scenePath. On cancel, p_filePath is empty and scenePath is
    /// unchanged.
    /// </summary>
    internal static bool BrowseFile( SceneSerializer p_loader, string p_title, out string p_filePath, params string[] p_filter )
    {
      var openFileDialog = new OpenFileDialog
      {
        AutoUpgradeEnabled = false,
        RestoreDirectory   = true,
        CheckFileExists    = false,
        Title              = p_title,
        InitialDirectory   = p_loader.scenePath.Length == 0 ? UnityEngine.Application.dataPath : Path.GetDirectoryName(p_loader.scenePath)
      };

      if ( p_filter.Length >= 2 )
      {
        openFileDialog.Filter = @"XR Files (*." + p_filter[ 0 ] + @",*." + p_filter[ 1 ] + @") | *." +
                                 p_filter[ 0 ] + @";*." + p_filter[ 1 ];
      }
      else
      {
        openFileDialog.Filter = @"XR Files (*." + p_filter[ 0 ] + @") | *." + p_filter[ 0 ];
      }

      if ( openFileDialog.ShowDialog() == DialogResult.OK )
      {
        p_filePath = openFileDialog.FileName;
        p_loader.scenePath = openFileDialog.FileName;
        return( true );
      }
      else
      {
        p_filePath = string.Empty;
        return( false );
      }
    }

    /// <summary>
    /// Builds its filter from p_filter[0] alone and suggests p_fileName as the file name. Unlike
    /// BrowseFile, it sets no initial directory.
    /// </summary>
    static bool SaveFile( SceneSerializer p_loader, string p_title, string p_fileName, out string p_filePath, 
                          params string[] p_filter )
    {
      var saveFileDialog = new SaveFileDialog();

      saveFileDialog.RestoreDirectory = true;
      saveFileDialog.Title            = p_title;
      saveFileDialog.Filter           = @"XR Files (*." + p_filter[ 0 ] + @") | *." + p_filter[ 0 ];
      saveFileDialog.FileName         = p_fileName;
      
      if ( saveFileDialog.ShowDialog() == DialogResult.OK )
      {
        // The comparison is exact and case-sensitive. "part" becomes "part.xrlib", "part.txt"
        // becomes "part.txt.xrlib", and "part.xrlib" stays as it is.
        var ext = Path.GetExtension(saveFileDialog.FileName).TrimStart('.');
        if (ext != p_filter[0])
        {
          saveFileDialog.FileName += "." + p_filter[0];
        }
      
        p_filePath = saveFileDialog.FileName;
        // The path, including its extension, is stored on the loader. Cancelling leaves scenePath
        // unchanged.
        p_loader.scenePath = saveFileDialog.FileName;
        return(true);
      }

      p_filePath = string.Empty;
      return(false);
    }
  }
}
