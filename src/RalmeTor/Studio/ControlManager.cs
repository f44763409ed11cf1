/*
 * Manages robot monitor objects and their display state in the scene. On Awake it subscribes to
 * the kinematics check event and the scene's simulation state event: displays and effort ratios
 * are shown only while the simulation is ACTIVE, and monitors that have lost their root or
 * effector body are destroyed after a check. It builds monitor game objects, sets their references
 * and limits, lists the jointed bodies of a monitored chain with their torque limits, and forwards
 * export commands to each monitor's exporter. Parameter changes are broadcast as RPCs that name
 * the target by its index in the FindObjectsOfType array, so the receiving side depends on that
 * array having the same order there.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using XdeNetwork;
using RalmeTor.Core;
using RalmeTor.Control;

namespace RalmeTor.Studio
{
  public class ControlManager : MonoBehaviour
  {
    /// <summary>
    /// Taken from the same game object in Awake; when it is null, UpdateMonitorParams and
    /// UpdateDisplayerParams send nothing.
    /// </summary>
    private XdeIdentity xdeIdentity;
    private XdeScene    xdeScene;

    /// <summary>
    /// Requires an XdeScene in the scene: FindObjectOfType returns null otherwise, and the event
    /// subscription on the next line then throws. CheckObjects is attached to a static event, so it
    /// is called whenever KinematicsManager raises ObjectsChecked.
    /// </summary>
    void Awake()
    {
      KinematicsManager.ObjectsChecked += CheckObjects;
      xdeIdentity = GetComponent<XdeIdentity>();
      xdeScene = FindObjectOfType<XdeScene>();
      xdeScene.SimulationStateChangedEvent += SimulationStateChanged;
    }

    #region simStart
    public void SimulationStateChanged(RalmeTor.Core.SIMULATION_STATE state)
    {
      // Only ACTIVE turns displays on; every other state hides them.
      bool showDisplays = (state == RalmeTor.Core.SIMULATION_STATE.ACTIVE);
      ShowDisplay(showDisplays);
    }
    
    public void ShowDisplay(bool show)
    {
      // Affects every monitor display in the scene, including ones this manager did not create.
      XdeControlRobotMonitorDisplay[] displayers = GameObject.FindObjectsOfType<XdeControlRobotMonitorDisplay>();
      // Show displays
      foreach (XdeControlRobotMonitorDisplay displayer in displayers)
      {
        displayer.showDisplay = show;
      }

      // Hide or show efforts ratio
      ShowEffortsRatios(show);
    }

    public void ShowEffortsRatios(bool show)
    {
      // Sets the ratio flag on every efforts viewer in the scene to the same value as the monitor
      // displays.
      XdeControlEffortsViewer [] viewers = GameObject.FindObjectsOfType<XdeControlEffortsViewer>();
      foreach (XdeControlEffortsViewer viewer in viewers)
      {
        viewer.showRatios = show;
      }
    }
    #endregion

    #region BinSerialization
    /// <summary>
    /// Runs after each kinematics check and removes a monitor's whole game object when its model
    /// has no root body or it has no effector body. Unity's overloaded == makes a destroyed rigid
    /// body compare equal to null, so deleting a body triggers removal.
    /// </summary>
    public void CheckObjects()
    {
      XdeControlRobotMonitor[] monitors = GameObject.FindObjectsOfType<XdeControlRobotMonitor>();
      foreach (var monitor in monitors)
      {
        if ((monitor.model.rootBody == null) || (monitor.body == null))
        {
          RemoveRobotMonitor(monitor);
        }
      }
    }

    #endregion

    #region Ui
    /// <summary>
    /// Builds a monitor object under parent with the model, monitor, exporter, display and
    /// complement wired in a chain: the monitor points at the model, and the exporter and display
    /// point at the monitor. Every display indicator starts switched off.
    /// </summary>
    public void AddRobotMonitor(Transform parent)
    {
      GameObject go = new GameObject("Robot Monitor");
      go.transform.parent = parent;
      XdeControlModel control = go.AddComponent<XdeControlModel>();
      control.useGravity = true;

      XdeControlRobotMonitor monitor = go.AddComponent<XdeControlRobotMonitor>();
      monitor.model = control;

      XdeControlRobotMonitorExporter exporter = go.AddComponent<XdeControlRobotMonitorExporter>();
      exporter.monitor = monitor;
      exporter.samplingPeriod = 0.05; // 50 ms
      
      XdeControlRobotMonitorDisplay display = go.AddComponent<XdeControlRobotMonitorDisplay>();
      display.monitor = monitor;
      display.manipDisplay = false;
      display.massDisplay = false;
      display.effortDisplay = false;
      display.projectedMassDisplay = false;
      display.kineticEnergyDisplay = false;
      display.toolFrameVelocityDisplay = false;

      // Added last because on an active object AddComponent runs the complement's Awake at once,
      // and that Awake looks up the display component, which must already exist.
      go.AddComponent<XdeControlRobotMonitorComplement>();
    }

    public void RemoveRobotMonitor(XdeControlRobotMonitor monitor)
    {
      // Destroys the game object at once rather than at the end of the frame, so the model,
      // exporter, display and complement are removed together.
      DestroyImmediate(monitor.gameObject);
    }

    public void SetRobotMonitorRoot(XdeControlRobotMonitor monitor, Transform root)
    {
      // Leaves everything unchanged for a null root, a root that KinematicsManager does not report
      // as physicalized, or a missing monitor or model.
      if(root == null || !KinematicsManager.IsPartPhysicalized(root) || monitor?.model == null)
      {
        return;
      }
      // Set root reference
      monitor.model.rootBody = root.GetComponent<XdeRigidBody>();
      // Update body chain
      monitor.model.UpdateBodies();
    }

    public void SetRobotMonitorEffector(XdeControlRobotMonitor monitor, Transform effector)
    {
      // Unlike SetRobotMonitorRoot, this method needs a non-null monitor.
      if(effector == null || !KinematicsManager.IsPartPhysicalized(effector))
      {
        return;
      }
      monitor.body = effector.GetComponent<XdeRigidBody>();
    }

    public void SetRobotMonitorFrame(XdeControlRobotMonitor monitor, Transform frame)
    {
      monitor.toolFrame = frame;
    }

    public void SetRobotMonitorSensor(XdeControlRobotMonitor monitor, Transform sensor)
    {
      monitor.sensorFrame = sensor;
    }

    public void SetRobotMonitorMaxEffort(XdeControlRobotMonitor monitor, float maxValue)
    {
      // This setter and the other limit setters change only the local monitor; UpdateMonitorParams
      // sends maxEffort, maxEnergy, maxSpeed, maxPressure and contactArea to peers.
      monitor.maxEffort = maxValue;
    }
    
    public void SetRobotMonitorMaxSpeed(XdeControlRobotMonitor monitor, float maxValue)
    {
      monitor.maxSpeed = maxValue;
    }

    public void SetRobotMonitorMaxEnergy(XdeControlRobotMonitor monitor, float maxValue)
    {
      monitor.maxEnergy = maxValue;
    }

    public void SetRobotMonitorMaxPressure(XdeControlRobotMonitor monitor, float maxValue)
    {
      monitor.maxPressure = maxValue;
    }

    public void SetRobotMonitorContactArea(XdeControlRobotMonitor monitor, float area)
    {
      monitor.contactArea = area;
    }

    /// <summary>
    /// Returns an empty list for a null monitor. Otherwise it refreshes the model's body chain and
    /// keeps only bodies that carry a hinge or prismatic joint, in chain order. Example: base,
    /// link1 (hinge), link2 (prismatic), tool (no joint) gives [link1, link2].
    /// </summary>
    public List<XdeRigidBody> GetRobotMonitorBodies(XdeControlRobotMonitor monitor)
    {
      List<XdeRigidBody> bodies = new List<XdeRigidBody>();
      if(monitor == null)
      {
        return bodies;
      }
      monitor.model.UpdateBodies();
      List<XdeRigidBody> modelBodies = monitor.model.Bodies;
      for(int i = 0; i < modelBodies.Count; ++i)
      {
        // filter out non-movable bodies
        if(modelBodies[i].GetComponent<XdeHingeJoint>() != null || modelBodies[i].GetComponent<XdePrismaticJoint>() != null)
        {
          bodies.Add(modelBodies[i]);
        }
      }
      return bodies;
    }

    /// <summary>
    /// Returns one value per body from GetRobotMonitorBodies, in the same order. Each body takes
    /// the torque of its first matching pair, or defaultMaxTorque if it has none. Example: bodies
    /// [A, B], pairs [(B, 12)], default 50 gives [50, 12].
    /// </summary>
    public List<double> GetRobotMonitorMaxTorques(XdeControlRobotMonitor monitor)
    {
      List<double>     maxTorques   = new List<double>();

      if (monitor == null)
      {
        return maxTorques;
      }

      List<XdeRigidBody> bodies = GetRobotMonitorBodies(monitor);
      for(int i = 0; i < bodies.Count; ++i)
      {
        double maxTorque = monitor.defaultMaxTorque;
        for(int j = 0; j < monitor.maxTorques.Count; ++j)
        {
          if(monitor.maxTorques[j].body == bodies[i])
          {
            maxTorque = monitor.maxTorques[j].torque;
            break;
          }
        }
        maxTorques.Add(maxTorque);
      }
      return maxTorques;
    }

    public void SetRobotMonitorMaxTorque(XdeControlRobotMonitor monitor, XdeRigidBody rb, double maxTorque)
    {
      if (monitor == null)
      {
        return;
      }

      // Removes at most the first pair for rb and then appends the new pair, so an updated entry
      // moves to the end of the list.
      for(int i = 0; i < monitor.maxTorques.Count; ++i)
      {
        if(monitor.maxTorques[i].body == rb)
        {
          monitor.maxTorques.RemoveAt(i);
          break;
        }
      }
      monitor.maxTorques.Add(new XdeControlRobotMonitor.PairRBDouble(rb, maxTorque));
    }

    #endregion

    #region RobotMonitorExport
    public async Task StartRobotMonitorExportAsync(XdeControlRobotMonitor monitor)
    {
      // The exporter is null for a null monitor or when no exporter component exists; the task
      // then completes without doing anything, as in the other export helpers.
      XdeControlRobotMonitorExporter exporter = monitor?.GetComponent<XdeControlRobotMonitorExporter>();
      if (exporter == null)
      {
        return;
      }

      await exporter.BeginExportAsync();
    }

    public async Task StopRobotMonitorExportAsync(XdeControlRobotMonitor monitor)
    {
      XdeControlRobotMonitorExporter exporter = monitor?.GetComponent<XdeControlRobotMonitorExporter>();
      if (exporter == null)
      {
        return;
      }

      await exporter.EndExportAsync();
    }

    public async Task AddRobotMonitorExportLineAsync(XdeControlRobotMonitor monitor)
    {
      XdeControlRobotMonitorExporter exporter = monitor?.GetComponent<XdeControlRobotMonitorExporter>();
      if (exporter == null)
      {
        return;
      }

      await exporter.WriteLineAsync();
    }

    public void SetRobotMonitorExportFile(XdeControlRobotMonitor monitor, string fileName)
    {
      XdeControlRobotMonitorExporter exporter = monitor?.GetComponent<XdeControlRobotMonitorExporter>();
      if (exporter == null)
      {
        return;
      }
      
      exporter.exportFile = fileName;
    }

    public string GetRobotMonitorExportFile(XdeControlRobotMonitor monitor)
    {
      XdeControlRobotMonitorExporter exporter = monitor?.GetComponent<XdeControlRobotMonitorExporter>();
      if (exporter == null)
      {
        // An empty string means no exporter was found, not a file name that was set.
        return "";
      }
      
      return exporter.exportFile;
    }

    public bool IsRobotMonitorExporting(XdeControlRobotMonitor monitor)
    {
      XdeControlRobotMonitorExporter exporter = monitor?.GetComponent<XdeControlRobotMonitorExporter>();
      if (exporter == null)
      {
        return false;
      }

      return exporter.IsExporting;
    }

    #endregion

    #region RobotMonitorDisplayer
    public void UpdateMonitorParams(XdeControlRobotMonitor monitor)
    {
      if(monitor == null)
      {
        return;
      }
      if(xdeIdentity != null)
      {
        // Sends the five limits to every peer, keyed by the monitor's scene index. The argument
        // order must match the parameters of RPCUpdateMonitorParams.
        xdeIdentity.CallRPC("RPCUpdateMonitorParams", XdeRPCMode.All, null, GetMonitorId(monitor), monitor.maxEffort, monitor.maxEnergy, monitor.maxSpeed, monitor.maxPressure, monitor.contactArea);
      }
    }

    /// <summary>
    /// Resolves the index back through GetMonitor. An index missing from the local array, such as
    /// -1 from GetMonitorId, makes the array access throw.
    /// </summary>
    [XdeRPC]
    void RPCUpdateMonitorParams(int monitorId, float effortMax, float energyMax, float speedMax, float pressureMax, float area)
    {
      XdeControlRobotMonitor monitor = GetMonitor(monitorId);
      monitor.maxEffort = effortMax;
      monitor.maxEnergy = energyMax;
      monitor.maxSpeed = speedMax;
      monitor.maxPressure = pressureMax;
      monitor.contactArea = area;
    }

    public void UpdateDisplayerParams(XdeControlRobotMonitorDisplay displayer)
    {
      if(displayer == null)
      {
        return;
      }
      if(xdeIdentity != null)
      {
        // Sends six visibility flags and then six scales. This order must match the parameters of
        // RPCUpdateDisplayerParams.
        xdeIdentity.CallRPC("RPCUpdateDisplayerParams", XdeRPCMode.All, null, GetDisplayerId(displayer), displayer.manipDisplay, displayer.massDisplay, displayer.projectedMassDisplay, displayer.effortDisplay, displayer.kineticEnergyDisplay, displayer.toolFrameVelocityDisplay, displayer.manipScale, displayer.massScale, displayer.projectedMassScale, displayer.effortScale, displayer.kineticEnergyScale, displayer.toolFrameVelocityScale);
      }
    }

    /// <summary>
    /// Copies each flag and scale onto the displayer at the same index in the local
    /// FindObjectsOfType array; an index that is not present throws.
    /// </summary>
    [XdeRPC]
    void RPCUpdateDisplayerParams(int   displayerId, 
                                  bool  showManip, 
                                  bool  showMass,
                                  bool  showProjMass,
                                  bool  showEffort,
                                  bool  showEnergy,
                                  bool  showSpeed,
                                  float manipScale, 
                                  float massScale,
                                  float projMassScale,
                                  float effortScale,
                                  float energyScale, 
                                  float speedScale)
    {
      XdeControlRobotMonitorDisplay displayer = GetDisplayer(displayerId);
      displayer.manipDisplay = showManip;
      displayer.massDisplay = showMass;
      displayer.projectedMassDisplay = showProjMass;
      displayer.effortDisplay = showEffort;
      displayer.kineticEnergyDisplay = showEnergy;
      displayer.toolFrameVelocityDisplay = showSpeed;
      displayer.manipScale = manipScale;
      displayer.massScale = massScale;
      displayer.projectedMassScale = projMassScale;
      displayer.effortScale = effortScale;
      displayer.kineticEnergyScale = energyScale;
      displayer.toolFrameVelocityScale = speedScale;
    }
    #endregion
    
    #region Helpers
    /// <summary>
    /// The ID is the monitor's position in the current FindObjectsOfType array, or -1 when the
    /// monitor is not in it. GetMonitor performs the reverse lookup.
    /// </summary>
    private int GetMonitorId(XdeControlRobotMonitor monitor)
    {
      XdeControlRobotMonitor[] monitors = GameObject.FindObjectsOfType<XdeControlRobotMonitor>();
      return System.Array.IndexOf<XdeControlRobotMonitor>(monitors, monitor);
    }

    private XdeControlRobotMonitor GetMonitor(int monitorId)
    {
      XdeControlRobotMonitor[] monitors = GameObject.FindObjectsOfType<XdeControlRobotMonitor>();
      return monitors[monitorId];
    }

    /// <summary>
    /// Same index scheme as GetMonitorId, applied to displays.
    /// </summary>
    private int GetDisplayerId(XdeControlRobotMonitorDisplay displayer)
    {
      XdeControlRobotMonitorDisplay[] displayers = GameObject.FindObjectsOfType<XdeControlRobotMonitorDisplay>();
      return System.Array.IndexOf<XdeControlRobotMonitorDisplay>(displayers, displayer);
    }

    private XdeControlRobotMonitorDisplay GetDisplayer(int displayerId)
    {
      XdeControlRobotMonitorDisplay[] displayers = GameObject.FindObjectsOfType<XdeControlRobotMonitorDisplay>();
      return displayers[displayerId];
    }
    #endregion
  }
}
