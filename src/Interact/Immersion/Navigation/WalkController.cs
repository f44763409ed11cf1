/*
 * Moves the user across the horizontal plane at a given rate per second and, when enabled, eases
 * their height to the ground found below the head.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace Interact.Immersion.Navigation
{

    // Inherit from MoveController
    public class WalkController : MoveController
    {
        [SerializeField] private LayerMask m_groundLayerMask;
        [SerializeField] private bool m_followGroundLevel = true;

        protected override void Move(Vector3 p_direction, float p_rate)
        {
            Walk(p_direction, p_rate);
        }

        // Move in the p_direction with p_rate.
        private void Walk(Vector3 p_direction, float p_rate)
        {
            if (m_followGroundLevel)
            {
                CheckGroundLevel();
            }
            // The vertical component of the direction is dropped, so height changes come only from
            // ground following.
            p_direction.y = 0;
            m_user.transform.Translate(p_direction * p_rate * Time.deltaTime, Space.World);
        }


        private async void CheckGroundLevel()
        {
            // Casts straight down from the head with no distance limit, ignoring triggers.
            if (Physics.Raycast(m_head.position, Vector3.down, out var l_hit, layerMask: m_groundLayerMask, maxDistance: Mathf.Infinity, queryTriggerInteraction: QueryTriggerInteraction.Ignore))
            {
                // No transition starts when the user is already exactly at ground height.
                if (m_user.position.y == l_hit.point.y) return;

                await FollowGroundLevel(l_hit.point.y);
            }
        }

        private async Task FollowGroundLevel(float p_groundLevelHeight)
        {
            const float l_transitionDuration = 0.15f;
            var l_elapsedTime = 0f;
            var l_startingUserHeight = m_user.position.y;
            var l_groundLevelHeight = p_groundLevelHeight;
            
            // Height is interpolated over 0.15 s of accumulated frame time, yielding between
            // steps. The final assignment lands exactly on the ground because the loop's last
            // fraction is below 1; for example, 0.05 s frames give fractions 0, 0.33 and 0.67.
            while (l_elapsedTime < l_transitionDuration)
            {
                var l_userYPosition = Mathf.Lerp(l_startingUserHeight, l_groundLevelHeight, l_elapsedTime / l_transitionDuration);
                m_user.position = new Vector3(m_user.position.x, l_userYPosition, m_user.position.z);
                l_elapsedTime += Time.deltaTime;
                await Task.Yield();
            }
            m_user.position = new Vector3(m_user.position.x, l_groundLevelHeight, m_user.position.z);
        }
        
    }
}
