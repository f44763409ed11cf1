/*
 * Imports a CAD file into Unity objects for tests. A FileReader loads the file, and the model is
 * passed to a creator of type T together with shared factory and mesher parameters. The resulting
 * GameObject is then post-processed. Most properties forward to those parameter objects or to the
 * creator, so they should be set before Import is called. Progress goes through one
 * ProgressObserver, registered on a new progress status for each import. The creator reports back
 * through the success and failure handlers, which clear the importing flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;
using GARTATRO.CadExchanger;
using GARTATRO.CadExchanger.Reader;
using GARTATRO.Tools;
using UnityEngine;

namespace GARTATRO.CadEx.Tests
{
public class TestImporter<T> where T : IObjectCreator, new()
{
  /// <summary>
  /// True from the start of Import until the creator reports back, or until an empty model ends the
  /// import early.
  /// </summary>
  public bool IsImporting => m_isImporting;
  public bool UseZUp { get; set; }
  public bool AutomaticOrientation
  {
    // When this is true, OnImportSucceed skips InitModel, so UseZUp and UseLeftHand only take
    // effect when it is false.
    get => m_parameters.AdaptToUnityCoordinateSystem();
    set => m_parameters.SetAdaptToUnityCoordinateSystem(value);
  }
  public bool UseLeftHand { get; set; }
  public bool UseSimplifier { get; set; }
  public bool IsVerbose
  {
    get => m_creator.IsVerbose;
    set => m_creator.IsVerbose = value;
  }
  public Shader ModelShader
  {
    get => m_parameters.Shader();
    set => m_parameters.SetShader(value);
  }
  public bool ImportInformation
  {
    get => m_parameters.ImportPMI();
    set => m_parameters.SetImportPMI(value);
  }
  public float ScaleFactor
  {
    get => m_parameters.ScaleFactor();
    set => m_parameters.SetScaleFactor(value);
  }
  public bool MergeVertices
  {
    get => m_parameters.MeshOptimization();
    set => m_parameters.SetMeshOptimization(value);
  }
  public bool MergeTriangleSets
  {
    get => m_parameters.MergeTriangleSets();
    set => m_parameters.SetMergeTriangleSets(value);
  }
  public bool CreateLODs
  {
    get => m_parameters.ImportLODs();
    set => m_parameters.SetImportLODs(value);
  }
  public bool UsePolyRepresentation
  {
    get => m_creator.UsePolyRepresentation;
    set => m_creator.UsePolyRepresentation = value;
  }
  public MeshQuality MeshQuality
  {
    get => m_quality;
    set
    {
      m_quality = value;
      // Low, Medium and High all share one fixed angular value and differ only in chordal
      // deflection: 2, 0.5 and 0.1. Custom reuses the last values stored by the AngularDeflection
      // and ChordalDeflection setters.
      switch (m_quality)
      {
        case MeshQuality.Low:
          m_mesher.SetAngularDeflection(Math.PI * 100000000 / 180);
          m_mesher.SetChordalDeflection(2);
          break;
        case MeshQuality.Medium:
          m_mesher.SetAngularDeflection(Math.PI * 100000000 / 180);
          m_mesher.SetChordalDeflection(0.5);
          break;
        case MeshQuality.High:
          m_mesher.SetAngularDeflection(Math.PI * 100000000 / 180);
          m_mesher.SetChordalDeflection(0.1);
          break;
        case MeshQuality.Custom:
          m_mesher.SetAngularDeflection(m_angular);
          m_mesher.SetChordalDeflection(m_chordal);
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
  public double AngularDeflection
  {
    // The mesher stores radians while this property works in degrees: 0.349 radians reads back as
    // 180 * 0.349 / π ≈ 20.
    get => 180 * m_mesher.AngularDeflection() / Math.PI;
    set
    {
      // m_angular is kept in radians so that Custom quality can pass it straight to the mesher.
      // For example, 20 degrees becomes π * 20 / 180 ≈ 0.349.
      m_angular = Math.PI * value / 180;
      m_mesher.SetAngularDeflection(m_angular);
    }
  }
  public double ChordalDeflection
  {
    get => m_mesher.ChordalDeflection();
    set
      {
      m_chordal = value;
      m_mesher.SetChordalDeflection(value);
    }
  }
  public bool ReadProperties
  {
    get => m_creator.ReadProperties;
    set => m_creator.ReadProperties = value;
  }
  // constructor (won't check CAD license AS IT MUST BE ALREADY CHECKED!!!)
  public TestImporter()
  {
    m_status = null;
    m_observer = new ProgressObserver();
    m_observer.SetAllNotifyingThreads();
    m_reader = new FileReader();
    m_creator = new T();
    m_creator.Observer = m_observer;
    m_creator.ImportData = ImportData.Geometry;
    m_creator.CreationSucceed += OnImportSucceed;
    m_creator.CreationFailed += OnImportFailed;
    m_isImporting = false;
    m_parameters = new cadex.Unity_ObjectFactoryParameters();
    m_parameters.SetLODsCulledTransitionValue(0.02f);
    m_parameters.SetMeshOptimization(true);
    m_parameters.SetMergeTriangleSets(false);
    m_parameters.SetImportPMI(false);
    m_mesher = new cadex.ModelAlgo_BRepMesherParameters();
    // Absolute chordal deflection, so the 0.004 set below is a distance rather than a fraction of
    // model size.
    m_mesher.SetIsRelativeChordalDeflection(false);
    // Going through the setters also fills m_angular and m_chordal, so Custom quality starts from
    // 20 degrees and 0.004.
    AngularDeflection = 20;
    ChordalDeflection = 0.004;
    UseZUp = false;
    UseLeftHand = false;
    AutomaticOrientation = true;
    UseSimplifier = false;
  }
  public void TrackProgress(Action<float> p_progressHandler)
  {
    if (p_progressHandler == null)
      return;
    // Handlers accumulate, and a null handler is ignored rather than subscribed.
    m_observer.ProgressUpdated += p_progressHandler;
  }
  public void ClearProgress()
  {
    m_observer.Reset();
  }
  public void CancelImport()
  {
    m_observer.Cancel();
  }
  public void ToggleExceptions(bool p_enabled)
  {
    ExceptionHandler.EnableExceptions(p_enabled);
  }
  public void Import(string p_filepath)
  {
    // Each import gets a new status object, shared by reader and creator, so progress from both
    // stages reaches the same observer.
    m_status = new cadex.Base_ProgressStatus();
    m_status.Register(m_observer);
    m_reader.ProgressStatus = m_status;
    m_creator.ProgressStatus = m_status;
    m_isImporting = true;
    if (!m_reader.Read(p_filepath, out var p_response))
      OnImportFailed(p_response);
    // An empty model ends the import here without creating objects, releasing the observer
    // directly.
    if (m_reader.Model.IsEmpty())
    {
      m_isImporting = false;
      m_status.Unregister(m_observer);
    }
    else
    {
      CreateObject();
    }
  }
  private void CreateObject()
  {
    // Only the file name, without its directory, names the created object.
    string p_name = Path.GetFileName(m_reader.Filepath);
    m_creator.Model = m_reader.Model;
    m_creator.Create(p_name, m_parameters, m_mesher);
  }
  private void InitModel(GameObject p_model)
  {
    if (UseLeftHand)
    {
      var scale = p_model.transform.localScale;
      // Negating the z scale mirrors the model across the XY plane, flipping its handedness.
      p_model.transform.localScale = new Vector3(scale.x, scale.y, -scale.z);
    }
    if (UseZUp)
      p_model.transform.Rotate(new Vector3(90, 0, 0));
  }
  private void MoveTriangleSetsToParent(MeshFilter[] p_meshes)
  {
    var gameObjectsToDestroy = new List<GameObject>();
    foreach (var mesh in p_meshes)
    {
      var parent = mesh.transform.parent;
      // A parent that already has a MeshRenderer is skipped, so each parent receives at most one
      // copied mesh.
      if (parent.childCount != 1 || parent.GetComponent<MeshRenderer>())
        continue; // Move only when parent contains only one triangle set
      {
        var meshRenderer = parent.gameObject.AddComponent<MeshRenderer>();
        var meshFilter = parent.gameObject.AddComponent<MeshFilter>();
        meshFilter.sharedMesh = mesh.sharedMesh;
        meshRenderer.sharedMaterials = mesh.GetComponent<MeshRenderer>().sharedMaterials;
        gameObjectsToDestroy.Add(mesh.gameObject);
      }
    }
    // Children are destroyed only after the loop, so no object from p_meshes is destroyed while
    // the loop still walks the array.
    foreach (var gameObject in gameObjectsToDestroy)
      UnityEngine.Object.DestroyImmediate(gameObject);
  }
  private void OnImportSucceed(ImportResult p_result)
  {
    // An empty creation result is routed to the failure path instead of being treated as success.
    if (p_result.IsEmpty())
    {
      OnImportFailed(new ExceptionResponse("Could not create objects"));
      return;
    }
    m_isImporting = false;
    if (p_result.HasData(ImportData.Geometry) && p_result.model != null)
    {
      if (!AutomaticOrientation)
        InitModel(p_result.model);
      var meshes = p_result.model.GetComponentsInChildren<MeshFilter>();
      // Collapsing single-child mesh nodes before MergeByMaterial means the merge sees the
      // flattened hierarchy.
      MoveTriangleSetsToParent(meshes);
      p_result.model.MergeByMaterial();
    }
    m_status.Unregister(m_observer);
  }
  private void OnImportFailed(ExceptionResponse p_response)
  {
    m_isImporting = false;
  }

  private cadex.Base_ProgressStatus m_status;
  private readonly ProgressObserver m_observer;
  private readonly FileReader m_reader;
  private readonly IObjectCreator m_creator;
  private bool m_isImporting;
  private MeshQuality m_quality;
  private readonly cadex.Unity_ObjectFactoryParameters m_parameters;
  private readonly cadex.ModelAlgo_BRepMesherParameters m_mesher;
  private double m_angular;
  private double m_chordal;
}
}
