using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GARTATRO.Tools.Recorder;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Gartatro
{
    /// <summary>
    /// The record/replay tool: a RecorderManager with one RecorderCommonData records a moving object's
    /// transform to a .rec file in the working folder, then replays the file onto the object.
    /// </summary>
    public class RecorderTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "recorder-" + Guid.NewGuid().ToString("N"));
        private readonly string m_previousFolder = Environment.CurrentDirectory;

        public RecorderTests()
        {
            Directory.CreateDirectory(m_folder);
            Environment.CurrentDirectory = m_folder;
        }

        public void Dispose()
        {
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
            Environment.CurrentDirectory = m_previousFolder;
            Directory.Delete(m_folder, true);
        }

        private static void Set(object p_target, string p_field, object p_value)
        {
            p_target.GetType().GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p_target, p_value);
        }

        [Fact]
        public void TransformsRecordedToARecFileAreReplayed()
        {
            GameObject target = new GameObject("Target");
            GameObject host = new GameObject("Recorder");
            host.SetActive(false);
            RecorderCommonData data = host.AddComponent<RecorderCommonData>();
            data.RecData = new CRecorder { gameObject = target };
            RecorderManager recorder = host.AddComponent<RecorderManager>();
            Set(recorder, "m_dataToRecord", new RecorderData[] { data });
            host.SetActive(true);
            PlayerLoop.Step();

            recorder.StartRecord();
            for (int i = 1; i <= 10; i++)
            {
                target.transform.position = new Vector3(i, 2 * i, 0);
                PlayerLoop.Step();
            }
            recorder.StopRecord();

            string file = Path.Combine(m_folder, "1.rec");
            // the header is written over the file's start by a thread of its own, which empties its line once done: the file
            // is read after that (a reader's handle meanwhile would refuse the writer's)
            object writer = typeof(RecorderManager).GetField("m_recorder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(recorder);
            FieldInfo firstLine = typeof(RecorderWrite).GetField("m_firstLine", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int wait = 0; wait < 500 && (string)firstLine.GetValue(writer) != ""; wait++) Thread.Sleep(20);
            string header = File.ReadLines(file).First();
            string[] lines = File.ReadAllLines(file);
            Assert.StartsWith("Save Change Only=False|Length=" + (lines.Length - 1), header);
            Assert.Equal(10, lines.Length - 1);
            Assert.Contains("0=Pos:", lines[1]);

            // The new file is the last of the list: going back from the first one loops to it.
            target.transform.position = new Vector3(-5, -5, -5);
            recorder.PreviousFile();
            recorder.StartPlay();
            Assert.True(recorder.IsPlaying);
            for (int frame = 0; frame < 300 && recorder.IsPlaying; frame++)
            {
                PlayerLoop.Step();
                Thread.Sleep(1);
            }
            Assert.False(recorder.IsPlaying);
            Assert.Equal(new Vector3(10, 20, 0), target.transform.position);
        }

        [Fact]
        public void AReplayedLineAppliesTheFieldsAfterAnIgnoredOne()
        {
            // a line recorded with all fields, replayed onto an object whose position is set to be ignored
            GameObject recorded = new GameObject("Recorded");
            recorded.transform.position = new Vector3(1, 2, 3);
            recorded.transform.rotation = Quaternion.Euler(0, 90, 0);
            RecorderCommonData source = new GameObject("Source").AddComponent<RecorderCommonData>();
            source.RecData = new CRecorder { gameObject = recorded };
            string line = source.GetRecordString(0, false);

            GameObject target = new GameObject("Target");
            RecorderCommonData data = new GameObject("Replay").AddComponent<RecorderCommonData>();
            var settings = new CRecorder { gameObject = target };
            Set(settings, "m_ignorePosition", true);
            data.RecData = settings;
            data.ReadStart();
            data.SaveSceneInfos(line.Substring(line.IndexOf('=') + 1));
            data.UpdateScene();

            Assert.Equal(Vector3.zero, target.transform.position);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), target.transform.rotation) < 0.1f);
        }
    }
}
