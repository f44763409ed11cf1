/*
 * Serializes the scene under a root entity into a byte array and writes it to a file. Progress is
 * reported in two halves: serialization maps to 0–0.5 and writing to 0.5–1.
 */
using System;
using System.IO;

using GARTATRO.Tasks;

namespace XRTwin.Data
{
    /// <summary>
    /// Serializes the XR datamodel into a binary file
    /// </summary>
    public class SerializerTask : IUnityTask
    {
        private const int WRITE_BLOCK_SIZE = 10485760;//10MB

        readonly Entity m_root;
        readonly string m_destinationFile;
        readonly Version m_version;
        readonly SerializerProgressHandler m_serializerProgressHandler;

        public event TaskStartedHandler TaskStarted;
        public event TaskCompletedHandler TaskCompleted;
        public event TaskProgressChangedHandler TaskProgressChanged;

        public MainThreadOperation MainThreadOperator { get; set; }

        public SerializerTask(Entity p_rootEntity, string p_destination, Version p_version)
        {
            m_root = p_rootEntity;
            m_destinationFile = p_destination;
            m_version = p_version;
            m_serializerProgressHandler = new SerializerProgressHandler();

            m_serializerProgressHandler.Progressed += OnSerializerProgress;
        }

        public void Execute(ITaskCancellation p_cancel)
        {
            TaskStarted?.Invoke(this, EventArgs.Empty);

            var l_fileData = BinarySerializer.SerializeScene(m_root, m_serializerProgressHandler, m_version);

            // FileMode.Create replaces any existing file at the destination.
            using (var l_file = System.IO.File.Open(m_destinationFile, FileMode.Create))
            using (var l_writer = new BinaryWriter(l_file))
            {
                // Writes in blocks so progress can be reported between them. For 26214400 bytes
                // the loop writes at offsets 0, 10485760 and 20971520, the last block holding the
                // remaining 5242880 bytes. It reports 0, 0.4 and 0.8 of the write phase, which is
                // 0.5, 0.7 and 0.9 overall.
                for (int i = 0; i < l_fileData.Length; i += WRITE_BLOCK_SIZE)
                {
                    l_writer.Write(l_fileData, i, Math.Min(l_fileData.Length - i, WRITE_BLOCK_SIZE));

                    OnWriteProgress((float)i / l_fileData.Length);
                }
            }

            // Completed is reported after the using blocks have closed both streams.
            TaskCompleted?.Invoke(this, new TaskCompletedEventArgs(TaskState.Completed));
        }

        void OnSerializerProgress(float p_value)
        {
            TaskProgressChanged?.Invoke(this, new TaskProgressChangedEventArgs(p_value * 0.5f));
        }

        void OnWriteProgress(float p_value)
        {
            TaskProgressChanged?.Invoke(this, new TaskProgressChangedEventArgs(0.5f + p_value * 0.5f));
        }
    }
}
