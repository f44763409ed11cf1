/*
 * Configures a client web-service grasp manipulator with the gripper, HTTP getter, state pointer,
 * scale, offset, tolerance and weld option, plus the non-null gripper parts and their joints.
 * Grasp and Ungrasp forward the request and return false when m_icc is absent.
 */
using System.Threading.Tasks;

namespace RalmeTor.Core.Component
{
public class UCWSToGraspManipulator : UnityComponent<xde.client.core.WsToGraspManipulator, XdeWSToGraspManipulator>
{
  public override void Configure()
  {
    m_icc.gripper = m_behaviour.gripper.Component;
    m_icc.httpGetter = m_behaviour.webserviceGetter.Component.ClientComponent;
    // A bad pointer only logs an error; configuration continues.
    if(!string.IsNullOrEmpty(m_behaviour.gripperPointer) && m_behaviour.gripperPointer[0] != '/') 
    {
      UnityEngine.Debug.LogError("XdeWSToGraspManipulator.gripperPointer " + m_behaviour.name + " shall be null or start with '/'");
    }
    m_icc.p_gripper_state_pointer = m_behaviour.gripperPointer;
    m_icc.p_gripper_state_scale = m_behaviour.gripperScale;
    m_icc.p_gripper_state_offset = m_behaviour.gripperOffset;
    m_icc.p_gripper_tolerance = m_behaviour.gripperTolerance;
    m_icc.p_weldParts = m_behaviour.weldParts;
    for (int i = 0; i < m_behaviour.gripperParts.Count; ++i)
    {
      // Null parts are skipped in both lists at once, so gripperParts and gripperPartsJoints stay
      // index-aligned.
      if(m_behaviour.gripperParts[i] != null)
      {
        m_icc.gripperParts.Add(m_behaviour.gripperParts[i].Component);
        // A part without an XdeJoint adds a null joint, which keeps the two lists the same length.
        m_icc.gripperPartsJoints.Add(m_behaviour.gripperParts[i].GetComponent<XdeJoint>()?.Joint);
      }
    }
  }
  public async Task<bool> Grasp()
  {
    bool result = m_icc != null;
    if(result) { result = await m_icc.call_graspAsync(); }
    return result;
  }
  public async Task<bool> Ungrasp()
  {
    bool result = m_icc != null;
    if(result) { result = await m_icc.call_ungraspAsync(); }
    return result;
  }
}
}
