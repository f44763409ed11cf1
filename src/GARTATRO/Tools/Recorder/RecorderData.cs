/*
 * Abstract component for one recorded object: it writes its state as text for a frame index,
 * parses text back and applies it, and has start and stop hooks for recording and reading.
 */
using UnityEngine;

namespace GARTATRO.Tools.Recorder
{
    public abstract class RecorderData : MonoBehaviour
    {
        public abstract string GetRecordString(int idx, bool p_saveChangeOnly);
        public abstract void ReadStart();
        public abstract void ReadStop();
        public abstract void RecordStart();
        public abstract void RecordStop();
        public abstract void SaveSceneInfos(string InputData);
        public abstract void UpdateScene();
    }
}
