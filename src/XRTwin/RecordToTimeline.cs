/*
 * Reads the activity and note metadata stored in a replay file, keeps the activity list ordered by
 * start sample and edits it, and turns it into timeline drawables: coloured activity bars with
 * transition markers, an empty filler bar, note markers and ticks. Call the constructor first,
 * which builds the option asset's material arrays. Then call Initialize with the file path and
 * UpdateParameters with the replay's frame count and rate and the layout scale, before any
 * drawable or edit method. Timeline positions are seconds divided by the scale duration and
 * multiplied by the thick size.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static RecordController;

namespace XRTwin
{
    public class RecordToTimeline
    {
        RecordToTimelineOption m_option;

        private MetaDataRecord     m_metaDataRecord;
        public  MetaDataRecord     ReplayMetaData 
        {
            get => m_metaDataRecord;
        }

        /// <summary>
        /// Forwards into the metadata record, which exists only after Initialize; any use before
        /// that throws a NullReferenceException.
        /// </summary>
        private RecordActivityNotes RecordActivityNotes
        {
            get => m_metaDataRecord.recordActivityNotes;
            set => m_metaDataRecord.recordActivityNotes = value;
        }

        /// <summary>
        /// Set by GetTicks on each call: the tick count here and the spacing between ticks, in
        /// timeline units, below.
        /// </summary>
        private int   m_tickNumber;
        private float m_tickInterval;

        /// <summary>
        /// Largest activityColorIndex in use; InsertActivity picks new colours above it, and
        /// FuseActivity and UpdateHighestColorIndex recompute it.
        /// </summary>
        private int m_highestColorIndex;

        private float    m_scaleDuration;
        private float    m_scaleValue;
        private Vector2  m_contentSize;
        private int      m_thickSize;
        private int      m_frameCount;
        private float    m_frameRate;
        private float    m_recordDuration;

        private Mesh     DefaultTimelineObjectShape { get => m_option.DefaultTimelineObjectShape; }
        private Material EmptyTimelineMaterial      { get => m_option.EmptyTimelineMaterial;      }
        private Material InactiveTimelineMaterial   { get => m_option.InactiveTimelineMaterial;   }
        private Material DefaultActivityMaterial    { get => m_option.DefaultActivityMaterial;    }
        private Color[]  DefaultActivityColors      { get => m_option.DefaultActivityColors;      }

        private Mesh TransitionMesh { get => m_option.TransitionMesh; }

        private float TickPerThick { get => m_option.TickPerThick; }

        private Mesh     TickMesh     { get => m_option.TickMesh;     }
        private Material TickMaterial { get => m_option.TickMaterial; }

        private Mesh         NoteMesh                   { get => m_option.NoteMesh;                   }
        private Material[]   NoteMaterials              { get => m_option.NoteMaterials;              }
        

        Dictionary<RecordNote.NoteType, Material> NoteMaterialsDictionary { get => m_option.NoteMaterialsDictionary; }


        private Material[]   DefaultActivityMaterials { get => m_option.DefaultActivityMaterials; }
        private Material[]   InactiveActivityMaterials { get => m_option.InactiveActivityMaterials; }

        /// <summary>
        /// Every construction rebuilds the option's material arrays, creating new Material
        /// instances on the shared asset.
        /// </summary>
        public RecordToTimeline(RecordToTimelineOption p_option)
        {
            this.m_option = p_option;
            p_option.GenerateMaterialArrays();
        }

        public void Initialize(string p_recordPath)
        {
            m_metaDataRecord = new MetaDataRecord();
            RalmeTor.Studio.SceneProcessor.ReplayInfos l_replayInfos = new RalmeTor.Studio.SceneProcessor.ReplayInfos();

            // If the file cannot be read, RecordActivityNotes is left without activities or notes.
            if (RalmeTor.Studio.SceneProcessor.GetReplayInfosFromFile(p_recordPath, l_replayInfos))
            {
                // GetMetadata returns an object; a missing key becomes an empty string instead of
                // null.
                m_metaDataRecord.duration = (l_replayInfos.metadata.GetMetadata("XRTwin_Duration") ?? "").ToString();
                m_metaDataRecord.lastModifiedTime = (l_replayInfos.metadata.GetMetadata("XRTwin_LastModifiedTime") ?? "").ToString();
                m_metaDataRecord.description = (l_replayInfos.metadata.GetMetadata("XRTwin_Description") ?? "").ToString();

                this.RecordActivityNotes = new RecordActivityNotes();

                object metaObj = l_replayInfos.metadata.GetMetadata("XRTwin_Activities_Notes");
                if (metaObj != null)
                {
                    var arr = (byte[])metaObj;
                    ActivityNotesSerializer.Deserialize(arr, this.RecordActivityNotes, 0);
                }
                else
                {
                    // Without stored notes data, one activity covers the record from sample 0 for
                    // m_frameCount samples, the value from the latest UpdateParameters call.
                    this.RecordActivityNotes.m_Activities = new List<RecordActivity>() { new RecordActivity(0, m_frameCount, 0, "Activity 1") };
                }


                Debug.Log($"Meta loaded : {m_metaDataRecord.duration}\n{m_metaDataRecord.lastModifiedTime}\n{m_metaDataRecord.description}\n{m_metaDataRecord.recordActivityNotes}");
            }
            else
            {
                Debug.LogError("RecordToTimeline: Failed to load replay infos from file");
                this.RecordActivityNotes = new RecordActivityNotes();
            }

            // Sorting by startSample keeps both lists in time order, which the Last and First
            // lookups in the other methods depend on; a null list stays null.
            this.RecordActivityNotes.m_Activities = this.RecordActivityNotes.m_Activities?.OrderBy(p_activity => p_activity.startSample).ToList();
            this.RecordActivityNotes.m_Notes      = this.RecordActivityNotes.m_Notes     ?.OrderBy(p_activity => p_activity.startSample).ToList();

            // Max throws on an empty sequence, so the highest colour is only computed when at
            // least one activity exists.
            if (this.RecordActivityNotes.m_Activities != null && this.RecordActivityNotes.m_Activities.Count > 0)
            {
                UpdateHighestColorIndex();
            }

        }

        /// <summary>
        /// Stores the values the conversions divide by; before this call the frame rate and scale
        /// duration are zero and converted positions come out infinite or NaN.
        /// </summary>
        public void UpdateParameters(ReplayController p_replayController, Vector2 p_contentSize, TimelineScale p_timelineScale, int p_thickSize)
        {
            this.m_scaleDuration = p_timelineScale.Duration;
            this.m_scaleValue    = p_timelineScale.Value;
            this.m_contentSize   = p_contentSize;
            this.m_thickSize     = p_thickSize;
            this.m_frameCount    = p_replayController.FrameCount;
            this.m_frameRate     = p_replayController.FrameRate;
            this.m_recordDuration = p_replayController.RecordTime;
        }

        /// <summary>
        /// Builds one drawable per note from the current frame rate, scale and thick size, appends
        /// them to p_timelineDrawables and returns only the notes, an empty list when there are
        /// none.
        /// </summary>
        public IEnumerable<ITimelineDrawable> GetNoteDrawables(ref IEnumerable<ITimelineDrawable> p_timelineDrawables)
        {
            List<ITimelineDrawable> l_notes = new List<ITimelineDrawable>();

            if (this.RecordActivityNotes.m_Notes != null && this.RecordActivityNotes.m_Notes.Count > 0)
            {
                l_notes.AddRange(this.RecordActivityNotes.m_Notes.Select(p_note => p_note.GetTimelineNote(m_frameRate, m_scaleDuration, m_thickSize, NoteMesh, NoteMaterials)));
            }

            p_timelineDrawables = p_timelineDrawables.Concat(l_notes);

            return l_notes;
        }

        /// <summary>
        /// Returns the start sample, not the list index, of the latest note starting strictly
        /// before p_sample, or 0 when none does; with notes at 10, 40 and 90, sample 40 gives 10
        /// and sample 5 gives 0.
        /// </summary>
        public int GetPreviousNoteIndex(int p_sample)
        {
            if (this.RecordActivityNotes.m_Notes == null || this.RecordActivityNotes.m_Notes.Count < 1)
            {
                return 0;
            }

            if (!this.RecordActivityNotes.m_Notes.Any(p_note => p_note.startSample < p_sample))
            {
                return 0;
            }


            return this.RecordActivityNotes.m_Notes.Last(p_note => p_note.startSample < p_sample      ).startSample;
        }

        /// <summary>
        /// The first note starting strictly after p_sample, else m_frameCount; with notes at 10, 40
        /// and 90, sample 40 gives 90 and sample 95 gives the frame count.
        /// </summary>
        public int GetNextNoteIndex(int p_sample)
        {
            if (this.RecordActivityNotes.m_Notes == null || this.RecordActivityNotes.m_Notes.Count < 1)
            {
                return m_frameCount;
            }

            if (!this.RecordActivityNotes.m_Notes.Any(p_note => p_note.startSample > p_sample))
            { return m_frameCount; }


            return this.RecordActivityNotes.m_Notes.First(p_note => p_note.startSample > p_sample        ).startSample;


        }

        /// <summary>
        /// Builds one bar per activity, using the active or inactive material set according to
        /// whether isActive is above zero. After every bar but the last it adds a transition marker
        /// of duration 5, drawn with that bar's material. Without activities a single bar with the
        /// first default material spans the whole record, and a filler bar with the empty material
        /// always follows the record's end.
        /// </summary>
        public IEnumerable<ITimelineDrawable> GetActivityDrawables(ref IEnumerable<ITimelineDrawable> p_timelineDrawables)
        {
            List<ITimelineDrawable> l_activities = new List<ITimelineDrawable>();

            if (this.RecordActivityNotes.m_Activities != null && this.RecordActivityNotes.m_Activities.Count > 0)
            {
                TimelineActivity l_timelineActivity;

                for (int i = 0; i < this.RecordActivityNotes.m_Activities.Count; i++)
                {
                    l_timelineActivity = this.RecordActivityNotes.m_Activities[i].GetTimelineActivity(m_frameRate, m_scaleDuration,
                                                                                                       m_thickSize, DefaultTimelineObjectShape,
                                                                                                       this.RecordActivityNotes.m_Activities[i].isActive>0 ? DefaultActivityMaterials : InactiveActivityMaterials);
                    l_activities.Add(l_timelineActivity);
                    if (i != this.RecordActivityNotes.m_Activities.Count - 1)
                    {
                        l_activities.Add(new TimelineActivityTransition(l_timelineActivity.OriginTime + l_timelineActivity.Duration, 5, TransitionMesh, l_timelineActivity.Material));

                    }
                }
            }
            else
            {
                l_activities.Add(new TimelineActivity(SampleToTimeline(0), SampleToTimeline(m_frameCount), DefaultTimelineObjectShape, DefaultActivityMaterials[0]));
            }

            // Visible content width in seconds minus the record length: width 1000, scale duration
            // 10 and thick size 100 give 100 s, and 900 frames at 30 fps last 30 s, so the filler
            // lasts 70 s; it turns negative when the record is longer than the content.
            float l_time = this.m_contentSize.x * m_scaleDuration / m_thickSize - (m_frameCount / m_frameRate);
            l_activities.Add(new TimelineActivity(SampleToTimeline(m_frameCount), SecondsToTimeline(l_time), DefaultTimelineObjectShape, EmptyTimelineMaterial, "", true));

            p_timelineDrawables = p_timelineDrawables.Concat(l_activities);

            return l_activities;
        }

        /// <summary>
        /// Splits the activity that starts last before p_startSample at that sample and inserts a
        /// new activity from p_startSample up to the next activity's start, or up to m_frameCount
        /// when the split one is last. Last throws InvalidOperationException when no activity
        /// starts before p_startSample, as at sample 0.
        /// </summary>
        public void InsertActivity(int p_startSample)
        {
            int l_colorsNumber                     = DefaultActivityColors.Length;

            RecordActivity l_previousActivity = this.RecordActivityNotes.m_Activities.Last(p_activity => p_activity.startSample < p_startSample);
            var l_indexOfFirst = this.RecordActivityNotes.m_Activities.IndexOfFirst((p_activity) => p_activity == l_previousActivity);
            l_previousActivity.Cut(p_startSample);
            RecordActivity l_newActivity;
            if (l_indexOfFirst + 1 == this.RecordActivityNotes.m_Activities.Count)
            {
                int l_activityColorIndex = m_highestColorIndex + 1;
                // Starts one above the highest colour index and steps up while its palette slot
                // equals the previous activity's; with nine colours, highest 3 and previous colour
                // 4, candidate 4 clashes and 5 is used.
                while (l_activityColorIndex % l_colorsNumber == l_previousActivity.activityColorIndex % l_colorsNumber)
                {
                    l_activityColorIndex++;
                }

                l_newActivity = new RecordActivity(p_startSample, m_frameCount - p_startSample, l_activityColorIndex, $"Activity {this.RecordActivityNotes.m_Activities.Count + 1}");
            }
            else
            {
                RecordActivity l_nextActivity = this.RecordActivityNotes.m_Activities[l_indexOfFirst + 1];
                int l_activityColorIndex = m_highestColorIndex + 1;
                // Here the candidate must also differ from the next activity's slot; with nine
                // colours, highest 3, previous 4 and next 5, candidates 4 and 5 clash and 6 is
                // used.
                while (l_activityColorIndex % l_colorsNumber   == l_previousActivity.activityColorIndex % l_colorsNumber | 
                       l_activityColorIndex % l_colorsNumber   == l_nextActivity.activityColorIndex     % l_colorsNumber)
                {
                    l_activityColorIndex++;
                }

                l_newActivity = new RecordActivity(p_startSample, l_nextActivity.startSample - p_startSample, l_activityColorIndex, $"Activity {this.RecordActivityNotes.m_Activities.Count + 1}");
            }

            // Candidates start above the old highest, so the new index is always the new highest.
            m_highestColorIndex = l_newActivity.activityColorIndex;

            this.RecordActivityNotes.m_Activities.Add(l_newActivity);
            // Appending and then sorting places the new activity right after the split one,
            // keeping start order for later lookups.
            this.RecordActivityNotes.m_Activities = this.RecordActivityNotes.m_Activities.OrderBy(p_activity => p_activity.startSample).ToList();
        }

        /// <summary>
        /// Adds p_recordActivity's length to the last activity starting before p_currentSample,
        /// removes p_recordActivity and recomputes the highest colour from what remains; with A at
        /// 0 for 100 samples and B at 100 for 50, sample 100 and B leave A at 150 samples.
        /// </summary>
        public void FuseActivity(int p_currentSample, RecordActivity p_recordActivity)
        {
            this.RecordActivityNotes.m_Activities.Last(p_activity => p_activity.startSample < p_currentSample).sampleDuration += p_recordActivity.sampleDuration;
            this.RecordActivityNotes.m_Activities.Remove(p_recordActivity);
            this.m_highestColorIndex            = this.RecordActivityNotes.m_Activities.Max(p_activity => p_activity.activityColorIndex);
        }

        /// <summary>
        /// Rebuilds the entry with the same start, length, colour and active flag and the new label.
        /// </summary>
        public void SetActivityLabel(int p_activityIndex, string p_label)
        {
            // The four-argument constructor takes no active flag, so it is saved here and written
            // back once the entry is replaced.
            var l_isActive = this.RecordActivityNotes.m_Activities[p_activityIndex].isActive;
            this.RecordActivityNotes.m_Activities[p_activityIndex] = new RecordActivity(this.RecordActivityNotes.m_Activities[p_activityIndex].startSample,
                                                                                        this.RecordActivityNotes.m_Activities[p_activityIndex].sampleDuration,
                                                                                        this.RecordActivityNotes.m_Activities[p_activityIndex].activityColorIndex,
                                                                                        p_label);
            this.RecordActivityNotes.m_Activities[p_activityIndex].isActive = l_isActive;

        }

        public IEnumerable<ITimelineDrawable> PopulateTicks(TimelineScale p_timelineZoom, float p_timelineDuration, float p_thickSize, ref IEnumerable<ITimelineDrawable> p_drawables)
        {
            IEnumerable<ITimelineDrawable> l_ticks = GenerateTicks(p_timelineZoom, p_timelineDuration, p_thickSize).ToArray();

            p_drawables = p_drawables.Concat(l_ticks);
            return l_ticks;
        }

        IEnumerable<ITimelineDrawable> GenerateTicks(TimelineScale p_currentZoom, float p_timelineDuration, float p_thickSize)
        {
            // Each tick gets duration 2; the thick count NumberThick returns for the timeline
            // duration is what GetTicks subdivides.
            return GetTicks(p_currentZoom.NumberThick(p_timelineDuration), p_thickSize)
                       .Select(p_time => new TimelineTick(p_time, 2, TickMesh, TickMaterial))
                       .Cast<ITimelineDrawable>()
                       .ToList();
        }

        /// <summary>
        /// Splits each thick into TickPerThick intervals plus one closing tick: thick size 100,
        /// five ticks per thick and 3 thicks give spacing 20 and 16 ticks at 0, 20 and so on up to
        /// 300. A fractional product is truncated toward zero.
        /// </summary>
        IEnumerable<float> GetTicks(int p_numberThick, float p_thickSize)
        {
            m_tickInterval = p_thickSize / TickPerThick;
            m_tickNumber = (int)(p_numberThick * TickPerThick + 1);
            List<float> l_ticks = new List<float>();

            for (int i = 0; i < m_tickNumber; i++)
            {
                l_ticks.Add(m_tickInterval * i);
            }

            return l_ticks;
        }

        /// <summary>
        /// Seconds to timeline units: with scale duration 10 and thick size 100, 25 s maps to 250.
        /// </summary>
        float SecondsToTimeline(float p_time)
        {
            return p_time / m_scaleDuration * m_thickSize;
        }

        /// <summary>
        /// The integer sample divided by the float rate gives seconds, so 900 samples at 30 fps
        /// give 30 s.
        /// </summary>
        float SampleToTimeline(int p_sample)
        {
            return SecondsToTimeline(p_sample / m_frameRate);
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty activity list; Initialize only calls it
        /// when at least one activity exists.
        /// </summary>
        public void UpdateHighestColorIndex()
        {
            this.m_highestColorIndex = this.RecordActivityNotes.m_Activities.Max(p_activity => p_activity.activityColorIndex);


        }

        /// <summary>
        /// True only when some activity starts exactly at p_sample; p_activity is then the first
        /// such activity, otherwise null.
        /// </summary>
        public bool IsActivityAtSample(int p_sample, out RecordActivity p_activity)
        {
            bool l_hasActivity = this.RecordActivityNotes.m_Activities != null && 
                                 this.RecordActivityNotes.m_Activities.Count >= 1 &&
                                 this.RecordActivityNotes.m_Activities.Any(p_recordActivity => p_recordActivity.startSample == p_sample);
            p_activity = l_hasActivity ? this.RecordActivityNotes.m_Activities?.Find(p_recordActivity => p_recordActivity.startSample == p_sample) : null;

            return l_hasActivity;
        }

        /// <summary>
        /// True for sample 0 and for any sample at or past the frame count.
        /// </summary>
        public bool IsSampleAtBeginOrEnd(int p_sample)
        {
            return p_sample == 0 || p_sample >= m_frameCount;
        }
    }
}
