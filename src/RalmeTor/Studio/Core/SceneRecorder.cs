/*
 * Writes a recording while the simulation runs and plays one back, both driven from LateUpdate
 * once per rendered frame. RecordScene opens a stream, each update appends a frame, and
 * StopCurrentOperation closes it. Replay needs an order of calls: LoadReplayScene reads the file
 * into replay, indexes its frames and applies only the singleton global records. Listeners of
 * ReplayLoaded then load the scene file, filling the inherited oldUidToNewGO. Only after that may
 * GoToFrame or ReplaySceneAsync run, because the first frame applied maps recorded ids onto those
 * objects and applies the remaining global records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Records the simulation of the objects under sceneObjects to recordPath and replays it. A
    /// recording is made against the scene file loaded: it starts with the map from the ids of the
    /// recorded objects to their ids in that file, then the global records (GlobalRecorders, written
    /// when the recording starts and again by UpdateRecordFile), then one frame a rendered frame:
    /// its time, the local pose of every object, and the records of the FrameRecorders. A replay is
    /// loaded (LoadReplayScene, ReplayLoaded), the scene file is loaded by the listeners, then frames
    /// are applied to the objects read from it (GoToFrame, ReplaySceneAsync). Frames of recordings
    /// of versions 8.1 to 8.5 are read with the FrameRecordersV81/V82/V85 of the plug-ins.
    /// </summary>
    public class SceneRecorder : SceneSerializer
    {
        /// <summary>
        /// A file path, or an http or https address that LoadReplayScene fetches first; RecordScene
        /// and UpdateRecordFile write to it as a path.
        /// </summary>
        public string recordPath = "";

        public delegate void RecordStartedHandler();
        public delegate void RecordEndedHandler();
        public delegate void ReplayLoadedHandler();
        public delegate void ReplayStartedHandler();
        public delegate void ReplayPausedHandler();
        public delegate void ReplayResumedHandler();
        public delegate void ReplayEndedHandler();
        public delegate void FetchingWebFilesStartedHandler();
        public delegate void FetchingWebFilesEndedHandler(bool success);

        public event RecordStartedHandler RecordStarted;
        public event RecordEndedHandler RecordEnded;
        public event ReplayLoadedHandler ReplayLoaded;
        public event ReplayStartedHandler ReplayStarted;
        public event ReplayPausedHandler ReplayPaused;
        public event ReplayResumedHandler ReplayResumed;
        public event ReplayEndedHandler ReplayEnded;
        public event FetchingWebFilesStartedHandler FetchingWebFilesStarted;
        public event FetchingWebFilesEndedHandler FetchingWebFilesEnded;

        public bool IsRecording { get; private set; }
        public bool IsReplaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsFetchingFilesFromWeb { get; private set; }
        public bool IsOperating => IsRecording || IsReplaying;

        public float RecordTime => IsRecording ? Time.time - recordStart : 0f;
        public float ReplayTime { get; private set; }
        public int FrameCount => frames.Count;
        public int CurrentFrame { get; private set; }
        /// <summary>
        /// Time between the first and last frames: frames at 2.0, 2.5 and 4.0 give 2.0.
        /// </summary>
        public float LastFrameTime => frames.Count > 0 ? frames[frames.Count - 1].Key - frames[0].Key : 0f;

        /// <summary>The version of the recording loaded.</summary>
        public float DeserializedVersion { get; private set; } = Xde_SCENESERIALIZER_VERSION;

        /// <summary>
        /// Open only while IsRecording; each frame is written to it as soon as it is built.
        /// </summary>
        FileStream recording;
        float recordStart;
        bool loop;
        /// <summary>
        /// The whole loaded recording, kept so frames can be read on demand; null when none is
        /// loaded.
        /// </summary>
        byte[] replay;
        /// <summary>
        /// For each frame, its recorded time and the offset in replay of its object count, just
        /// past the time.
        /// </summary>
        readonly List<KeyValuePair<float, int>> frames = new List<KeyValuePair<float, int>>();
        /// <summary>
        /// Maps the ids written while recording to the ids of the same objects in the scene file.
        /// </summary>
        readonly Dictionary<int, int> recordedToFileUid = new Dictionary<int, int>();
        /// <summary>
        /// Offset in replay of the global record count, right after the id map; UpdateRecordFile
        /// copies the bytes before it unchanged.
        /// </summary>
        int globalsOffset;
        /// <summary>
        /// Whether MapReplay has run for the loaded recording; each load resets it.
        /// </summary>
        bool replayMapped;
        Dictionary<Type, IComponentSerializer> frameTable, globalTable;

        // ---- recording

        public void RecordScene()
        {
            if (IsOperating || string.IsNullOrEmpty(recordPath))
            {
                Debug.LogError(IsOperating ? "The recorder is busy" : "No record file");
                return;
            }
            // Clearing drops any loaded recording, so it can no longer be replayed after this.
            InitRecorder(Xde_SCENESERIALIZER_VERSION, true);
            try
            {
                recording = new FileStream(recordPath, FileMode.Create, FileAccess.Write);
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot record to '" + recordPath + "': " + e.Message);
                return;
            }
            var w = new Writer();
            WriteHeader(w, Xde_SCENESERIALIZER_VERSION, metadata);
            // Only objects that still exist and whose current instance id differs from their key
            // in oldUidToNewGO are mapped; each pair is written current id first, file id second,
            // the order LoadReplay reads.
            var fileUids = oldUidToNewGO.Where(e => e.Value != null && e.Value.GetInstanceID() != e.Key).ToList();
            w.Int(fileUids.Count);
            foreach (var e in fileUids)
            {
                w.Int(e.Value.GetInstanceID());
                w.Int(e.Key);
            }
            WriteRecords(w, globalTable);
            byte[] head = w.ToArray();
            recording.Write(head, 0, head.Length);
            recordStart = Time.time;
            IsRecording = true;
            RecordStarted?.Invoke();
        }

        /// <summary>The records of the table's components: those on objects under sceneObjects by the object's id, the singletons by -1.</summary>
        void WriteRecords(Writer w, Dictionary<Type, IComponentSerializer> table)
        {
            // Object records come from collected components whose serializer in the table is not a
            // singleton; null components get no serializer and are dropped. Each singleton
            // serializer is matched once through FindObjectOfType and written under -1, and only
            // when such an object exists.
            var objects = new List<GameObject>();
            Collect(sceneObjects.transform, objects);
            var records = objects.SelectMany(go => go.GetComponents<Component>())
                .Select(c => new KeyValuePair<Component, IComponentSerializer>(c, c != null ? Find(table, c.GetType()) : null))
                .Where(r => r.Value != null && !r.Value.IsSingleton())
                .Concat(table.Values.Where(s => s.IsSingleton()).Select(s => new KeyValuePair<Component, IComponentSerializer>((Component)FindObjectOfType(s.Type()), s)).Where(r => r.Key != null))
                .ToList();
            w.Int(records.Count);
            foreach (var r in records)
            {
                w.Int(r.Value.IsSingleton() ? -1 : r.Key.gameObject.GetInstanceID());
                w.Record(r.Value, r.Key);
            }
        }

        void LateUpdate()
        {
            // A frame is the time since recordStart, the object count, an id and a pose per
            // object, then the frame records.
            if (IsRecording)
            {
                var w = new Writer();
                w.Float(Time.time - recordStart);
                var objects = new List<GameObject>();
                Collect(sceneObjects.transform, objects);
                w.Int(objects.Count);
                foreach (GameObject go in objects)
                {
                    w.Int(go.GetInstanceID());
                    w.Pose(go.transform);
                }
                WriteRecords(w, frameTable);
                byte[] frame = w.ToArray();
                recording.Write(frame, 0, frame.Length);
            }
            else if (IsReplaying && !IsPaused)
            {
                // Moves past every frame whose time from the first frame has been reached,
                // applying only the last one: with frames at 0, 0.1, 0.2 and 0.3, CurrentFrame 0
                // and ReplayTime 0.25, play moves to frame 2 and frame 1 is never applied.
                ReplayTime += Time.deltaTime;
                int next = CurrentFrame;
                while (next + 1 < frames.Count && frames[next + 1].Key - frames[0].Key <= ReplayTime)
                    next++;
                if (next != CurrentFrame)
                    ApplyFrame(next);
                // Once the last frame is reached, playback stops, or, with loop, the time is reset
                // and frame 0 is applied.
                if (next + 1 >= frames.Count)
                {
                    if (loop)
                    {
                        ReplayTime = 0;
                        ApplyFrame(0);
                    }
                    else
                        StopCurrentOperation();
                }
            }
        }

        /// <summary>Ends the recording or the replay under way.</summary>
        public void StopCurrentOperation()
        {
            if (IsRecording)
            {
                IsRecording = false;
                recording.Dispose();
                recording = null;
                RecordEnded?.Invoke();
            }
            else if (IsReplaying)
            {
                // The loaded recording and its frame index stay, so GoToFrame and a new replay
                // still work.
                IsReplaying = false;
                IsPaused = false;
                ReplayEnded?.Invoke();
            }
        }

        public void PauseCurrentOperation()
        {
            if (IsReplaying && !IsPaused)
            {
                IsPaused = true;
                ReplayPaused?.Invoke();
            }
        }

        public void ResumeCurrentOperation()
        {
            if (IsReplaying && IsPaused)
            {
                IsPaused = false;
                ReplayResumed?.Invoke();
            }
        }

        /// <summary>Writes the global records of the scene as they are now into the recording loaded.</summary>
        public void UpdateRecordFile()
        {
            if (replay == null || IsRecording)
                return;
            var w = new Writer();
            // Header, metadata and id map are copied as they are, the global records are rewritten
            // from the scene as it is now, and the old ones are stepped over to find where the
            // frames begin.
            w.Bytes(replay, 0, globalsOffset);
            WriteRecords(w, globalTable);
            var r = new Reader(replay) { offset = globalsOffset };
            SkipRecords(r);
            int framesOffset = r.offset;
            w.Bytes(replay, framesOffset, replay.Length - framesOffset);
            byte[] updated = w.ToArray();
            File.WriteAllBytes(recordPath, updated);
            // All frames lie after the globals, so each offset moves by the size change: old
            // globals of 120 bytes replaced by 150 give a shift of 30, and a frame at 1000 moves
            // to 1030.
            int shift = updated.Length - replay.Length;
            replay = updated;
            for (int i = 0; i < frames.Count; i++)
                frames[i] = new KeyValuePair<float, int>(frames[i].Key, frames[i].Value + shift);
        }

        // ---- replaying

        /// <summary>
        /// Picks the frame and global recorders that read a recording of the version; clear drops
        /// the recording loaded.
        /// </summary>
        public void InitRecorder(float version, bool clear)
        {
            // Below 8.2 the V81 table is used, below 8.5 the V82 one, below the current version
            // the V85 one, and the current table otherwise; a plug-in that is not a
            // LegacyPluginSerializer, or whose table is null, falls back to FrameRecorders. A file
            // of version 8.3 thus uses FrameRecordersV82, while global records use one table for
            // every version.
            Func<PluginSerializer, Dictionary<Type, IComponentSerializer>> frame = p => p.FrameRecorders;
            if (version < 8.2f) frame = p => (p as LegacyPluginSerializer)?.FrameRecordersV81 ?? p.FrameRecorders;
            else if (version < 8.5f) frame = p => (p as LegacyPluginSerializer)?.FrameRecordersV82 ?? p.FrameRecorders;
            else if (version < Xde_SCENESERIALIZER_VERSION) frame = p => (p as LegacyPluginSerializer)?.FrameRecordersV85 ?? p.FrameRecorders;
            frameTable = Table(frame);
            globalTable = Table(p => p.GlobalRecorders);
            if (clear)
            {
                replay = null;
                frames.Clear();
                recordedToFileUid.Clear();
                CurrentFrame = 0;
                ReplayTime = 0;
            }
        }

        /// <summary>
        /// Each record is an object id (-1 for a singleton), a key, a byte length and a body;
        /// bodies are skipped by their length, so no serializer is needed.
        /// </summary>
        internal static void SkipRecords(Reader r)
        {
            int count = r.Int();
            for (int i = 0; i < count; i++)
            {
                r.Int();
                r.String();
                int length = r.Int();
                r.offset += length;
            }
        }

        /// <summary>
        /// Reads the recording at recordPath (fetched first when it is a web address), applies its
        /// global records to the scene's singletons and raises ReplayLoaded.
        /// </summary>
        public void LoadReplayScene()
        {
            if (IsOperating)
                StopCurrentOperation();
            // Web addresses load later, once the download ends; other paths load before this
            // returns.
            if (recordPath.StartsWith("http://") || recordPath.StartsWith("https://"))
                FetchReplay(recordPath);
            else
                LoadReplay(recordPath);
        }

        async void FetchReplay(string url)
        {
            IsFetchingFilesFromWeb = true;
            FetchingWebFilesStarted?.Invoke();
            // The download goes to the temporary folder, under the last segment of the address's
            // path.
            string local = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
            bool fetched = await Task.Run(() =>
            {
                // Errors are caught on the worker and turned into false, so FetchingWebFilesEnded
                // is raised in both cases and the replay is loaded only on success.
                try { new System.Net.WebClient().DownloadFile(url, local); return true; }
                catch (Exception e) { Debug.LogError("Cannot fetch '" + url + "': " + e.Message); return false; }
            });
            IsFetchingFilesFromWeb = false;
            FetchingWebFilesEnded?.Invoke(fetched);
            if (fetched)
                LoadReplay(local);
        }

        void LoadReplay(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("No record file '" + path + "'");
                return;
            }
            var r = new Reader(File.ReadAllBytes(path));
            float version;
            if (!ReadHeader(r, Xde_SCENESERIALIZER_VERSION, out version))
                return;
            if (version < 8.1f)
            {
                Debug.LogError("Recording version " + version + " not supported");
                return;
            }
            // The file's own version picks the frame readers before any record is read.
            InitRecorder(version, true);
            DeserializedVersion = version;
            replay = r.src;
            metadata = r.Metadata(version);
            int mapped = r.Int();
            for (int i = 0; i < mapped; i++)
            {
                int recorded = r.Int();
                recordedToFileUid[recorded] = r.Int();
            }
            globalsOffset = r.offset;
            // The scene's objects are not mapped yet, so only singleton global records are applied
            // now; those on objects wait for MapReplay.
            ApplyRecords(r, globalTable, true);
            // Frames are only indexed here: the time and the offset after it are kept, while poses
            // and records are stepped over.
            while (!r.End)
            {
                frames.Add(new KeyValuePair<float, int>(r.Float(), r.offset));
                int objects = r.Int();
                for (int i = 0; i < objects; i++)
                {
                    r.Int();
                    r.Pose(null);
                }
                SkipRecords(r);
            }
            replayMapped = false;
            ReplayLoaded?.Invoke();
        }

        /// <summary>Adds the ids of the recording to oldUidToNewGO, for the objects of the scene file read since.</summary>
        void MapReplay()
        {
            // Runs once per loaded recording, on the first frame applied, so the scene file must
            // be loaded by then.
            if (replayMapped)
                return;
            foreach (var e in recordedToFileUid)
            {
                GameObject go;
                // A recorded id whose file id has no object stays unmapped; its poses are later
                // read with no transform, and its records are skipped.
                if (oldUidToNewGO.TryGetValue(e.Value, out go))
                    oldUidToNewGO[e.Key] = go;
            }
            replayMapped = true;
            // The object global records skipped at load are applied now that their ids resolve.
            ApplyRecords(new Reader(replay) { offset = globalsOffset }, globalTable, false);
        }

        /// <summary>Reads a list of records into their components: the singletons, those on objects, or (null) both.</summary>
        void ApplyRecords(Reader r, Dictionary<Type, IComponentSerializer> table, bool? singletons)
        {
            // The inherited Version is set to the recording's version before any record is
            // deserialized.
            Version = DeserializedVersion;
            int count = r.Int();
            for (int i = 0; i < count; i++)
            {
                int uid = r.Int();
                string key = r.String();
                int length = r.Int();
                // The reader moves past the body first, so the list stays in step whether the
                // record is filtered out, unresolved or fails.
                int offset = r.offset;
                r.offset += length;
                // true keeps only singletons (uid -1), false only object records, and null keeps
                // both.
                if (singletons != null && (uid == -1) != singletons)
                    continue;
                // A record is matched to a serializer by the full name of the serializer's type; a
                // key that matches none is ignored.
                IComponentSerializer serializer = table.Values.FirstOrDefault(s => s.Type().FullName == key);
                GameObject go;
                Component component = serializer == null ? null
                    : uid == -1 ? (Component)FindObjectOfType(serializer.Type())
                    : oldUidToNewGO.TryGetValue(uid, out go) && go != null ? go.GetComponent(serializer.Type()) : null;
                try
                {
                    if (component != null)
                        serializer.Deserialize(r.src, component, offset);
                }
                catch (Exception e)
                {
                    // A failing record is logged, and the rest of the list is still read.
                    Debug.LogError("Cannot read " + key + " of " + component.name + ": " + e.Message);
                }
            }
        }

        void ApplyFrame(int index)
        {
            MapReplay();
            var r = new Reader(replay) { offset = frames[index].Value };
            int objects = r.Int();
            for (int i = 0; i < objects; i++)
            {
                GameObject go;
                int uid = r.Int();
                r.Pose(oldUidToNewGO.TryGetValue(uid, out go) && go != null ? go.transform : null);
            }
            ApplyRecords(r, frameTable, null);
            CurrentFrame = index;
        }

        /// <summary>Shows the frame of the recording loaded.</summary>
        public void GoToFrame(int frame)
        {
            if (frame < 0 || frame >= frames.Count)
                return;
            ApplyFrame(frame);
            // ReplayTime is set to the frame's time, so playback continues from there.
            ReplayTime = frames[frame].Key - frames[0].Key;
        }

        /// <summary>Plays the recording loaded from its first frame; false when none is loaded.</summary>
        public Task<bool> ReplaySceneAsync(bool loop)
        {
            // The returned task is already completed. Calling this during a replay restarts it
            // from frame 0.
            if (IsRecording || frames.Count == 0)
                return Task.FromResult(false);
            this.loop = loop;
            IsReplaying = true;
            IsPaused = false;
            ReplayTime = 0;
            ApplyFrame(0);
            ReplayStarted?.Invoke();
            return Task.FromResult(true);
        }
    }
}
