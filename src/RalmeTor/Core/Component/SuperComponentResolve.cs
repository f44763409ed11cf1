/*
 * Creates a super component and its references on a simulation server, then downloads the
 * resulting scene back to the client. InitializeServerConnection runs first, directly or through
 * ResolveComponents. It either starts an embedded XsmServer or adopts a given XdeClient, hooks
 * ForwardProgress and connects through TryServerConnection. ResolveComponents builds a scene,
 * creates every part before configuring any part, and, unless partial, drives the server-side
 * create, configure and register steps. Teardown is split into a server-side and a client-side
 * call, and every server task is awaited by pumping XsmClient.Update between Task.Yield calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zenject;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;
using XdeNetwork;
using UnityEngine;

namespace RalmeTor.Core.Component
{
  public class SuperComponentResolve
  {
    private ClientConfig m_config;
    /// <summary>
    /// Produced by the embedded server when no client is passed in, otherwise the caller's client;
    /// XsmServer.Dispose receives it by ref on teardown.
    /// </summary>
    private XdeClient m_client;
    private xde.client.core.Scene m_scene;

    /// <summary>
    /// Receives the last started operation name and each published progress value; when null,
    /// updates are dropped.
    /// </summary>
    public Action<string, float> progressAction;

    public XdeClient Client
    {
      get { return m_client; }
    }

    /// <summary>
    /// Returns false when the config constructor throws NullReferenceException, when the embedded
    /// server fails to initialize, or when connecting fails; on that last failure the progress
    /// handler is unhooked so the += and -= stay balanced.
    /// </summary>
    public async Task<bool> InitializeServerConnection(XdeClient client = null)
    {
      try
      {
        m_config = new ClientConfig();
      }
      catch (NullReferenceException e)
      {
        Debug.LogError(e);
        return false;
      }

      // A non-null xsmServer later tells client-side teardown that this instance started the
      // server and must dispose it.
      if (client == null)
      {
        this.xsmServer = new XsmServer();
        if (!this.xsmServer.Initialize(m_config.desc, out m_client))
          return false;
      }
      else
      {
        m_client = client;
      }

      m_client.onOperationStarted += ForwardProgress;

      bool connected = await TryServerConnection();

      if (!connected)
      {
        m_client.onOperationStarted -= ForwardProgress;
      }
      return connected;
    }

    /// <summary>
    /// Returns true only if connecting succeeds, local create and configure throw nothing and, for
    /// a full resolve, create, configure and register each return XC_SUCCESS; references must not
    /// be null, component may be.
    /// </summary>
    public async Task<bool> ResolveComponents(IUnitySuperComponent component, IUnityEditorComponent[] references, bool partialResolve, XdeScene referenceScene, XdeClient client)
    {
      if (await InitializeServerConnection(client))
      {
        //Taking scene parameters from main scene
        try
        {
          var arg = new XdeAutoReduction();
          arg.ResolveKinematicGraphReduction(true);
          CreateAndConfigureScene(referenceScene);
        }
        catch (Exception e)
        {
          Debug.LogError(e.ToString());
          return false;
        }

        try
        {
          await m_client.CLEAR_TRIMESHESAsync();
          UCWeldableJoint.ResetWelder();
          // References flagged generated are skipped here and in the configure loop, and all
          // creation finishes before any configuration, so a configure step can refer to any part
          // created in this pass.
          for (int i = 0; i < references.Length; ++i)
          {
            if (references[i].GetBehaviour().generated == false)
            {
              await references[i].CreateInNoPlayModeAsync(m_client);
            }
          }

          if (component != null)
          {
            await component.CreateInNoPlayModeAsync(m_client);
          }

          for (int i = 0; i < references.Length; ++i)
          {
            if (references[i].GetBehaviour().generated == false)
            {
              references[i].ConfigureInNoPlayMode();
            }
          }

          if (component != null)
          {
              component.ConfigureInNoPlayMode();
          }
        }
        catch (Exception e)
        {
          Debug.LogError(e.ToString());
          return false;
        }

        if (partialResolve == false)
        {
          // Only the create, configure and register results are checked; a failure among them
          // returns false at once and leaves earlier server steps as they are.
          var async_id = m_client.send_scene_to_server();
          while (!async_id.IsCompleted)
          {
            m_client.XsmClient.Update();
            await Task.Yield();
          }
          async_id = m_client.CREATE_COMPONENTSAsync();
          while (!async_id.IsCompleted)
          {
            m_client.XsmClient.Update();
            await Task.Yield();
          }

          if (async_id.Result != (int)XC_RetType.XC_SUCCESS)
            return false;

          async_id = m_client.CONFIGURE_COMPONENTSAsync();
          while (!async_id.IsCompleted)
          {
            m_client.XsmClient.Update();
            await Task.Yield();
          }
          if (async_id.Result != (int)XC_RetType.XC_SUCCESS)
            return false;

          var t_register = m_client.REGISTER_COMPONENTS();
          while (!t_register.IsCompleted)
          {
            m_client.XsmClient.Update();
            await Task.Yield();
          }
          if (t_register.Result != (int)XC_RetType.XC_SUCCESS)
            return false;
        }

        // Runs for partial and full resolves alike; its result is not read, so true means only
        // that the download task finished.
        var download = m_client.update_scene_from_server();
        while (!download.IsCompleted)
        {
          m_client.XsmClient.Update();
          await Task.Yield();
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Needs m_client set by an earlier connection; returns true at once with no open session.
    /// Unregister, scene clear and trimesh clear run in that order, and only XC_CLIENT_ERROR from
    /// the scene clear makes the result false.
    /// </summary>
    public async Task<bool> EndResolveComponentsServerSide()
    {
      bool success = true;
      if (m_client.XsmClient.ConnectedToServer == false)
        return true;
      var t_register = m_client.UNREGISTER_COMPONENTS();
      while (!t_register.IsCompleted)
      {
        m_client.XsmClient.Update();
        await Task.Yield();
      }

      var t_clear = m_client.CLEAR_SCENEAsync();
      while (!t_clear.IsCompleted)
      {
        m_client.XsmClient.Update();
        await Task.Yield();
      }

      if (t_clear.Result == (int)XC_RetType.XC_CLIENT_ERROR)
        success = false;

      t_clear = m_client.CLEAR_TRIMESHESAsync();
      while (!t_clear.IsCompleted)
      {
        m_client.XsmClient.Update();
        await Task.Yield();
      }

      return success;
    }

    /// <summary>
    /// When this instance started the embedded server, the client's transport and the server are
    /// disposed; with a caller-supplied client, the progress subscription is unbound only if its
    /// bind ran to completion.
    /// </summary>
    public void EndResolveComponentsClientSide(IUnityEditorComponent[] references = null)
    {
      if (references != null)
      {
        for (int i = 0; i < references?.Length; ++i)
        {
          references[i].Destroy();
        }
      }

      m_client?.Clear();
      if (xsmServer != null)
      {
        m_client?.XsmClient?.Dispose();
      }
      xsmServer?.Dispose(m_config.desc, ref m_client);
      if (m_client != null)
      {
        m_client.onOperationStarted -= ForwardProgress;
        if (xsmServer == null && m_progress?.Status == TaskStatus.RanToCompletion)
          m_client.XsmClient.unbind_publish(m_progress.Result);
      }
    }

    /// <summary>
    /// Axes and handedness are the same on both paths; with no reference scene, fixed defaults
    /// replace timestep, engine, tolerances and voxel size, and the persistence subfolder is left
    /// unset.
    /// </summary>
    private void CreateAndConfigureScene(XdeScene scene)
    {
      m_scene = (xde.client.core.Scene)(m_client.CreateComponent(xde.client.core.Scene.Type));
      m_scene.p_name = "tp scene";
      m_scene.p_vertical_direction_up = new Vector3(0.0f, 1.0f, 0.0f);
      m_scene.p_first_horizontal_direction = -new Vector3(1.0f, 0.0f, 0.0f);
      m_scene.p_second_horizontal_direction = new Vector3(0.0f, 0.0f, 1.0f);
      m_scene.p_earth_rotation = Quaterniond.identity;
      m_scene.p_frames_are_left_handed = true;
      if (scene == null)
      {
        m_scene.p_timestep=0.01;
        m_scene.p_vertical_direction_up=new Vector3(0.0f, 1.0f, 0.0f);
        m_scene.p_first_horizontal_direction=-new Vector3(1.0f, 0.0f, 0.0f);
        m_scene.p_second_horizontal_direction=new Vector3(0.0f, 0.0f, 1.0f);
        m_scene.p_earth_rotation=Quaterniond.identity;
        m_scene.p_frames_are_left_handed=true;
        m_scene.p_CollisionEngine=0;
        m_scene.p_LMDmax=0.05;
        m_scene.p_angle_tolerance=0.05;
        m_scene.p_voxel_size=0.0;
        return;
      }
      m_scene.p_timestep = scene.timeStep;
      m_scene.p_CollisionEngine = scene.engine;
      m_scene.p_LMDmax = scene.LMDmax;
      m_scene.p_angle_tolerance = scene.angleTolerance;
      m_scene.p_voxel_size = scene.voxelSize;
      m_scene.p_persistence_subfolder = scene.PersistenceSceneSubFolder;
    }

    /// <summary>
    /// Each stage is skipped when already done: transport, then session, then client init, which
    /// runs on every successful path. Any exception logs RpcError and returns false.
    /// </summary>
    private async Task<bool> TryServerConnection()
    {
      try
      {
        if (m_client.XsmClient.ConnectedToServer==false)
        {
          string serverUri = null;
          string serverRealm;
          // The embedded server is reached over a WebSocket on loopback at the configured port
          // with a fixed realm; a remote server takes realm and URI from the connection settings.
          if (m_config.desc.useEmbeddedServer == true)
          {
            serverRealm = "xsm_server";
            serverUri="ws://127.0.0.1:"+m_config.desc.connection.serverPort.ToString()+"/ws";
          }
          else
          {
            serverRealm = m_config.desc.connection.serverRealm;
            serverUri= m_config.desc.connection.getServerUri();
          }

          Task task;
          if (m_client.XsmClient.ConnectedToTransport==false)
          {
            Debug.LogWarning("connecting to "+serverUri);
            task = m_client.XsmClient.TransportConnect(serverUri, m_config.desc.connection.getProxyData(), m_config.desc.connection.trustAllCertificates, false);
            // Stops once the transport is up or the task finishes. A task that never does either
            // leaves this loop spinning.
            while (!m_client.XsmClient.ConnectedToTransport && !task.IsCompleted)
            {
              await Task.Yield();
            }
            if (task.IsFaulted == true || !m_client.XsmClient.ConnectedToTransport)
            {
              Debug.LogError("Connection to server failed. Aborting");
              return false;
            }
          }
          else
          {
            Debug.Log("Already connected to "+serverUri);
          }

          if (m_client.XsmClient.ConnectedToServer==false)//not connected to WAMP session yet
          {
            Debug.Log("Transport connection completed, opening session '" + serverRealm + "'");
            string sessionDeviceId = m_config.desc.id;
            string sessionLocation = m_config.desc.connection.location;
            string sessionIdentityName = m_config.desc.connection.userName;
            string password = m_config.desc.connection.password;

            task = m_client.XsmClient.OpenSession(serverRealm, sessionDeviceId, sessionLocation, sessionIdentityName, password);

            while (!m_client.XsmClient.ConnectedToServer && !task.IsFaulted)
            {
              m_client.XsmClient.Update();
              await Task.Yield();
            }
            if (task.IsFaulted == true)
            {
              Debug.LogError("Could not open wamp session. Aborting");
              return false;
            }
            Debug.Log("wamp session opened");
          }
          else
          {
            Debug.Log("Session '"+serverRealm+"' with id '"+m_config.desc.id+"' already opened.");
          }
        }

        var init = m_client.init();
        while (!init.IsCompleted)
        {
          m_client.XsmClient.Update();
          await Task.Yield();
        }
        return true;
      }
      catch (Exception)
      {
        Debug.LogWarning("connection to server failed " + m_client.RpcError);
        return false;
      }
    }

    /// <summary>
    /// This is async void, so exceptions from the bind are not observed by any caller. The first
    /// started operation binds the progress subscription; it reports the last started operation.
    /// </summary>
    private async void ForwardProgress(string op)
    {
      m_operation = op;
      if (m_client.XsmClient != null && m_progress == null)
      {

        m_progress = m_client.XsmClient.bind_publish<float>("xsm.operation.progress", (float p) =>
        {
          progressAction?.Invoke(m_operation, p);
        });
        await m_progress;
      }
    }

    /// <summary>
    /// Non-null only when this instance started the embedded server.
    /// </summary>
    private XsmServer xsmServer;
    private string m_operation;
    /// <summary>
    /// Pending or finished bind of the progress topic; its result is the id given to
    /// unbind_publish.
    /// </summary>
    private Task<almedor.wamp.Id> m_progress;
  }//SuperComponentResolve
}
