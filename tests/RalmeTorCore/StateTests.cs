/*
 * Runs against the shared physics server process, first checking that a saved state file restores
 * body positions after the simulation stops. It then checks that inputs recorded on the server can
 * be saved, loaded and replayed. Each test starts the simulation through SimulationScene before
 * acting on the box.
 */
using System.IO;
using UnityEngine;
using Xunit;
using RalmeTor.Core;
using xde.unity.math;

namespace Tests.RalmeTorCore
{
    /// <summary>
    /// The collection fixture gives every test in this collection the same PhysicsServer, which
    /// reaches the constructor below.
    /// </summary>
    [Collection("physics server")]
    public class StateTests : SimulationScene
    {
        public StateTests(PhysicsServer server) : base(server) { }

        [Fact]
        public void A_state_saved_to_a_file_puts_the_bodies_back_where_they_were()
        {
            BuildScene();
            Assert.True(Started());
            Assert.True(Run(box.SetPositionAsync(new Displacement(new Vector3(0, 3, 0)))));
            // The new position reaches the transform over later frames, so the test waits until it
            // comes within 0.01 of y = 3.
            Assert.True(Frames(() => box.transform.position.y > 2.99f));

            var saver = scene.Manager.stateSaver;
            string path = Path.Combine(dir, "state.bin");
            saver.SaveStateToFile(path);
            // Saving completes over later frames, so the test waits for a non-empty file rather
            // than reading it at once.
            Assert.True(Frames(() => File.Exists(path) && new FileInfo(path).Length > 0));

            Assert.True(Run(scene.StopPhysicAsync()));
            // Once the simulation is stopped, the saver reports that no save is possible.
            Assert.False(saver.IsSavePossible);
            box.transform.position = new Vector3(5, 5, 5);

            // The box was moved to (5, 5, 5) first, so getting back exactly (0, 3, 0) proves the
            // file's state was applied.
            XdeStateSaver.ApplyState(XdeStateSaver.LoadStateFromFile(path), true);
            Assert.Equal(new Vector3(0, 3, 0), box.transform.position);
            Assert.Null(XdeStateSaver.LoadStateFromFile(Path.Combine(dir, "none.bin")));
        }

        [Fact]
        public void Inputs_recorded_on_the_server_are_saved_loaded_and_replayed()
        {
            XdeInputReplay recorder = null;
            BuildScene(() => recorder = Add<XdeInputReplay>("Recorder"));
            Assert.True(Started());

            Assert.True(Run(recorder.StartRecordingAsync()));
            Assert.Equal(RecordState.Recording, recorder.state);
            Assert.True(Run(box.SetPositionAsync(new Displacement(new Vector3(0, 4, 0)))));
            Assert.True(Run(recorder.StopRecordingAsync()));
            string path = Path.Combine(dir, "inputs.rec");
            Assert.True(Run(recorder.SaveReplayDataAsync(path)));
            Assert.True(File.Exists(path));

            Assert.True(Run(box.SetPositionAsync(new Displacement(new Vector3(0, 1, 0)))));
            Assert.True(Frames(() => box.transform.position.y < 1.01f));
            Assert.True(Run(recorder.LoadReplayDataAsync(path)));
            Assert.True(Run(recorder.ReplayAsync(false)));
            // The replayed input moves the box from y = 1 back to y = 4.
            Assert.True(Frames(() => box.transform.position.y > 3.99f));
            Assert.True(Frames(() => recorder.state == RecordState.None));
            // At the end of the replay the completion value reads 100.
            Assert.Equal(100f, recorder.replayCompletion);
        }
    }
}
