/*
 * Moves the m_user transform in world space along the whole requested direction, scaled by rate
 * and frame time, with no axis held fixed.
 */
using UnityEngine;

namespace Interact.Immersion.Navigation
{
    public class FlyController : MoveController
    {
        private void Fly(Vector3 p_direction, float p_rate)
        {
            m_user.transform.Translate(p_direction * p_rate * Time.deltaTime, Space.World);
        }

        protected override void Move(Vector3 p_direction, float p_rate)
        {
            Fly(p_direction, p_rate);
        }
    }
}
