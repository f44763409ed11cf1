/*
 * Drives a collision monitor on a part with a rigid body through RigidBodyManager's static
 * helpers, checking the monitor components left on the part in each mode. The monitor is created
 * once and targets are added. Its mode is then switched from contact to interference to none, and
 * finally the monitor is removed.
 */
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Studio;
using UnityEngine;
using Xunit;
using mode = xde_types.core.collision_mode;

namespace Tests.Studio
{
    public class RigidBodyManagerTests : StudioScene
    {
        [Fact]
        public void A_parts_collision_monitor_watches_its_rigid_bodies_in_the_mode_chosen_and_against_the_bodies_chosen()
        {
            var root = new GameObject("scene");
            var part = Add<XdeRigidBody>("conveyor", root).transform;
            var other = Add<XdeRigidBody>("box", root).transform;
            var plain = new GameObject("no body").transform;

            XdeColliderMonitor monitor = RigidBodyManager.CreateCollisionMonitor(part);
            // A second create on the same part returns the existing monitor.
            Assert.Same(monitor, RigidBodyManager.CreateCollisionMonitor(part));
            // A target flagged true becomes the monitored body, while false adds a body to watch
            // against. The single contacts monitor checked below shows that the repeat and the
            // object without a body add nothing.
            RigidBodyManager.AddBodyTarget(monitor, part, true);
            RigidBodyManager.AddBodyTarget(monitor, part, true);
            RigidBodyManager.AddBodyTarget(monitor, plain, true);
            RigidBodyManager.AddBodyTarget(monitor, other, false);
            Assert.Equal(mode.CONTACT, RigidBodyManager.GetMonitorMode(monitor));
            Assert.Equal(part.GetComponent<XdeRigidBody>(), part.GetComponents<XdeContactsMonitor>().Single().bodyA);
            Assert.Equal(new[] { other.GetComponent<XdeRigidBody>() }, RigidBodyManager.GetOtherTargets(monitor));

            // Changing the mode replaces the contacts monitor with an interference monitor on the
            // same body, and NONE leaves neither.
            RigidBodyManager.SetMonitorMode(monitor, mode.INTERFERENCE);
            Assert.Empty(part.GetComponents<XdeContactsMonitor>());
            Assert.Equal(part.GetComponent<XdeRigidBody>(), part.GetComponents<XdeInterferencesMonitor>().Single().bodyA);
            Assert.Equal(mode.INTERFERENCE, RigidBodyManager.GetMonitorMode(monitor));

            RigidBodyManager.SetMonitorMode(monitor, mode.NONE);
            Assert.Empty(part.GetComponents<XdeInterferencesMonitor>());
            Assert.Equal(mode.NONE, RigidBodyManager.GetMonitorMode(monitor));

            RigidBodyManager.RemoveCollisionMonitor(monitor);
            Assert.Null(part.GetComponent<XdeColliderMonitor>());
        }
    }
}
