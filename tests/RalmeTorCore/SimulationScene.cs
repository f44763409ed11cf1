using System;
using UnityEngine;
using Xunit;
using RalmeTor.Core;
using xde.unity.math;

namespace Tests.RalmeTorCore
{
    /// <summary>
    /// A scene of a free box (with a mesh collider) carrying an arm on a hinge, run against the
    /// physics server stand-in that .ci/run starts (Resources/XsmClientSettings points at it).
    /// </summary>
    public abstract class SimulationScene : RalmeTorScene
    {
        protected XdeScene scene;
        protected XdeRigidBody box, arm;
        protected bool connected;

        protected void BuildScene(bool autoStart, Action more = null)
        {
            Load(() =>
            {
                scene = Add<XdeScene>("World");
                scene.autoStart = autoStart;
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

        protected bool Active() { return Frames(() => scene.SimulationState == SIMULATION_STATE.ACTIVE || scene.SimulationState == SIMULATION_STATE.FAILED) && scene.SimulationState == SIMULATION_STATE.ACTIVE; }
    }
}
