/*
 * Checks a scene recording end to end. An authored scene is saved and then loaded through
 * SceneLoader, and a SceneRecorder records it frame by frame. The recording is replayed onto a
 * fresh load of the same scene file, and its metadata and scene-file compatibility are read back
 * through SceneProcessor. Each test starts by saving a scene, because recording and replay both
 * work on a scene that came from a file.
 */
using System.IO;
using RalmeTor.Studio.Metadata;
using RalmeTor.Control;
using RalmeTor.Studio;
using UnityEngine;
using Xunit;

namespace Tests.Studio
{
    public class RecorderTests : StudioScene
    {
        /// <summary>
        /// Builds a loader through the base helper, points it at a saved file and loads it at once.
        /// The replay test calls it from inside the ReplayLoaded handler, so the scene is in place
        /// before LoadReplayScene returns.
        /// </summary>
        SceneLoader LoadedScene(string name, string path)
        {
            var loader = Serializer<SceneLoader>(name);
            loader.scenePath = path;
            loader.LoadSceneObjects();
            return loader;
        }

        [Fact]
        public void A_recording_of_a_loaded_scene_replays_its_poses_and_frame_records_on_the_scene_loaded_again()
        {
            var author = Serializer<SceneLoader>("author");
            author.scenePath = Path.Combine(dir, "cell.xbf");
            Add<XdeControlRobotMonitor>("arm", author.sceneObjects);
            bool saved = false;
            // The handler only stores the save's outcome. Frames then runs player-loop steps until
            // that outcome turns true or the time limit passes.
            author.SavingEnded += ok => saved = ok;
            author.SaveSceneObjectsAsync();
            Assert.True(Frames(() => saved));

            SceneLoader session = LoadedScene("session", author.scenePath);
            var recorder = Serializer<SceneRecorder>("recorder");
            recorder.sceneObjects = session.sceneObjects;
            recorder.recordPath = Path.Combine(dir, "take.xbr");
            // The recorder watches the loaded copy, not the authored one, so poses are set on the
            // arm found under the session's objects.
            var arm = session.sceneObjects.transform.Find("arm").GetComponent<XdeControlRobotMonitor>();
            int started = 0, ended = 0;
            recorder.RecordStarted += () => started++;
            recorder.RecordEnded += () => ended++;
            recorder.RecordScene();
            // Each player-loop step after RecordScene adds one frame. Five steps therefore give
            // five frames, and the frame from step i holds position (i, 0, 0) and energy 10·i.
            for (int i = 1; i <= 5; i++)
            {
                arm.transform.localPosition = new Vector3(i, 0, 0);
                arm.kineticEnergy = 10 * i;
                PlayerLoop.Step();
            }
            recorder.StopCurrentOperation();
            Assert.Equal((1, 1), (started, ended));

            var replay = Serializer<SceneRecorder>("replay");
            replay.recordPath = recorder.recordPath;
            SceneLoader scene = null;
            replay.ReplayLoaded += () => scene = LoadedScene("replayed", author.scenePath);
            replay.LoadReplayScene();

            Assert.NotNull(scene);
            PlayerLoop.Step();
            Assert.Equal(5, replay.FrameCount);
            var again = scene.sceneObjects.transform.Find("arm").GetComponent<XdeControlRobotMonitor>();
            // Frames are counted from zero. Frame 2 was captured on the third step, where i = 3,
            // giving position (3, 0, 0) and energy 30.
            replay.GoToFrame(2);
            Assert.Equal(new Vector3(3, 0, 0), again.transform.localPosition);
            Assert.Equal(30, again.kineticEnergy);
            Assert.Equal(2, replay.CurrentFrame);

            bool replayEnded = false;
            replay.ReplayEnded += () => replayEnded = true;
            // Starting a replay returns true and puts the scene back on frame 0 at once, hence (1,
            // 0, 0) before any frame has run. The replay then advances frame by frame until
            // ReplayEnded, leaving the last frame's pose (5, 0, 0) and energy 50.
            Assert.True(replay.ReplaySceneAsync(false).Result);
            Assert.Equal(new Vector3(1, 0, 0), again.transform.localPosition);
            Assert.True(Frames(() => replayEnded));
            Assert.Equal(new Vector3(5, 0, 0), again.transform.localPosition);
            Assert.Equal(50, again.kineticEnergy);
            Assert.False(replay.IsReplaying);
        }
        [Fact]
        public void A_recording_carries_metadata_and_is_compatible_only_with_the_scene_file_it_was_made_on()
        {
            var author = Serializer<SceneLoader>("author");
            author.scenePath = Path.Combine(dir, "cell.xbf");
            Add<XdeControlRobotMonitor>("arm", author.sceneObjects);
            Add<XdeControlRobotMonitor>("gripper", author.sceneObjects);
            author.metadata.AddMetadata("Cell", "XRTwin_Name");
            bool saved = false;
            author.SavingEnded += ok => saved = ok;
            author.SaveSceneObjectsAsync();
            Assert.True(Frames(() => saved));
            var sceneInfos = new SceneProcessor.SceneInfos();
            // Metadata added before the save can be read straight from the saved file through
            // SceneProcessor, and again from the loaded session.
            Assert.True(SceneProcessor.GetSceneInfosFromFile(author.scenePath, sceneInfos, false));
            Assert.Equal("Cell", sceneInfos.metadata.GetMetadata("XRTwin_Name"));

            SceneLoader session = LoadedScene("session", author.scenePath);
            Assert.Equal("Cell", session.metadata.GetMetadata("XRTwin_Name"));
            var recorder = Serializer<SceneRecorder>("recorder");
            recorder.sceneObjects = session.sceneObjects;
            recorder.recordPath = Path.Combine(dir, "take.xbr");
            recorder.RecordScene();
            // Three steps give a three-frame record, and both the file infos and a loaded replay
            // report that count.
            for (int i = 0; i < 3; i++)
                PlayerLoop.Step();
            recorder.StopCurrentOperation();

            var set = new MetadataSet();
            set.AddMetadata("12.5", "XRTwin_Duration");
            Assert.True(SceneProcessor.SetReplayMetadata(recorder.recordPath, set));
            set = new MetadataSet();
            set.AddMetadata(new byte[] { 1, 2 }, "XRTwin_Activities_Notes");
            // Both entries are read back afterwards, so this second write, made with true, keeps
            // the duration written before it.
            Assert.True(SceneProcessor.SetReplayMetadata(recorder.recordPath, set, true));
            var infos = new SceneProcessor.ReplayInfos();
            Assert.True(SceneProcessor.GetReplayInfosFromFile(recorder.recordPath, infos));
            Assert.Equal(3, infos.frameCount);
            Assert.Equal("12.5", infos.metadata.GetMetadata("XRTwin_Duration"));
            Assert.Equal(new byte[] { 1, 2 }, infos.metadata.GetMetadata("XRTwin_Activities_Notes"));
            var replay = Serializer<SceneRecorder>("replay");
            replay.recordPath = recorder.recordPath;
            replay.LoadReplayScene();
            Assert.Equal(3, replay.FrameCount);

            Assert.True(SceneProcessor.CheckCompatibilityFromFiles(author.scenePath, recorder.recordPath));
            // The same objects saved under a new file are not compatible with the record.
            // Compatibility follows the scene file the record was made on, not the objects it
            // holds.
            session.scenePath = Path.Combine(dir, "resaved.xbf");
            saved = false;
            session.SavingEnded += ok => saved = ok;
            session.SaveSceneObjectsAsync();
            Assert.True(Frames(() => saved));
            Assert.False(SceneProcessor.CheckCompatibilityFromFiles(session.scenePath, recorder.recordPath));
        }
    }
}
