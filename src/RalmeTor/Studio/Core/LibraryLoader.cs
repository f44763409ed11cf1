using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Library parts: one object of the scene with everything under it, saved at scenePath (.xrlib)
    /// in the scene file format, without the scene's singleton components; and a library part, or a
    /// whole scene of an older version (.xbf), loaded back under sceneObjects as LoadedScenePart.
    /// Both run within the call: LoadingStarted then PostLoadingEnded, or SavingStarted then
    /// SavingEnded. A file that can't be read raises nothing and leaves LoadedScenePart null.
    /// </summary>
    public class LibraryLoader : SceneSerializer
    {
        /// <summary>The object SaveLibraryPart writes.</summary>
        public GameObject libraryTarget;

        public GameObject LoadedScenePart { get; private set; }

        public float PostLoadingProgress { get; private set; }

        /// <summary>
        /// The file's objects are read under a holder named after it; a single top object takes the
        /// holder's place, several stay grouped under it.
        /// </summary>
        public void LoadLibraryPart()
        {
            LoadedScenePart = null;
            PostLoadingProgress = 0;
            if (!File.Exists(scenePath))
            {
                Debug.LogError("No library file '" + scenePath + "'");
                return;
            }
            GameObject holder = new GameObject(Path.GetFileNameWithoutExtension(scenePath));
            holder.transform.SetParent(sceneObjects != null ? sceneObjects.transform : null, false);
            if (!ReadScene(File.ReadAllBytes(scenePath), holder))
            {
                DestroyImmediate(holder);
                return;
            }
            OnLoadingStarted();
            LoadedScenePart = holder;
            if (holder.transform.childCount == 1)
            {
                LoadedScenePart = holder.transform.GetChild(0).gameObject;
                LoadedScenePart.transform.SetParent(holder.transform.parent, true);
                DestroyImmediate(holder);
            }
            PostLoadingProgress = 1;
            OnLoadingEnded(true);
        }

        public void SaveLibraryPart()
        {
            OnSavingStarted();
            bool success = false;
            try
            {
                var w = new Writer();
                WriteHeader(w, Xde_SCENESERIALIZER_VERSION, metadata);
                var objects = new List<GameObject> { libraryTarget };
                Collect(libraryTarget.transform, objects);
                var table = Table(p => p.Serializers);
                w.Int(objects.Count);
                foreach (GameObject go in objects)
                {
                    w.Object(go, go == libraryTarget ? -1 : go.transform.parent.gameObject.GetInstanceID());
                    var records = go.GetComponents<Component>().Where(c => c != null)
                        .Select(c => new KeyValuePair<Component, IComponentSerializer>(c, Find(table, c.GetType())))
                        .Where(r => r.Value != null && !r.Value.IsSingleton()).ToList();
                    w.Int(records.Count);
                    foreach (var r in records)
                        w.Record(r.Value, r.Key);
                }
                w.Int(0);
                SavingProgress = 0.5f;
                File.WriteAllBytes(scenePath, w.ToArray());
                success = true;
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot save the library part to '" + scenePath + "': " + e.Message);
            }
            OnSavingEnded(success);
        }
    }
}
