/*
 * Runs the binary scene deserializer for one file as a task and reports through the task events.
 * Execute resets the entity generator, collects the entity managers the file uses into a fresh
 * set, and stores the resulting entities. Progress from the deserializer's handler is forwarded as
 * TaskProgressChanged. DeserializedEntities and Managers are only filled once Execute has run.
 */
using System;
using System.Collections.Generic;
using GARTATRO.Tasks;

namespace XRTwin.Data
{
    /// <summary>
    /// Rebuilds the datamodel of a file in memory
    /// </summary>
    public class DeserializerTask : IUnityTask
    {
        readonly string m_path;
        readonly XREntityModel m_dataModel;
        readonly DeserializerProgressHandler m_deserializerProgressHandler;

        List<SceneEntity> m_deserializedEntities;
        HashSet<IEntityManager> m_managers;

        public MainThreadOperation MainThreadOperator { get; set; }
        public List<SceneEntity> DeserializedEntities => m_deserializedEntities;
        public HashSet<IEntityManager> Managers => m_managers;
        public string Path => m_path;

        public event TaskStartedHandler TaskStarted;
        public event TaskProgressChangedHandler TaskProgressChanged;
        public event TaskCompletedHandler TaskCompleted;

        public DeserializerTask(XREntityModel p_dataModel, string p_path)
        {
            // Both stay null until Execute runs.
            m_deserializedEntities = null;
            m_managers = null;

            m_dataModel = p_dataModel;
            m_path = p_path;
            m_deserializerProgressHandler = new DeserializerProgressHandler();

            m_deserializerProgressHandler.Progressed += OnDeserializerProgress;
        }

        public void Execute(ITaskCancellation p_cancel)
        {
            TaskStarted?.Invoke(this, EventArgs.Empty);

            EntityGenerator.Instance.Reset();
            m_managers = new HashSet<IEntityManager>();

            try
            {
                m_deserializedEntities = BinaryDeserializer.DeserializeScene(m_path, m_dataModel.Managers, m_managers, m_deserializerProgressHandler);
            }
            catch (System.Exception)
            {
                TaskCompleted?.Invoke(this, new TaskCompletedEventArgs(TaskState.Aborted));
                return;
            }

            // A null result from the deserializer also counts as Aborted.
            TaskCompleted?.Invoke(this, new TaskCompletedEventArgs(m_deserializedEntities != null ? TaskState.Completed : TaskState.Aborted));
        }

        void OnDeserializerProgress(float p_value)
        {
            TaskProgressChanged?.Invoke(this, new TaskProgressChangedEventArgs(p_value));
        }
    }
}
