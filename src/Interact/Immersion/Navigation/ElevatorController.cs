/*
 * Moves the m_user transform straight up or down in world space, scaled by rate and frame time.
 * Any horizontal part of the requested direction is dropped.
 */
using UnityEngine;

namespace Interact.Immersion.Navigation
{
    public class ElevatorController : MoveController
    {
        private void Elevator(Vector3 p_direction, float p_rate)
        {
            // do not allow movements in the x/z-plane
            p_direction.x = 0;
            p_direction.z = 0;
            // Because x and z are zeroed, a diagonal input moves only as fast as its vertical
            // part.
            m_user.transform.Translate(p_direction * p_rate * Time.deltaTime, Space.World);
       }

        protected override void Move(Vector3 p_direction, float p_rate)
        {
            Elevator(p_direction, p_rate);
        }
    }
}
