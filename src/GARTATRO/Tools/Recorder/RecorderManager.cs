/*
 * Records chosen values at a set interval into numbered .rec text files next to the application
 * and plays them back over time. RecorderManager drives both modes from Update. While recording,
 * it builds one line per tick from every RecorderData and passes it to RecorderWrite, which
 * buffers lines, appends them on background threads and at the end rewrites the padded header line
 * with the line count. While playing, it reads through RecorderRead, which loads the file on a
 * worker, pushes decoded values into each RecorderData and then calls UpdateScene. Data lines read
 * Time#Index=Values|Index=Values, where Index is a position in m_dataToRecord, so the array order
 * must be the same when recording and when playing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using UnityEngine;
using GARTATRO.String;

namespace GARTATRO.Tools.Recorder
{
    /// <summary>
    /// Simple tool to record monobehaviour values and play them back
    /// - Maximum 50 files allowed
    /// - Needs a list of RecorderData to know what to record/read
    /// </summary>
    public class RecorderManager : MonoBehaviour
    {
        /// <summary>
        /// Extension used both to list record files and to strip it from the displayed name.
        /// </summary>
        readonly string m_recordExt = ".rec";
        /// <summary>
        /// Index into m_recordFiles of the file selected for playback; GetUniqueFileName also
        /// starts numbering new files just above it.
        /// </summary>
        int m_recordFileIdx = 0; 
        /// <summary>
        /// Index of the file m_reader was last opened for; -1 makes the first StartPlay open a
        /// reader.
        /// </summary>
        int m_oldRecordFileIdx = -1; 
        bool m_record = false; 
        bool m_play = false;
        bool m_pause = false;
        bool m_isFileLoaded = false;
        /// <summary>
        /// Line count taken from the file header; -1 means not yet known, and Count falls back to
        /// the loaded records whenever this is not positive.
        /// </summary>
        int m_recordLenght = -1;
        /// <summary>
        /// When true, the next Read decodes the header of the current file; it is set again
        /// whenever another file is selected.
        /// </summary>
        bool m_initReplayProperties = true;


        [Tooltip("Enable to save only modifications, the record file will be lighter but data may be missed if user slide during replay")]
        [SerializeField] bool m_saveChangeOnly = false; // Save only the changes made since last record : the file will be lighter but input may be missed during reload
        /// <summary>
        /// Change-only flag read from the header of the file being played; it decides how
        /// ReadToNextIdx decodes lines, separately from the serialized setting used when recording.
        /// </summary>
        bool m_saveChangeOnlyValueFromFile = false;
        [Tooltip("Minimum delay between the 2 recorded data. According to the frame rate, the delay can be much higher")]
        [SerializeField] float m_delay = 0.016f;
        /// <summary>
        /// Optional; when null, playback starts and stops without changing any toggle state.
        /// </summary>
        [SerializeField] RecorderToggleAtPlay m_toggleAtPlay;
        [SerializeField] RecorderData[] m_dataToRecord;
        string[] m_recordFiles;
        /// <summary>
        /// Time.time from which recorded or played time is counted; a seek shifts it.
        /// </summary>
        float m_startTime = 0;
        /// <summary>
        /// Recorded time of the last written line; -10 makes the first tick always pass the delay
        /// check.
        /// </summary>
        float m_lastTime = 0;
        #region Read declaration
        /// <summary>
        /// Index of the record last applied during playback; -1 before the first one.
        /// </summary>
        int m_idx = -1;
        /// <summary>
        /// Pending seek target set by ReadFromValue and used by Read; -1 means none.
        /// </summary>
        int m_indexToRead = -1;
        #endregion
        /// <summary>
        /// Builds a new array on each call, in the form String.Split expects.
        /// </summary>
        static public string[] TimeSeparator { get { return new string[] { TIME_SEPARATOR }; } }
        public int ReadIndex { get { return m_idx; } }
        public bool IsPause { get { return m_pause; } }
        public int Count { get { if (m_recordLenght > 0) return m_recordLenght; else if (m_reader != null && m_reader.Records != null) return m_reader.Records.Count; else return -1; } }
        public bool IsPlaying { get { return m_play; } }
        public bool IsRecording { get { return m_record; } }
        public bool IsFileLoaded { get { return m_isFileLoaded; } }
        /// <summary>
        /// Name of the selected file with the extension and the app folder prefix removed; empty
        /// when the index is past the end of the list.
        /// </summary>
        public string RecordName
        {
            get
            {
                string name = "";
                if (m_recordFiles.Length > m_recordFileIdx)
                {
                    name = m_recordFiles[m_recordFileIdx].Replace(m_recordExt, "");
                    name = name.Replace(GetAppPath(), "");
                }
                    
                return name;
            }
        }
        #region Write declaration
        /// <summary>
        /// # separates time from data, | separates entries, and = separates a key from its value;
        /// the header line uses the same | and = with the Save Change Only and Length tokens.
        /// </summary>
        const string TIME_SEPARATOR = "#";
        public const string DATA_SEPARATOR = "|";
        readonly string[] DATA_SEPARATOR_SPLIT = { DATA_SEPARATOR };
        const string TOKEN_SAVE_CHANGE_ONLY = "Save Change Only";
        public const string TOKEN_LENGTH = "Length";
        public const string TOKEN_SEPARATOR = "=";
        readonly string[] TOKEN_SEPARATOR_SPLIT = { TOKEN_SEPARATOR };
        #endregion
    
        RecorderWrite m_recorder;

        RecorderRead m_reader;
        /// <summary>
        /// Lists the files once; recordings made later are added to the list by StartRecord.
        /// </summary>
        private void Start()
        {
            GetRecordFiles();
        }
        private void OnApplicationQuit()
        {
            StopPlay();
        }
        /// <summary>
        /// Stopping here ends any recording and reverts the toggle state when the component is
        /// disabled.
        /// </summary>
        private void OnDisable()
        {
            StopPlay();
        }
        private void Update()
        {
            if (IsRecording)
            {
                Record(m_saveChangeOnly);
            }
            else if (IsPlaying)
            {
                Read();
            }
        }

        /// <summary>
        /// AppendEnd runs first so that the header rewrite waits for the thread that writes the
        /// last buffered lines, which lets the Length it writes count every line.
        /// </summary>
        public void StopRecord()
        {
            m_record = false;
            m_recorder.AppendEnd();
            m_recorder.RunThreadToOverrideFirstLine(GetFirstLineValue(false));
            m_recordLenght = 0;
            RecordStop();
        }
        /// <summary>
        /// Builds one line from every RecorderData, at most once per m_delay seconds of recorded
        /// time.
        /// </summary>
        private void Record(bool p_saveChangeOnly)
        {
            float time = Time.time - m_startTime;
            // Example: with m_lastTime 1.000 and a delay of 0.016, a tick at 1.010 is skipped and
            // a tick at 1.020 is written.
            if (time < m_lastTime + m_delay)
                return;          

            string record = "";
            for (int i =0; i< m_dataToRecord.Length; i++)
            {
                var line = m_dataToRecord[i].GetRecordString(i, p_saveChangeOnly);
                // Entries are joined only when both sides are non-empty, e.g. "0=a", "" and "2=b"
                // give "0=a|2=b".
                if (record.Length > 0 && line.Length > 0)
                {
                    record += DATA_SEPARATOR + line;
                }
                else
                {
                    record += line;
                }
            }
            // An empty record (e.g. change-only mode with nothing changed) writes nothing and
            // leaves m_lastTime as it was, so the next tick tries again.
            if (record.Length > 0)
            {
                // Record string format is Time#Index=Values|Index=Values
                if (record.Length > 0)
                {
                    m_recorder.AppendText(time.ToString() + TIME_SEPARATOR + record);
                }
                m_lastTime = time;
            }
        }

        /// <summary>
        /// Only stores the target; Read applies it on its next run.
        /// </summary>
        public void ReadFromValue(int p_index)
        {
            m_indexToRead = p_index;
        }

        /// <summary>
        /// One playback frame: reads the header once, applies any pending seek, advances or holds
        /// the index, then lets every RecorderData refresh the scene.
        /// </summary>
        private void Read()
        {
            if (m_reader == null)
            {
                StopPlay();
                return;
            }
            // FileProperties stays empty until the loader has read the first line, so the header
            // is decoded on the first frame after that.
            if (m_initReplayProperties && m_reader.FileProperties != "")
            {
                m_initReplayProperties = false;
                DecodeFirstLine(m_reader.FileProperties, out m_saveChangeOnlyValueFromFile, out m_recordLenght);
            }
            // A target past the end is clamped to the last record on this frame and applied on the
            // next.
            if(m_reader.Records!= null && m_indexToRead > m_reader.Records.Count-1)
            {
                m_indexToRead = m_reader.Records.Count - 1;
            }else if(m_indexToRead >= 0)
            {
                m_idx = m_indexToRead;
                // Example: at Time.time 20 and a record time of 3.5, m_startTime becomes 16.5, so
                // the elapsed time is 3.5 and playback continues from that record.
                m_startTime = Time.time - m_reader.Records[m_idx].time;
                m_indexToRead = -1;
            }
            if (!m_pause)
            {
                float time = Time.time - m_startTime;
                m_idx = ReadToNextIdx(m_idx, time);
            }
            else
            {
                // While paused, the same line is decoded on every frame so the scene keeps showing
                // it.
                DecodeLineData(m_idx);
            }
            for (int i = 0; i < m_dataToRecord.Length; i++)
            {
                m_dataToRecord[i].UpdateScene();
            }
            // The list keeps growing while the worker loads, so playback stops only at the last
            // record once loading is done and nothing is paused.
            if (m_reader.Records != null && m_idx >= m_reader.Records.Count - 1 && m_reader.LoadFileWorker.State != GARTATRO.Tasks.WorkerState.WORKING && !m_pause)
            {
                StopPlay();
            }
        }

        /// <summary>
        /// Example: data "0=abc|2=xyz" gives "abc" to m_dataToRecord[0] and "xyz" to
        /// m_dataToRecord[2]; an entry without a value is skipped.
        /// </summary>
        private void DecodeLineData(int l_idx)
        {
            if (m_reader.Records != null && l_idx >= 0 && l_idx < m_reader.Records.Count)
            {
                // Record string format is Time#Index=Values|Index=Values
                string[] data = m_reader.Records[l_idx].data.Split(DATA_SEPARATOR_SPLIT, StringSplitOptions.RemoveEmptyEntries);

                foreach (var t in data)
                {
                    // Only the first two parts are used, so a value that itself contains = keeps
                    // only its text before that =.
                    string[] values = t.Split(TOKEN_SEPARATOR_SPLIT, StringSplitOptions.RemoveEmptyEntries);
                    var recorderData = FindRecordManager(values[0]);
                    if (recorderData != null && values.Length > 1)
                    {
                        recorderData.SaveSceneInfos(values[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last record whose time is below p_time, starting after p_currentIdx.
        /// Example: times 0.00, 0.02, 0.04, 0.06, current index 0 and time 0.05 return 2. In
        /// change-only mode records 1 and 2 are both decoded, because each line holds only changes;
        /// otherwise only record 2 is decoded. When no record has passed, the current index is
        /// returned and decoded again in full mode.
        /// </summary>
        private int ReadToNextIdx(int p_currentIdx, float p_time)
        {
            int oldIdx = p_currentIdx;
            p_currentIdx++;
            if (m_reader.Records != null)
            {
                while (p_currentIdx < m_reader.Records.Count && m_reader.Records[p_currentIdx].time < p_time)
                {
                    oldIdx = p_currentIdx;
                    if (m_saveChangeOnlyValueFromFile)
                        DecodeLineData(p_currentIdx);
                    p_currentIdx++;
                }
            }
            if (!m_saveChangeOnlyValueFromFile)
                DecodeLineData(oldIdx);

            return oldIdx;
        }

        /// <summary>
        /// int.TryParse leaves 0 when parsing fails, so a key that is not a number maps to the
        /// first RecorderData.
        /// </summary>
        private RecorderData FindRecordManager(string p_name)
        {
            int numIdx; 
            int.TryParse(p_name, out numIdx);
            if (numIdx < m_dataToRecord.Length)
                return m_dataToRecord[numIdx];
            else
            {
                Debug.LogError("FindInputGameObject Error");
                return null;
            }
        }

        /// <summary>
        /// Example: with m_recordFileIdx 0 and 1.rec and 2.rec present, the result is "3.rec"; when
        /// every number up to 49 exists, the result is "50.rec". File.Exists is checked against the
        /// relative name.
        /// </summary>
        private string GetUniqueFileName()
        {
            int i = m_recordFileIdx + 1;
            for (; i < 50; i++)
            {
                if (!File.Exists(i.ToString() + m_recordExt))
                {
                    break;
                }
            }
            return i.ToString() + m_recordExt;
        }

        /// <summary>
        /// Wraps from the first file to the last and drops the reader, so StartPlay opens the newly
        /// selected file and the header is decoded again.
        /// </summary>
        public void PreviousFile()
        {
            m_initReplayProperties = true;
            m_recordLenght = -1;
            m_recordFileIdx--;
            m_reader = null;

            // Looping
            if (m_recordFileIdx < 0)
            {
                m_recordFileIdx = m_recordFiles.Length - 1;
            }
        }

        /// <summary>
        /// Wraps from the last file back to the first and resets the reader and header state just
        /// as PreviousFile does.
        /// </summary>
        public void NextFile()
        {
            m_initReplayProperties = true;
            m_recordLenght = -1;
            m_recordFileIdx++;
            m_reader = null;

            // Looping
            if (m_recordFileIdx > m_recordFiles.Length - 1)
            {
                m_recordFileIdx = 0;
            }
        }

        private string GetAppPath()
        {
            string path = Application.dataPath;
            // Platforms not listed use Application.dataPath unchanged.
            switch(Application.platform)
            {
                case RuntimePlatform.OSXPlayer:
                    path += "/../../"; // Outside the app
                    break;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    path += "/../"; // Next to the data folder
                    break;
            }            
            return path;
        }

        /// <summary>
        /// Full paths of every .rec file directly in the app folder.
        /// </summary>
        private void GetRecordFiles()
        {
            m_recordFiles = Directory.GetFiles(GetAppPath(), "*" + m_recordExt);
        }

        /// <summary>
        /// Sets the start time and the m_lastTime sentinel so that the first Record tick always
        /// writes.
        /// </summary>
        private void WriteInit()
        {
            m_record = true;
            m_play = false;
            m_startTime = Time.time;
            m_lastTime = -10f;
        }

        /// <summary>
        /// Returns at once when there are no files. m_play is set before the await, so Update
        /// already calls Read while the toggle state is applied, and ReadStart is called once that
        /// finishes.
        /// </summary>
        public async void StartPlay()
        {
            if (m_recordFiles.Length < 1)
                return;

            // Reuses the loaded reader only when the same file is selected again and NextFile or
            // PreviousFile has not cleared it.
            if (m_recordFileIdx != m_oldRecordFileIdx || m_reader == null)
            {
                m_reader = new RecorderRead(m_recordFiles[m_recordFileIdx]);
                m_oldRecordFileIdx = m_recordFileIdx;
            }

            if (m_record)
                StopRecord();
            m_play = true;
            m_pause = false;            
            m_startTime = Time.time;
            m_lastTime = -10f;
            m_isFileLoaded = false;

            if (m_toggleAtPlay != null)
                await m_toggleAtPlay.ApplyStateAtPlayStart();

            ReadStart();
        }

        /// <summary>
        /// Ends recording or playback, resets the index to -1, lets every RecorderData stop
        /// reading, then reverts the toggle state.
        /// </summary>
        public async void StopPlay()
        {
            if (m_record)
                StopRecord();
            m_record = false;
            m_play = false;
            m_pause = false;
            m_startTime = Time.time;
            m_lastTime = -10f;
            m_idx = -1;
            ReadStop();

            if (m_toggleAtPlay != null)
                await m_toggleAtPlay.RevertStateAtPlayStop();            
        }

        /// <summary>
        /// Does nothing while already recording, apart from clearing m_play.
        /// </summary>
        public void StartRecord()
        {
            m_play = false;
            
            if (!m_record)
            {
                // Write initialisation
                WriteInit();
                string name = GetUniqueFileName();
                m_recorder = new RecorderWrite(name);
                // The padded header is the first buffered line; StopRecord later overwrites it in
                // place with the final Length.
                m_recorder.AppendText(GetFirstLineValue(true));
                if (m_recordFiles != null)
                {
                    // Adds the new file to the list so it can be selected for playback without
                    // listing the folder again.
                    Array.Resize(ref m_recordFiles, m_recordFiles.Length + 1);
                    m_recordFiles[m_recordFiles.Length - 1] = name;
                }

                RecordStart();
            }
        }

        /// <summary>
        /// Calls every RecorderData in array order to prepare for recording; ReadStart, ReadStop
        /// and RecordStop below do the same for their own phases.
        /// </summary>
        private void RecordStart()
        {
            for(int i=0; i< m_dataToRecord.Length; i++)
            {
                m_dataToRecord[i].RecordStart();
            }
        }
        private void ReadStart()
        {
            for (int i = 0; i < m_dataToRecord.Length; i++)
            {
                m_dataToRecord[i].ReadStart();
            }
        }
        private void ReadStop()
        {
            for (int i = 0; i < m_dataToRecord.Length; i++)
            {
                m_dataToRecord[i].ReadStop();
            }
        }

        private void RecordStop()
        {
            for (int i = 0; i < m_dataToRecord.Length; i++)
            {
                m_dataToRecord[i].RecordStop();
            }
        }

        /// <summary>
        /// On resume, a seek to the current index sets the start time back to that record's time;
        /// without it, the time spent paused would be skipped.
        /// </summary>
        public void SetPause(bool p_pauseState)
        {
            if (m_pause && !p_pauseState)
            {
                ReadFromValue(m_idx);
            }

            m_pause = p_pauseState;
        }

        private string GetFirstLineValue(bool p_isRecordStart)
        {
            string ret = "";
            // The trailing spaces leave room on the first line for the later rewrite that adds
            // |Length=N, so the rewrite does not reach the next line.
            if (p_isRecordStart)
                ret = TOKEN_SAVE_CHANGE_ONLY + TOKEN_SEPARATOR + m_saveChangeOnly.ToString() + "                                                                 "; // Length length to allow file override
            else
                ret = TOKEN_SAVE_CHANGE_ONLY + TOKEN_SEPARATOR + m_saveChangeOnly.ToString();

            return ret;
        }

        /// <summary>
        /// Example: "Save Change Only=True|Length=250" gives true and 250; missing tokens keep the
        /// defaults false and 0, and unknown tokens are logged.
        /// </summary>
        private void DecodeFirstLine(string p_line, out bool p_saveChangeOnly, out int p_lenght)
        {
            p_saveChangeOnly = false;
            p_lenght = 0;

            string[] data = p_line.Split(DATA_SEPARATOR_SPLIT, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < data.Length; i++)
            {
                string[] tokens = data[i].Split(TOKEN_SEPARATOR_SPLIT, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length > 1)
                {
                    switch (tokens[0])
                    {
                        case TOKEN_SAVE_CHANGE_ONLY:
                            p_saveChangeOnly = StringManager.ConvertToBool(tokens[1]);
                            break;
                        case TOKEN_LENGTH:
                            p_lenght = StringManager.ConvertToInt(tokens[1]);
                            break;
                        default:
                            Debug.LogError("Token not managed");
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One loaded data line: its recorded time and the text after #.
    /// </summary>
    public struct RecordInfo
    {
        public float time;
        public string data;
    }

    /// <summary>
    /// Loads a record file into RecordInfo entries on a background worker while playback reads
    /// them.
    /// </summary>
    public class RecorderRead
    {
        string m_path = "";
        List<RecordInfo> m_records = null;
        string m_firstLine = "";
        GARTATRO.Tasks.Worker m_reader;
        Mutex m_mutex = new Mutex();
        public GARTATRO.Tasks.Worker LoadFileWorker { get { return m_reader; } }
        public string FileProperties { get { return m_firstLine; } }
        /// <summary>
        /// The mutex covers only reading and replacing the list reference; ReadFile adds to that
        /// same list, so Count can grow while it is in use.
        /// </summary>
        public List<RecordInfo> Records
        {
            get
            {
                m_mutex.WaitOne();
                List<RecordInfo> records = m_records;
                m_mutex.ReleaseMutex();
                return records;
            }

            set
            {
                m_mutex.WaitOne();
                m_records = value;
                m_mutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// When the file does not exist, no worker starts and Records stays null.
        /// </summary>
        public RecorderRead(string p_filePath)
        {
            if (File.Exists(p_filePath))
            {
                m_path = p_filePath;
                GARTATRO.Tasks.IUnityTask newTask = new GARTATRO.Tasks.SimpleActionTask(ReadFile);
                m_reader = new GARTATRO.Tasks.Worker(newTask);
                m_reader.Execute(GARTATRO.Tasks.TaskCancellation.Empty);
            }
        }
        private void ReadFile()
        {
            Records = new List<RecordInfo>();

            // Read the file and display 
            using (StreamReader sr = new StreamReader(m_path))
            {
                string line = "";
                bool finish = false;
                // The first line is kept apart as the header and is not parsed as a record.
                m_firstLine = sr.ReadLine();

                while (!finish)
                {
                    line = sr.ReadLine();
                    if (line == null)
                        finish = true;
                    if (!finish)
                    {
                        // Example: "1.5#0=abc" gives time 1.5 and data "0=abc"; lines without both
                        // parts are skipped, and text after a second # is dropped.
                        string[] timeAndData = line.Split(RecorderManager.TimeSeparator, StringSplitOptions.RemoveEmptyEntries);
                        if (timeAndData.Length > 1)
                        {
                            RecordInfo info;
                            info.time = StringManager.ConvertToFloat(timeAndData[0]);
                            info.data = timeAndData[1];
                            Records.Add(info);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Buffers lines in memory and appends them to the file on background threads, then rewrites
    /// the header with the number of lines written.
    /// </summary>
    public class RecorderWrite
    {
        Thread m_thread;
        readonly string m_path;
        readonly List<string> m_lines;
        /// <summary>
        /// Counts lines appended to the file; it starts at -1 so the header line is not counted.
        /// </summary>
        int m_recordLenght = 0;
        string m_firstLine = "";
        public RecorderWrite(string p_path)
        {
            m_path = p_path;
            m_recordLenght = -1; // For the first line
            // Crée un nouveau fichier si inexistant
            FileStream stream = File.Create(p_path);
            stream.Close();

            m_lines = new List<string>();
        }

        public void AppendText(string p_line)
        {
            m_lines.Add(p_line);
            // Lines are written only in batches of more than 100 and only when no write thread is
            // running; otherwise they stay buffered.
            if ((m_thread == null || !m_thread.IsAlive) && m_lines.Count > 100)
            {
                WriteLinesNow();
            }
        }

        private void WriteLinesNow()
        {
            // Set a local variable to avoid external changes
            var linesToWrite = m_lines.ToArray();

            m_thread = new Thread(() => AppendLines(linesToWrite));
            m_thread.Start();
            m_lines.Clear();
        }
        /// <summary>
        /// Flushes what is left: right away when no thread is writing, otherwise through a thread
        /// that waits for the current one.
        /// </summary>
        public void AppendEnd()
        {
            if (m_lines.Count > 0)
            {
                if(m_thread == null || !m_thread.IsAlive)
                {
                    WriteLinesNow();
                }
                else
                {
                    WriteLinesLatly();
                }
            }
        }
        /// <summary>
        /// Chains a new thread that waits for the running write and then flushes the buffer.
        /// </summary>
        private void WriteLinesLatly()
        {
            Thread previousThread = m_thread;
            m_thread = new Thread(() => AppendLinesLatly(previousThread));
            m_thread.Start();
        }

        private void AppendLines(string[] p_lines)
        {
            // Ajoute du texte à la fin du fichier
            StreamWriter sw = File.AppendText(m_path);
            foreach (string line in p_lines)
            {
                sw.WriteLine(line);
                m_recordLenght++;
            }
            // Ferme le stream
            sw.Close();
        }
        private void AppendLinesLatly(Thread p_previousThread)
        {
            // Busy-waits until the previous write thread ends, so batches reach the file in order.
            while (p_previousThread.IsAlive)
            {
            }
            WriteLinesNow();
        }

        /// <summary>
        /// Writes the header on its own thread, which waits for the current write thread to end so
        /// Length includes every appended line.
        /// </summary>
        public void RunThreadToOverrideFirstLine(string p_firstLine)
        {
            m_firstLine = p_firstLine;
            Thread thread = new Thread(OverrideFirstLine);
            thread.Start();
        }
        private void OverrideFirstLine()
        {
            while (m_thread.IsAlive)
            {
            }
            WriteFirstLine();
        }
        private void WriteFirstLine()
        {
            string t_line = m_firstLine + RecorderManager.DATA_SEPARATOR + RecorderManager.TOKEN_LENGTH + RecorderManager.TOKEN_SEPARATOR + m_recordLenght.ToString();
            byte[] line = new System.Text.UTF8Encoding(true).GetBytes(t_line);
            // OpenWrite does not truncate, so the bytes overwrite the start of the padded first
            // line and the rest of the padding stays after them.
            FileStream output = File.OpenWrite(m_path);
            output.Write(line, 0, line.Length);
            output.Close();
            m_firstLine = "";
        }
    }
}
