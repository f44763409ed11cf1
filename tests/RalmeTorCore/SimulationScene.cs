using System;
using UnityEngine;
using Xunit;
using RalmeTor.Core;
using xde.unity.math;

namespace Tests.RalmeTorCore
{
    /// <summary>
    /// A scene of a free box (with a mesh collider) carrying an arm on a hinge, run against the
    /// physics server stand-in (its own process for these tests).
    /// </summary>
    public abstract class SimulationScene : RalmeTorScene
    {
        protected SimulationScene(PhysicsServer server) { server.PointSettings(); }

        protected XdeScene scene;
        protected XdeRigidBody box, arm;
        protected bool connected;

        protected void BuildScene(Action more = null)
        {
            Load(() =>
            {
                scene = Add<XdeScene>("World");
                scene.autoStart = false;
                box = Add<XdeRigidBody>("Box");
                box.transform.position = new Vector3(0, 1, 0);
                box.gameObject.AddComponent<XdeFreeJoint>();
                var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                Add<XdeMeshCollider>("BoxCollider", box.transform).mesh = cube.GetComponent<MeshFilter>().sharedMesh;
                UnityEngine.Object.DestroyImmediate(cube);
                arm = Add<XdeRigidBody>("Arm", box.transform);
                arm.transform.localPosition = new Vector3(1, 0, 0);
                var hinge = arm.gameObject.AddComponent<XdeHingeJoint>();
                hinge.parentBody = box;
                hinge.axis = Vector3.right;
                more?.Invoke();
                Boot();
                scene.OnServerConnection += () => { connected = true; return System.Threading.Tasks.Task.FromResult(0); };
            });
        }

        /// <summary>A simulation still running is stopped, which clears the server's scene for the next test.</summary>
        public override void Dispose()
        {
            if (scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                Run(scene.StopPhysicAsync());
            base.Dispose();
        }

        protected bool Run(System.Threading.Tasks.Task task) { return Frames(() => task.IsCompleted) && task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion; }

        /// <summary>Once connected, starts the simulation.</summary>
        protected bool Started()
        {
            return Frames(() => connected) && Run(scene.StartPhysicAsync()) && scene.SimulationState == SIMULATION_STATE.ACTIVE;
        }
    }
}
