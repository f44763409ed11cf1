/*
 * Watches the operations that XdeStudioProgressBridge reports while a one-body scene starts and
 * then stops physics on a served connection. Each sequence is compared with a fixed order of
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Studio;
using Xunit;
using Op = RalmeTor.Studio.XdeStudioProgressBridge.STARTING_OPERATION;

namespace Tests.Studio
{
    public class ProgressBridgeTests : Tests.Modules.ModuleScene
    {
        [Fact]
        public void The_steps_of_a_physics_start_and_stop_are_reported_in_order()
        {
            Serve();
            var scene = Add<XdeScene>("World");
            scene.autoStart = false;
            Add<XdeRigidBody>("Part");
            var bridge = Add<XdeStudioProgressBridge>("Progress");
            var steps = new List<Op>();
            // Repeated reports of the same operation, as with several ratios within one step, are
            // dropped, so the list holds each change of step once.
            bridge.ProgressReport += (op, ratio) => { if (steps.Count == 0 || steps.Last() != op) steps.Add(op); };
            bool connected = false;
            Boot();
            scene.OnServerConnection += () => { connected = true; return System.Threading.Tasks.Task.FromResult(0); };
            Assert.True(Frames(() => connected));
            Await(scene.StartPhysicAsync());
            Assert.Equal(new[] { Op.GENERATING_MODELS, Op.GENERATING_RIGID_BODIES, Op.GENERATING_JOINTS, Op.GENERATING_BEHAVIOR, Op.GENERATING_ENDED }, steps.ToArray());
            // The start steps are cleared so that the stop sequence is compared on its own.
            steps.Clear();
            Await(scene.StopPhysicAsync());
            Assert.Equal(new[] { Op.STARTING_STOP, Op.STARTING_LOAD_TABLE, Op.STARTING_UNLOAD_SCENE }, steps.ToArray());
        }
    }
}
