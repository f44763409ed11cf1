/*
 * Drives a client velocity-based manipulator. Create subscribes to the manager's SimulationStarted
 * event and starts in DETACHED. Attach, Detach and IsAttached keep a local status that mirrors the
 * server's attachment. Attach and IsAttached return false unless the simulation is ACTIVE. Destroy
 * runs the behaviour's end-of-simulation handler under the scene lock, then unsubscribes. Write
 * sends the observation frame each step when permitted.
 */
using System.Threading.Tasks;
using xde.unity.math;

namespace RalmeTor.Core.Component
{
  public class UCVelocityBasedManipulator: UnityComponent<xde.client.core.VelocityBasedManipulator, XdeVelocityBasedManipulator>
  {
    /// <summary>
    /// A local mirror of the attachment, used by Detach when the server cannot be asked.
    /// </summary>
    private MANIPULATOR_STATUS status;
    public async Task OnSimulationStarted()
    {
      await m_behaviour.OnSimulationStarted();
    }

    /// <summary>
    /// "new" hides the base members, so these run only when called through this type, as Create and
    /// Destroy do.
    /// </summary>
    new public void RegisterEvents()
    {
      if(m_manager!=null) { m_manager.SimulationStarted += OnSimulationStarted; }
    }

    new public void UnregisterEvents()
    {
      if(m_manager!=null) { m_manager.SimulationStarted -= OnSimulationStarted; }
    }

    public override void Create()
    {
      // The handler is registered before base.Create, so it is in place before the base creation
      // runs.
      RegisterEvents();
      base.Create();
      status = MANIPULATOR_STATUS.DETACHED;
    }

    public override void Configure()
    {
      m_icc.p_tau = m_behaviour.tau;
    }

    public override void Destroy()
    {
      XdeScene scene = UnityEngine.Object.FindObjectOfType<XdeScene>();
      if(scene!=null) {
        scene.RunWithLock(async () =>
        {
          await m_behaviour.OnSimulationEnded();
        });
      }
      UnregisterEvents();
      base.Destroy();
    }

    public async Task<bool> Attach()
    {
      if(m_icc == null ||
        m_behaviour.targetRigidBody == null || 
        m_manager.SimulationState != SIMULATION_STATE.ACTIVE)
      {
        return false;
      }
      // The id is taken before the attach call, so the same id is passed to
      // RefreshAttachedRigidBody.
      long bodyId = m_behaviour.targetRigidBody.Component.getId();
      bool success = await m_icc.call_attachAsync(bodyId);
      if (success)
      {
        await m_behaviour.targetRigidBody.AddLinkedManipulatorAsync();
        // The rigid body is linked first, then the behaviour is refreshed with the attached id.
        m_behaviour.RefreshAttachedRigidBody(true, bodyId); // called after the kinematic attach operation
      }
      // Only reached when the preconditions held; the early return above leaves status unchanged.
      status = success ? MANIPULATOR_STATUS.ATTACHED : MANIPULATOR_STATUS.DETACHED;
      return success;
    }

    public async Task<bool> Detach()
    {
      if (m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
      {
        // Physics is locked for the whole detach sequence and unlocked at the end of either
        // branch.
        await m_manager.LockPhysic(false);
        if (m_manager.ServerOK)
        {
          // IsAttached also refreshes status from the server.
          if (await IsAttached())
          {
            await m_behaviour.targetRigidBody.RemoveLinkedManipulatorAsync();
          }
          await m_icc.call_detachAsync();
          m_behaviour.RefreshAttachedRigidBody(false, -1);
        }
        else
        {
          // Without the server, the last known status decides whether the rigid body is unlinked.
          if (status == MANIPULATOR_STATUS.ATTACHED)
          {
            await m_behaviour.targetRigidBody.RemoveLinkedManipulatorAsync();
          }
          status = MANIPULATOR_STATUS.DETACHED;
          m_behaviour.RefreshAttachedRigidBody(false, -1);
        }
        await m_manager.UnlockPhysic();
      }
  
      // Status always ends DETACHED and true is returned, even when nothing was done.
      status = MANIPULATOR_STATUS.DETACHED;
      return true;
    }

    public async Task<bool> SetDevice()
    {
      bool retVal = m_icc != null && m_behaviour.device != null && m_behaviour.device.isActiveAndEnabled;
      if (retVal) { retVal = await m_icc.call_setDeviceAsync(m_behaviour.device.DeviceId); }
      return retVal;
    }

    public async Task<bool> IsAttached()
    {
      bool retVal = m_icc != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
        if (retVal) { retVal = await m_icc.call_isAttachedAsync(); }
      // A false result, including the inactive-simulation case, marks the manipulator detached.
      status = retVal ? MANIPULATOR_STATUS.ATTACHED : MANIPULATOR_STATUS.DETACHED;
      return retVal;
    }

    public override void Write()
    {
      // Without permission the frame is not written this step.
      if (!m_behaviour.CheckPermission())
      {
        return;
      }
      if (m_icc != null && m_behaviour.useObservationFrame && m_behaviour.observationFrame != null)
      {
        Displacementd disp = Displacementd.FromTransformWorld(m_behaviour.observationFrame);
        m_icc.write_observation_frame(disp);
      }
    }

    enum MANIPULATOR_STATUS
    {
      DETACHED = 0,
      ATTACHED = 1
    };

  }
}
