/*
 * Exports a model to URDF through a client component, either at play time or in the editor after
 * CreateInNoPlayModeAsync. Both public export methods take a Unity-side component from the model:
 * Component at play time, ComponentForResolve in the editor. Both then use one private overload
 * that sends the model's client id, the file name and the behaviour's name. Configure sets
 * nothing, so the editor configure step only forwards to it.
 */
using UnityEngine;
using xde.client;
using xde.client.control;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using System.Threading.Tasks;

namespace RalmeTor.Control.Component
{
  public class UCControlUrdfExporter :
  UnityComponent<UrdfExporter, XdeControlUrdfExporter>,
  IUnityEditorComponent
  {
    //  =================================
    //  Implementation
    //  =================================
    public override void Configure()
    {
    }
    //  =================================

    //  =================================
    //  API
    //  =================================
    public async Task<bool> ExportModel(XdeControlModel model, string fileName)
    {
      // A null model yields a null component through ?., which the overload turns into false.
      return await ExportModel(model?.Component, fileName);
    }


    private async Task<bool> ExportModel(UCControlModel model, string fileName)
    {
      // Returns false without any remote call when either the client component or the model
      // component is missing.
      if (m_icc == null || model == null)
        return false;

      // The model is identified by its client id, while the exported name comes from the Unity
      // object's name.
      return await m_icc.call_exportModelAsync(model.ClientComponent.getId(), fileName, model.GetBehaviour().name);
    }
    //  =================================

    //  =================================
    //  Only called in editor, inside the model
    //  =================================
    // idem as create, but client is generated with the given xde client
    public Task CreateInNoPlayModeAsync(XdeClient client)
    {
      // Works like the model's editor creation: the client component is made from the given client
      // and an already completed task is returned.
      m_icc = (UrdfExporter)client.CreateComponent(UrdfExporter.Type);
      return Task.FromResult(0);
    }

    // idem as configure
    public void ConfigureInNoPlayMode()
    {
      Configure();
    }

    public async Task<bool> ExportModelForResolve(XdeControlModel model, string fileName)
    {
      return await ExportModel(model?.ComponentForResolve, fileName);
    }
    //  =================================
  }
}
