/*
 * Receives a list of named values, splits them into timers (names containing "::") and other data,
 * keeps a ten-frame average per timer and orders timers from largest to smallest average. It can
 * also write one semicolon-separated CSV row per new physical time step. Update requests the names
 * once the client component exists; InitData builds the tables that UpdateValues and SaveFrame
 * index, so it must run before them. StartSaving opens the file and writes the header; StopSaving
 * closes it, and it is also called on destroy and when the simulation ends.
 */
using System.Collections.Generic;//required to declare List
using System;
using System.Threading.Tasks;
using System.Text;
using System.IO;//for saving
using UnityEngine;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// Never returns 0, so SortedList accepts duplicate keys: equal keys compare as greater, and
    /// other results are negated for descending order. Compare(2, 5) gives 1, placing 5 before 2;
    /// Compare(3, 3) gives 1. Key lookup or removal cannot match such keys; only Add and
    /// enumeration are used here.
    /// </summary>
    public class DuplicateInvertKeyComparer<TKey> : IComparer<TKey>
        where TKey : IComparable
    {
        public int Compare(TKey x, TKey y)
        {
            int result = x.CompareTo(y);

            if (result == 0)
            {
                return 1;
            }
            return -result;
        }
    }

    [Serializable]
    public class TimerData
    {
        const int size = 10;//10 for 10 frames
        public string name;//name of the timer
        public float value = 0.0f;//last value set
        float[] storedValues;
        /// <summary>
        /// Spare buffer; UpdateAvg copies into it and swaps it with storedValues, so no array is
        /// allocated per frame.
        /// </summary>
        float[] storedCopy;
        public float avgValue;

        public void Init()
        {
            storedValues = new float[size];
            storedCopy = new float[size];
        }

        /// <summary>
        /// The copy shifts the window one slot into the spare buffer, dropping the oldest value.
        /// After the swap the newest value goes to index 0, so index 0 always holds the latest
        /// value.
        /// </summary>
        public void UpdateAvg()
        {
            //shift values
            Array.Copy(storedValues, 0, storedCopy, 1, size - 1);
            float[] temp = storedValues;
            storedValues = storedCopy;
            storedCopy = temp;

            //add current value
            storedValues[0] = value;
            //update average
            float sum = 0;
            for (int i = 0; i < size; ++i)
            {
                sum += storedValues[i];
            }
            // Always divides by 10, even before ten samples exist: after one value of 5, avgValue
            // is 0.5.
            avgValue = sum / size;//avgValue is use to sort, so no need to devide by real size
        }
    }

    [AddComponentMenu("XDE/Monitoring/Xde Detailed Performances Monitor")]
    public class XdeDetailedPerformancesMonitor : XdeBehaviour
    {
        public enum Order { Alphabetical, Time };
        [Zenject.Inject] private UCDetailedPerformancesMonitor m_component;

        [Zenject.Inject] private XsmSceneManager manager;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        /// <summary>
        /// The SimulationEnded subscription made here is removed in OnDestroy.
        /// </summary>
        [Zenject.Inject] void Register()
        {
            if (EnabledInHierarchy(this)) m_component.RegisterBehaviour(this);

            if (manager != null)
                manager.SimulationEnded += OnSimulationEndedHandler;
        }

        public string filename = "DetailedPerf.csv";

        [HideInInspector] public Order displayOrder = Order.Alphabetical;

        public XdePhysicalTimeMonitor time;

        [HideInInspector] public List<TimerData> otherData;//other values, may be gpu time, collision pairs...
        /// <summary>
        /// One entry per name passed to InitData, true where that value is a timer; UpdateValues
        /// uses it to route each value.
        /// </summary>
        bool[] isTimerTable;//remember what value is an actual timer

        [HideInInspector] public List<TimerData> timers;//timers, sorted by avg time
        [HideInInspector] public List<TimerData> sortedTimers = new List<TimerData>();//timers, sorted by ms

        void Reset()
        {
            time = FindObjectOfType<XdePhysicalTimeMonitor>();
            if (!time) Debug.LogError("Need an XdePhysicalTimeMonitor in the scene");
        }

        Task OnSimulationEndedHandler()
        {
            StopSaving();
            return Task.FromResult(0);
        }

        void OnDestroy()
        {
            if (saving) StopSaving();
            if (manager != null)
                manager.SimulationEnded -= OnSimulationEndedHandler;
        }

        bool saving = false;
        public bool Saving { get { return saving; } }
        public void StartSaving()
        {
            if (saving) return;
            if (!time)
            {
                Debug.LogError("physical time monitor not set.");
                return;
            }
            Debug.Log("Start Saving");
            try
            {
                // Any exception here is only logged and saving stays false.
                tw = new StreamWriter(filename);

                //write buffer
                StringBuilder sb = new StringBuilder();
                // The column order must match the value order written by SaveFrame: time, then
                // otherData, then timers.
                sb.Append("time (s);");

                //System timers
                int count = otherData.Count;
                for (int i = 0; i < count; i++)
                {
                    sb.Append(otherData[i].name).Append(";");
                }

                //Xde timers
                count = timers.Count;
                for (int i = 0; i < count; i++)
                {
                    sb.Append(timers[i].name).Append(";");
                }

                tw.WriteLine(sb);

                // The first data row is written only after physical time moves past this value.
                prevTime = time.PhysicalTime;
                saving = true;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        public void StopSaving()
        {
            if (!saving) return;
            Debug.Log("Stop Saving");
            if (tw != null)
            {
                tw.Close();
                tw = null;
            }

            saving = false;
        }

        TextWriter tw;//for saving
        double prevTime;//to not record same info many times
        void SaveFrame()
        {
            if (timers == null || timers.Count == 1) return;
            if (!saving) return;

            double physTime = time.PhysicalTime;

            // Writes at most one row per physical time step, however many Update calls fall in
            // that step.
            if (physTime <= prevTime) return;

            StringBuilder sb = new StringBuilder();
            sb.Append(physTime).Append(";");

            //System timers
            int count = otherData.Count;
            for (int i = 0; i < count; i++)
            {
                sb.Append(otherData[i].value).Append(";");
            }

            //Xde timers
            count = timers.Count;
            for (int i = 0; i < count; i++)
            {
                sb.Append(timers[i].value).Append(";");
            }

            tw.WriteLine(sb);

            prevTime = physTime;
        }

        /// <summary>
        /// True if timers have been initialised
        /// </summary>
        public bool Ready { get { return fetchNames != null && fetchNames.IsCompleted; } }
        Task fetchNames;

        public void Update()
        {
            // getNames is requested only once, and only after the client component exists; Ready
            // reports when it has completed.
            if (fetchNames == null && m_component != null && m_component.ClientComponent != null)
                fetchNames = m_component.getNames();
            SaveFrame();
        }

        public void InitData(XSMList<string> names)
        {
            otherData = new List<TimerData>();
            timers = new List<TimerData>();

            isTimerTable = new bool[names.Count];

            // Uses the descending, duplicate-tolerant comparer, so timers with equal averages are
            // all kept.
            sortedData = new SortedList<float, TimerData>(names.Count, new DuplicateInvertKeyComparer<float>());

            for (int i = 0; i < names.Count; i++)
            {
                TimerData td = new TimerData();
                td.name = names[i];
                // Names containing "::" become timers with averaging buffers; every other name
                // goes to otherData without buffers.
                if (td.name.Contains("::")) //if it is a computer id, thus not a timer
                {
                    isTimerTable[i] = true;
                    td.Init();
                    timers.Add(td);
                }
                else
                {
                    isTimerTable[i] = false;
                    otherData.Add(td);
                }
            }
        }

        SortedList<float, TimerData> sortedData;

        /// <summary>
        /// values must match the names given to InitData index for index; two counters walk timers
        /// and otherData in step. For names ["fps", "a::b"] and values [60, 2], otherData[0] gets
        /// 60 and timers[0] gets 2.
        /// </summary>
        public void UpdateValues(XSMList<float> values)
        {
            sortedData.Clear();

            int countOherData = 0, countTimers = 0;

            for (int i = 0; i < values.Count; i++)
            {
                if (isTimerTable[i])//update avg time if timer :)
                {
                    TimerData data = timers[countTimers];
                    ++countTimers;
                    data.value = values[i];
                    data.UpdateAvg();
                    sortedData.Add(data.avgValue, data);
                }
                else
                {
                    TimerData data = otherData[countOherData];
                    ++countOherData;
                    data.value = values[i];
                }

            }

            // The existing sortedTimers list is refilled in place, so outside references to it
            // stay current.
            sortedTimers.Clear();
            foreach (TimerData d in sortedData.Values)
                sortedTimers.Add(d);
        }
    }
}
