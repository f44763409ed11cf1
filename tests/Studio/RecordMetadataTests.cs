/*
 * Saves a scene holding a robot monitor, records a few frames of it into a replay file, and builds
 * record metadata with two activities and a critical note. The description and the
 * binary-serialized activities and notes are written into the replay file under the keys named
 * below, following the steps of the two XRTwinProject methods cited inline. They are then read
 * back and compared with what was written, both as a whole and field by field.
 */
using System.Collections.Generic;
using System.IO;
using RalmeTor.Control;
using RalmeTor.Studio;
using RalmeTor.Studio.Metadata;
using UnityEngine;
using XRTwin;
using Xunit;

namespace Tests.Studio
{
    public class RecordMetadataTests : StudioScene
    {
        [Fact]
        public void A_records_activities_and_notes_are_kept_in_its_metadata_as_the_project_writes_and_reads_them()
        {
            var author = Serializer<SceneLoader>("author");
            author.scenePath = Path.Combine(dir, "cell.xbf");
            Add<XdeControlRobotMonitor>("arm", author.sceneObjects);
            bool saved = false;
            author.SavingEnded += ok => saved = ok;
            author.SaveSceneObjectsAsync();
            Assert.True(Frames(() => saved));
            var recorder = Serializer<SceneRecorder>("recorder");
            recorder.sceneObjects = author.sceneObjects;
            recorder.recordPath = Path.Combine(dir, "take.xbr");
            recorder.RecordScene();
            // Three frame steps give the recording some content before it is stopped.
            for (int i = 0; i < 3; i++)
                PlayerLoop.Step();
            recorder.StopCurrentOperation();

            // The timeline cuts the first activity where the second begins.
            var first = new RecordActivity(0, 300, 0, "Activity 1");
            // Cutting at 120 shortens the first activity to 120, as the sample duration read back
            // below confirms, and the second activity begins at 120.
            first.Cut(120);
            var data = new RecordController.MetaDataRecord
            {
                duration = "10", lastModifiedTime = "today", description = "take",
                recordActivityNotes = new RecordActivityNotes
                {
                    m_Activities = new List<RecordActivity> { first, new RecordActivity(120, 180, 1, "Lifting") { isActive = 0 } },
                    m_Notes = new List<RecordNote> { new RecordNote(150, (int)RecordNote.NoteType.Critical, "too heavy") }
                }
            };
            // XRTwinProject.WriteElementRecordMeta
            var meta = new MetadataSet();
            meta.AddMetadata(data.description, "XRTwin_Description");
            // The buffer is sized exactly by Size, and serializing from offset 0 must return that
            // same length, so the whole buffer is filled.
            var bytes = new byte[ActivityNotesSerializer.Size(data.recordActivityNotes)];
            Assert.Equal(bytes.Length, ActivityNotesSerializer.Serialize(bytes, data.recordActivityNotes, 0));
            meta.AddMetadata(bytes, "XRTwin_Activities_Notes");
            // The metadata is written into the replay file that the recorder produced.
            Assert.True(SceneProcessor.SetReplayMetadata(recorder.recordPath, meta));

            // XRTwinProject.ReadReplayMeta
            var infos = new SceneProcessor.ReplayInfos();
            Assert.True(SceneProcessor.GetReplayInfosFromFile(recorder.recordPath, infos));
            Assert.Equal("take", infos.metadata.GetMetadata("XRTwin_Description"));
            var read = new RecordActivityNotes();
            // The stored value comes back as an object, so it is cast to the byte array it was
            // written as before it is deserialized.
            ActivityNotesSerializer.Deserialize(infos.metadata.GetMetadata("XRTwin_Activities_Notes") as byte[], read, 0);
            // Comparing the text forms checks every activity and note at once; the asserts that
            // follow pin single fields.
            Assert.Equal(data.recordActivityNotes.ToString(), read.ToString());
            Assert.Equal(120, read.m_Activities[0].sampleDuration);
            Assert.Equal(0, read.m_Activities[1].isActive);
            Assert.Equal(RecordNote.NoteType.Critical, read.m_Notes[0].noteType);
        }
    }
}
