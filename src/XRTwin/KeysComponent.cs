/*
 * Keeps the risk-assessment activities and tasks of a recorded session and the images attached to
 * activities. Tasks and activities live in static lists that every instance shares through its
 * properties, and Start of any instance resets them and hooks the recorder's replay-loaded event,
 * so Start must run before any edit. Edits keep the data consistent: tasks are sorted by start
 * frame, and activities are attached to the task whose frame range holds them and numbered within
 * it. The first edit after a save raises OnReplayFileEdited and Save raises OnReplayFileSaved;
 * images are files named by activity guid in the session's image folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using RalmeTor.Core;
using RalmeTor.Studio;

namespace XRTwin
{
    public class KeysComponent : MonoBehaviour
    {
        public CustomSessionData m_customSessionData;
        public struct ActivityScore
        {
            public float m_hrn;
            public string m_risk;
            public Color m_backgroundColor;
        }

        /// <summary>
        /// Ordered from unrated to worst; RateRisk turns a member into a label by replacing
        /// underscores, e.g. VERY_LOW_RISK gives "VERY LOW RISK".
        /// </summary>
        public enum Risk
        {
            UNRATED_RISK,
            NEGLIGIBLE_RISK,
            VERY_LOW_RISK,
            LOW_RISK,
            SIGNIFICANT_RISK,
            HIGH_RISK,
            VERY_HIGH_RISK,
            EXTREME_RISK,
            UNACCEPTABLE_RISK
        }

        private enum TypeHazard
        {
            UNRATED_TypeHazard,
            MECANICAL_HAZARD,
            ERGONOMIC_HAZARD
        }

        private bool m_autoSave = false;
        public bool AutoSave
        {
            get
            {
                return m_autoSave;
            }
            set
            {
                m_autoSave = value;
                // Turning AutoSave on saves at once, but only when a SceneRecorder is set; Unity's
                // bool conversion treats a destroyed recorder as false.
                if (m_autoSave && SceneRecorder)
                    Save();
            }
        }
        public bool IsSynch
        {
            get;
            set;
        }

        public bool IsDirty
        {
            get; set;
        }

        public event Action OnReplayFileEdited;

        /// <summary>
        /// Static, so all instances share one recorder, task list and activity list; the properties
        /// below only forward to these fields.
        /// </summary>
        private static SceneRecorder s_sceneRecorder;
        public SceneRecorder SceneRecorder
        {
            get => s_sceneRecorder; set => s_sceneRecorder = value;
        }
        private static List<XrTwinTask> s_tasks = null;
        public List<XrTwinTask> Tasks
        {
            get => s_tasks; set => s_tasks = value;
        }
        private static List<XrTwinActivity> s_activities = null;
        public List<XrTwinActivity> Activities
        {
            get => s_activities; set => s_activities = value;
        }
        /// <summary>
        /// Snapshot taken at the last Save or REPORTING replay load; RemovePictures compares
        /// against it to find activities added since.
        /// </summary>
        [SerializeField] private List<XrTwinActivity> m_tempActivities = null;

        public event Action OnReplayFileSaved;

        private void Start()
        {
            s_tasks = new List<XrTwinTask>();
            s_activities = new List<XrTwinActivity>();
            m_tempActivities = new List<XrTwinActivity>();
            m_customSessionData = GetComponent<CustomSessionData>();
            s_sceneRecorder = FindObjectOfType<SceneRecorder>() as SceneRecorder;
            s_sceneRecorder.ReplayLoaded += OnReplayFiledLoaded;
            IsSynch = false;
        }

        private void OnDestroy()
        {
            s_sceneRecorder.ReplayLoaded -= OnReplayFiledLoaded;
        }

        private void OnReplayFiledLoaded()
        {
            if (RalmeTor.Studio.ApplicationManager.CurrentMode == RalmeTor.Studio.ApplicationManager.ApplicationMode.REPORTING)
            {
                // Only in REPORTING mode: the loaded activities become the snapshot, then image
                // files whose name matches no activity guid are deleted.
                m_tempActivities = s_activities.ToList();
                RemovePicturesAtStart();
            }
        }

        public void Save()
        {
            // The record is written before the snapshot is taken; OnReplayFileSaved fires only
            // when something was edited since the last save.
            s_sceneRecorder.UpdateRecordFile();
            m_tempActivities = s_activities.ToList();
            if (IsDirty)
            {
                IsDirty = false;
                OnReplayFileSaved?.Invoke();
            }
        }

        public static void ClearAll()
        {
            // Null until some Start has run, leaving nothing to clear; IsDirty is not reset.
            if (s_activities == null)
                return;

            s_activities.Clear();
            s_tasks.Clear();
        }

        public void AddActivity(XrTwinActivity p_activity)
        {
            // The activity keeps the task guid it carries; attachment is recomputed only by
            // UpdateTaskAttached, e.g. through AddTask or UpdateAllIndex.
            s_activities.Add(p_activity);
            UpdateActivityIndex();
            // Same clean-to-dirty pattern in every editing method: OnReplayFileEdited fires on the
            // first edit after a save, not on each one.
            if (!IsDirty)
            {
                IsDirty = true;
                OnReplayFileEdited?.Invoke();
            }
        }

        public void AddTask(XrTwinTask p_task)
        {
            s_tasks.Add(p_task);
            UpdateAllIndex();
            if (!IsDirty)
            {
                IsDirty = true;
                OnReplayFileEdited?.Invoke();
            }
        }

        public void UpdateActivity(XrTwinActivity p_activity)
        {

            // An unknown guid gives -1 and the indexer throws ArgumentOutOfRangeException;
            // UpdateTask, RemoveActivity and RemoveTask behave the same.
            int l_index = s_activities.FindIndex(p_a => p_a.m_guid == p_activity.m_guid);
            s_activities[l_index] = p_activity;
            UpdateActivityIndex();
            if (!IsDirty)
            {
                IsDirty = true;
                OnReplayFileEdited?.Invoke();
            }
        }
        public void UpdateTask(XrTwinTask p_task)
        {
            // Changing a task's frames here neither re-sorts tasks nor re-attaches activities;
            // UpdateAllIndex does both.
            int l_index = s_tasks.FindIndex(p_a => p_a.m_guid == p_task.m_guid);
            s_tasks[l_index] = p_task;
            if (!IsDirty)
            {
                IsDirty = true;
                OnReplayFileEdited?.Invoke();
            }
        }

        public void UpdateActivityIndex()
        {
            // Sorting builds a new list and assigns it to the static field, so a reference to the
            // old list keeps the old order.
            Activities = Activities.OrderBy(p_activity => p_activity.m_frameId).ToList();
            Tasks.ForEach(
                delegate (XrTwinTask p_task)
                {
                    // Numbering restarts at 0 for each task in frame order: one task's activities
                    // at frames 30 and 10 get indexes 1 and 0. Activities with no task keep their
                    // old index.
                    int l_i = 0;
                    Activities.Where(p_activity => { return p_activity.m_taskAttached == p_task.m_guid; }).ToList().ForEach(
                        delegate (XrTwinActivity p_activity)
                        {
                            p_activity.m_index = l_i++;
                        }
                        );
                }
            );
        }
        public void UpdateTaskAttached()
        {
            // An activity that falls inside no task is left without one.
            Activities.ForEach(p_activity => p_activity.m_taskAttached = string.Empty);
            Tasks.ForEach(
               delegate (XrTwinTask p_task)
               {
                   Activities.Where(p_activity =>
                   {
                       // Half-open range: for a task spanning 100 to 200, an activity at 100 is
                       // attached and one at 200 is not. With overlapping tasks, the later task in
                       // the list wins.
                       return p_task.m_frameId <= p_activity.m_frameId && p_activity.m_frameId < p_task.m_endFrameId;
                   }).ToList().ForEach(
                    delegate (XrTwinActivity p_activity)
                    {
                        p_activity.m_taskAttached = p_task.m_guid;
                    }
                    );
               }
            );
        }
        public void UpdateTaskIndex()
        {
            Tasks = Tasks.OrderBy(p_p => p_p.m_frameId).ToList();
            for (int i = 0; i < Tasks.Count; i++)
            {
                Tasks[i].m_index = i;
            }
        }

        public void UpdateAllIndex()
        {
            // Activity numbering groups by attached task guid, so attachment must be recomputed
            // before UpdateActivityIndex.
            UpdateTaskIndex();
            UpdateTaskAttached();
            UpdateActivityIndex();
            if (!IsDirty)
            {
                IsDirty = true;
                OnReplayFileEdited?.Invoke();
            }
        }

        public static XrTwinTask FindTaskFromActivity(XrTwinActivity p_activity)
        {
            // Gives null when the activity is unattached or its task is gone.
            return s_tasks.Find(p_t => p_t.m_guid == p_activity.m_taskAttached);
        }
        public List<XrTwinActivity> OrderPriority()
        {
            return Activities.OrderByDescending(p_x => p_x.m_hrnPreMeasures).ToList();
        }
        public void RemoveActivity(XrTwinActivity p_activity)
        {
            // The image goes first, keyed by the activity guid; it is left on disk if another
            // process holds it open.
            RemovePicture(p_activity.m_guid);
            int l_index = s_activities.FindIndex(p_a => p_a.m_guid == p_activity.m_guid);
            s_activities.RemoveAt(l_index);
            UpdateActivityIndex();
            if (!IsDirty)
            {
                IsDirty = true;
                OnReplayFileEdited?.Invoke();
            }
        }
        public void RemoveActivityAt(int p_pIndex)
        {
            // Matches m_index, not list position; since indexes restart per task, every activity
            // with that index in any task is removed. Nothing is marked dirty.
            Activities = Activities.Where(p_w => p_w.m_index != p_pIndex).ToList();
        }
        public void RemoveTask(XrTwinTask p_task)
        {
            int l_index = s_tasks.FindIndex(p_t => p_t.m_guid == p_task.m_guid);
            s_tasks.RemoveAt(l_index);
            UpdateAllIndex();
            if (!IsDirty)
            {
                IsDirty = true;
                OnReplayFileEdited?.Invoke();
            }
        }

        public string RateRisk(float p_hrn)
        {
            Risk l_risk = Risk.UNRATED_RISK;
            // Bands include their upper bound: 2 is NEGLIGIBLE, 6 VERY LOW, 6.5 LOW, 1000 EXTREME,
            // 1000.1 UNACCEPTABLE. Zero, negatives and NaN fail every test and stay UNRATED.
            if (p_hrn > 0 && p_hrn <= 2)
                l_risk = Risk.NEGLIGIBLE_RISK;
            else if (p_hrn > 2 && p_hrn <= 6)
                l_risk = Risk.VERY_LOW_RISK;
            else if (p_hrn > 6 && p_hrn <= 11)
                l_risk = Risk.LOW_RISK;
            else if (p_hrn > 11 && p_hrn <= 51)
                l_risk = Risk.SIGNIFICANT_RISK;
            else if (p_hrn > 51 && p_hrn <= 101)
                l_risk = Risk.HIGH_RISK;
            else if (p_hrn > 101 && p_hrn <= 501)
                l_risk = Risk.VERY_HIGH_RISK;
            else if (p_hrn > 501 && p_hrn <= 1000)
                l_risk = Risk.EXTREME_RISK;
            else if (p_hrn > 1000)
                l_risk = Risk.UNACCEPTABLE_RISK;
            return l_risk.ToString().Replace('_', ' ');
        }

        public string GetTypeHazard(int p_i)
        {
            // An undefined value prints as its number: 2 gives "ERGONOMIC HAZARD" and 5 gives "5".
            return ((TypeHazard)p_i).ToString().Replace('_', ' ');
        }

        public void RemoveTaskAt(int p_index)
        {
            // Like RemoveActivityAt, this matches m_index rather than position and does not mark
            // the data dirty.
            Tasks = Tasks.Where(p_w => p_w.m_index != p_index).ToList();
        }

        public static bool CanCreateActivity(int p_frame)
        {
            bool l_canCreate = true;
            foreach (XrTwinActivity l_activity in s_activities)
            {
                if (p_frame == l_activity.m_frameId)
                {
                    Debug.LogError("cannot create activity at frame: " + p_frame.ToString() + " another activity is already created.");
                    l_canCreate = false;
                }
            }
            return l_canCreate;
        }

        public static bool CanCreateTask(int p_frame)
        {
            bool l_canCreate = true;
            foreach (XrTwinTask l_task in s_tasks)
            {
                // Only a task's start and end frames clash; a frame strictly inside an existing
                // task is accepted.
                if (p_frame == l_task.m_frameId || p_frame == l_task.m_endFrameId)
                {
                    Debug.LogError("cannot create task at frame: " + p_frame.ToString() + " another activity is already created.");
                    l_canCreate = false;
                }
            }
            return l_canCreate;
        }

        public List<XrTwinActivity> GetAllActiveActivities()
        {
            return s_activities.FindAll(
                p_activity => s_tasks.Find(p_task => p_task.m_guid == p_activity.m_taskAttached)?.m_active == true && p_activity.m_active
            );
        }

        public void CheckDirectory(string p_path)
        {

            if (!Directory.Exists(p_path))
            {
                Directory.CreateDirectory(p_path);
            }
        }

        public void SaveImage(Texture2D p_texture, string p_id)
        {
            CheckDirectory(m_customSessionData.m_imagesPath);
            // The name ends in .jpg while the bytes are PNG; LoadImage still reads them back,
            // because Texture2D.LoadImage accepts PNG or JPG data.
            string l_path = Path.Combine(m_customSessionData.m_imagesPath, p_id + ".jpg");
            byte[] l_bytes = p_texture.EncodeToPNG();
            File.WriteAllBytes(l_path, l_bytes);
        }

        public Texture2D LoadImage(string p_id)
        {
            string l_path = Path.Combine(m_customSessionData.m_imagesPath, p_id + ".jpg");
            if (IsFileExists(l_path))
            {
                byte[] l_bytes = File.ReadAllBytes(l_path);
                // LoadImage replaces the 1x1 size with the decoded image's size; null is returned
                // when the file is missing or decoding fails.
                Texture2D l_texture = new Texture2D(1, 1);
                if (l_texture.LoadImage(l_bytes))
                {
                    return l_texture;
                }
            }
            return null;
        }
        private void RemovePicturesAtStart()
        {
            if (!String.IsNullOrEmpty(m_customSessionData.m_imagesPath) && Directory.Exists(m_customSessionData.m_imagesPath))
            {
                string[] l_fileNames = Directory.GetFiles(m_customSessionData.m_imagesPath);
                for (int i = 0; i < l_fileNames.Length; i++)
                {
                    // Reduces each path to a bare name with ".jpg" removed so it can be compared
                    // with activity guids.
                    l_fileNames[i] = Path.GetFileName(l_fileNames[i]).Replace(".jpg", string.Empty);
                }
                Debug.Log(l_fileNames.Where(p_x => s_activities.All(
                                                p_y => p_y.m_guid != p_x)).ToList());

                // Deletes every image whose name matches no current activity guid.
                foreach (string l_fileName in l_fileNames.Where(p_x => s_activities.All(p_y => p_y.m_guid != p_x)).ToList())
                {
                    RemovePicture(l_fileName);
                }
            }
        }

        public void RemovePictures()
        {
            // Selects activities absent from the snapshot, meaning added since the last Save or
            // replay load, and deletes their images.
            foreach (XrTwinActivity l_activity in s_activities.Where(
                p_x => m_tempActivities.All(p_y => p_y.m_guid != p_x.m_guid)
            ).ToList())
            {
                RemovePicture(l_activity.m_guid);
            }
        }

        private void RemovePicture(string p_id)
        {
            string l_path = Path.Combine(m_customSessionData.m_imagesPath, p_id + ".jpg");
            if (IsFileExists(l_path))
                if (!IsFileLocked(l_path))
                {
                    File.Delete(l_path);
                }
        }

        private bool IsFileExists(string p_fileName)
        {
            return File.Exists(p_fileName);
        }

        private bool IsFileLocked(string p_fileName)
        {
            FileInfo l_fs = new FileInfo(p_fileName);
            if (l_fs.Exists)
            {
                try
                {
                    // FileShare.None makes the open fail with IOException while another handle is
                    // open, which is read as locked; a successful handle is closed at once.
                    using (l_fs.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        return false;
                    }
                }
                catch (IOException)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
