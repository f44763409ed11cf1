/*
 * Answers questions about scene files and recordings from their bytes, without building the scene.
 * Every public method starts with Open, which loads the file (or its first maxBytes bytes), checks
 * the header, reads version and metadata, and returns a Reader left just after the metadata, or
 * null on failure. From that offset a recording is walked in the layout SceneRecorder writes: the
 * id map (ReadMap), the global records, then frames, with each list of records stepped over by
 * SceneRecorder.SkipRecords. SetReplayMetadata puts a new header in front of the untouched
 * remainder, and CheckCompatibilityFromFiles compares a scene file's ids with a recording's map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using RalmeTor.Studio.Metadata;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Reads what scene files and recordings say about themselves without loading them: their
    /// version and metadata, the frames of a recording, whether a recording was made on a scene
    /// file (every object it maps is in that file), and rewrites a recording's metadata.
    /// </summary>
    public static class SceneProcessor
    {
        public class SceneInfos
        {
            public float version;
            public MetadataSet metadata = new MetadataSet();
        }

        public class ReplayInfos : SceneInfos
        {
            public int frameCount;
        }

        const float RECORDING_VERSION = 8.1f;

        /// <summary>
        /// Returns null when the file is missing, the header is refused or the metadata cannot be
        /// read; infos holds whatever was read before the failure.
        /// </summary>
        static SceneSerializer.Reader Open(string path, SceneInfos infos, bool verbose, int maxBytes = int.MaxValue)
        {
            if (!File.Exists(path))
            {
                if (verbose) Debug.LogError("No file '" + path + "'");
                return null;
            }
            byte[] data;
            using (var file = File.OpenRead(path))
            {
                data = new byte[Math.Min(file.Length, maxBytes)];
                // Stream.Read may return fewer bytes than asked, so it is repeated until the
                // buffer is full or the stream ends; a 10 000 byte file with maxBytes 4096 gives a
                // 4096 byte buffer, and the rest is never read.
                for (int read = 0, n; read < data.Length && (n = file.Read(data, read, data.Length - read)) > 0; read += n) { }
            }
            var r = new SceneSerializer.Reader(data);
            try
            {
                // When maxBytes cuts the file, the header and metadata must lie inside that prefix
                // for this to succeed.
                if (!SceneSerializer.ReadHeader(r, SceneSerializer.Xde_SCENESERIALIZER_VERSION, out infos.version, verbose))
                    return null;
                infos.metadata = r.Metadata(infos.version);
            }
            catch (Exception e)
            {
                if (verbose) Debug.LogError("Cannot read the metadata of '" + path + "': " + e.Message);
                return null;
            }
            return r;
        }

        public static bool GetSceneInfosFromFile(string path, SceneInfos infos, bool verbose = true)
        {
            return Open(path, infos, verbose) != null;
        }

        /// <summary>
        /// Reads a recording's version and metadata, and with countFrames its frames; without,
        /// only the first maxBytes of the file are read.
        /// </summary>
        public static bool GetReplayInfosFromFile(string path, ReplayInfos infos, bool countFrames = true, bool verbose = true, int maxBytes = int.MaxValue)
        {
            var r = Open(path, infos, verbose, countFrames ? int.MaxValue : maxBytes);
            if (r == null)
                return false;
            if (infos.version < RECORDING_VERSION)
            {
                if (verbose) Debug.LogError("Recording version " + infos.version + " not supported");
                return false;
            }
            if (!countFrames)
                return true;
            try
            {
                // The map and the global records come before the frames and are only stepped over
                // here.
                ReadMap(r);
                SceneRecorder.SkipRecords(r);
                // Each pass reads one frame as SceneRecorder.LateUpdate writes it: time, object
                // count, an id and a pose per object, then the frame's records; a frame cut short
                // throws, and the recording counts as damaged.
                for (infos.frameCount = 0; !r.End; infos.frameCount++)
                {
                    r.Float();
                    int objects = r.Int();
                    for (int i = 0; i < objects; i++)
                    {
                        r.Int();
                        r.Pose(null);
                    }
                    SceneRecorder.SkipRecords(r);
                }
            }
            catch (Exception e)
            {
                if (verbose) Debug.LogError("Recording '" + path + "' damaged: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>The ids in the scene file of the objects a recording names.</summary>
        static List<int> ReadMap(SceneSerializer.Reader r)
        {
            // Each entry is a recorded id followed by that object's id in the scene file; only the
            // second is kept.
            var fileUids = new List<int>();
            int count = r.Int();
            for (int i = 0; i < count; i++)
            {
                r.Int();
                fileUids.Add(r.Int());
            }
            return fileUids;
        }

        /// <summary>Writes the metadata into a recording of version 8.6 or later; merge keeps its keywords not in metadata.</summary>
        public static bool SetReplayMetadata(string path, MetadataSet metadata, bool merge = false)
        {
            var infos = new ReplayInfos();
            var r = Open(path, infos, true);
            if (r == null)
                return false;
            if (infos.version < SceneSerializer.METADATA_VERSION)
            {
                Debug.LogError("Recording version " + infos.version + " holds no metadata");
                return false;
            }
            if (merge)
            {
                // The given values are added into the set read from the file, which then replaces
                // metadata, so keywords found only in the file are kept.
                foreach (MetadataSet.Entry e in metadata.values)
                    infos.metadata.AddMetadata(e.value, e.keyword);
                metadata = infos.metadata;
            }
            var w = new SceneSerializer.Writer();
            // The header is rebuilt with the file's own version, then every byte after the old
            // metadata (map, global records, frames) is copied unchanged, so only the header can
            // change size.
            SceneSerializer.WriteHeader(w, infos.version, metadata);
            w.Bytes(r.src, r.offset, r.src.Length - r.offset);
            try
            {
                File.WriteAllBytes(path, w.ToArray());
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot write '" + path + "': " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>Whether the recording was made on the scene file: every object it maps is in the file.</summary>
        public static bool CheckCompatibilityFromFiles(string scenePath, string replayPath)
        {
            var scene = new SceneInfos();
            var replay = new ReplayInfos();
            var s = Open(scenePath, scene, true);
            var r = Open(replayPath, replay, true);
            if (s == null || r == null || replay.version < RECORDING_VERSION)
                return false;
            var uids = new HashSet<int>();
            // The static deserializedVersion is put back in finally, so this check leaves it as it
            // was, whether reading succeeds or throws.
            int savedVersion = GameObjectSerializer.deserializedVersion;
            try
            {
                // A scene file lists its objects: each is read by GameObjectSerializer, whose
                // return value is the number of bytes it used, then come its components, each a
                // key (a string from version 8 on, an int before) and a length-prefixed body that
                // is skipped.
                int count = s.Int();
                for (int i = 0; i < count; i++)
                {
                    // A throwaway GameObject receives the data only so the object's uid can be
                    // read; it is destroyed at once.
                    var go = new GameObject();
                    int uid = -1, parentUid = -1;
                    s.offset += GameObjectSerializer.Deserialize(s.src, go, ref uid, ref parentUid, s.offset);
                    UnityEngine.Object.DestroyImmediate(go);
                    uids.Add(uid);
                    int components = s.Int();
                    for (int c = 0; c < components; c++)
                    {
                        if (scene.version >= 8f) s.String(); else s.Int();
                        int length = s.Int();
                        s.offset += length;
                    }
                }
                // True when every file id in the map is among the scene's uids: map ids {3, 7}
                // against uids {3, 5, 7} give true, {3, 9} give false, and an empty map gives
                // true.
                return ReadMap(r).All(uids.Contains);
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot compare '" + scenePath + "' and '" + replayPath + "': " + e.Message);
                return false;
            }
            finally
            {
                GameObjectSerializer.deserializedVersion = savedVersion;
            }
        }
    }
}
