using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Loads the scene file at scenePath under sceneObjects, and saves what is under sceneObjects to
    /// it, through the plug-ins in pluginSerializers. Loading ends within the call (LoadingEnded, then
    /// PostLoadingEnded); saving writes the file on a worker and raises SavingEnded in a later frame.
    /// </summary>
    public class SceneLoader : SceneSerializer
    {
        Coroutine saving;

        public bool IsOperating => saving != null;

        public void LoadSceneObjects()
        {
            OnLoadingStarted();
            bool success = false;
            if (!File.Exists(scenePath))
                Debug.LogError("No scene file '" + scenePath + "'");
            else
                success = ReadScene(File.ReadAllBytes(scenePath), sceneObjects);
            OnLoadingEnded(success);
        }

        public void SaveSceneObjectsAsync()
        {
            OnSavingStarted();
            byte[] data;
            try
            {
                data = WriteScene(sceneObjects);
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot write the scene: " + e.Message);
                OnSavingEnded(false);
                return;
            }
            SavingProgress = 0.5f;
            string path = scenePath;
            saving = StartCoroutine(Save(Task.Run(() => File.WriteAllBytes(path, data))));
        }

        IEnumerator Save(Task write)
        {
            while (!write.IsCompleted)
                yield return null;
            saving = null;
            if (write.IsFaulted)
                Debug.LogError("Cannot save the scene to '" + scenePath + "': " + write.Exception.InnerException.Message);
            OnSavingEnded(!write.IsFaulted);
        }

        /// <summary>Stops waiting for a save in progress; the file may still be written.</summary>
        public void StopCurrentOperation()
        {
            if (saving != null)
                StopCoroutine(saving);
            saving = null;
        }
    }
}
