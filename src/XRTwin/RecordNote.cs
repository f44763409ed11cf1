/*
 * Holds a timestamped note on a recording: the sample it starts at, a type stored as an int and a
 * free-text description, all set only through the constructors since the properties have no
 * setters. The constructors that also take a frame rate, scale, tick size, mesh and materials
 * build the matching TimelineNote through GetTimelineNote and hand it back via the out parameter.
 * GetTimelineNote turns the start sample into a horizontal timeline position and picks the note's
 * material by its type, either by array index or by enum key.
 */
using System.Collections.Generic;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin
{
    [System.Serializable]
    public class RecordNote : IRecordTimed
    {
        private int m_startSample;
        /// <summary>
        /// Raw type value; any int is accepted, and the noteType property casts it without a range
        /// check, so values outside 0 to 6 give unnamed NoteType values.
        /// </summary>
        private int m_noteType;
        private string m_description;

        public enum NoteType
        {
            Note,
            Warning,
            Critical,
            Valid,
            Invalid,
            Question,
            Idea
        }

        public int startSample
        {
            get => m_startSample;
        }

        public NoteType noteType 
        {
            get => (NoteType)m_noteType;
        }

        public int noteTypeInt 
        {
            get => m_noteType;
        }

        public string description
        {
            get => m_description;
        }
        
        public RecordNote()
        {}

        /// <summary>
        /// &lt; All parameters of the RecordNote are copied from p_note &gt;
        /// </summary>
        public RecordNote(RecordNote p_note)
        {
            // Reads the fields of p_note directly, so a null p_note throws NullReferenceException.
            m_startSample = p_note.m_startSample;
            m_noteType = p_note.m_noteType;
            m_description = p_note.m_description;
        }

        public RecordNote( int p_startSample )
        {
            m_startSample = p_startSample;
            m_noteType = 0;
            m_description = "";
        }

        public RecordNote( int p_startSample, int p_noteType )
        {
            m_startSample = p_startSample;
            m_noteType = p_noteType;
            m_description = "";
        }

        public RecordNote( int p_startSample, string p_description )
        {
            m_startSample = p_startSample;
            m_noteType = 0;
            m_description = p_description;
        }

        public RecordNote( int p_startSample, int p_noteType, string p_description )
        {
            m_startSample = p_startSample;
            m_noteType = p_noteType;
            m_description = p_description;
        }

        public RecordNote( int p_startSample, int p_noteType, string p_description, float p_recordFrameRate, float p_scaleDuration, int p_thickSize, Mesh p_mesh, Material[] p_noteMaterials, out TimelineNote p_timelineNote )
        {
            m_startSample = p_startSample;
            m_noteType = p_noteType;
            m_description = p_description;

            p_timelineNote = GetTimelineNote( p_recordFrameRate, p_scaleDuration, p_thickSize, p_mesh, p_noteMaterials );
        }

        public RecordNote( int p_startSample, int p_noteType, string p_description, float p_recordFrameRate, float p_scaleDuration, int p_thickSize, Mesh p_mesh, Dictionary<NoteType, Material> p_noteMaterials, out TimelineNote p_timelineNote )
        {
            m_startSample = p_startSample;
            m_noteType = p_noteType;
            m_description = p_description;

            p_timelineNote = GetTimelineNote( p_recordFrameRate, p_scaleDuration, p_thickSize, p_mesh, p_noteMaterials );
        }

        public TimelineNote GetTimelineNote( float p_recordFrameRate, float p_scaleDuration, int p_thickSize, Mesh p_mesh, Material[] p_noteMaterials )
        {
            // The array is indexed by the raw type, so it needs one material per NoteType in
            // declaration order; a shorter array throws IndexOutOfRangeException.
            return new TimelineNote( GetTimeFromTimeline( startSample, p_recordFrameRate, p_scaleDuration, p_thickSize ), p_mesh, p_noteMaterials[ m_noteType ] );
        }
        
        public TimelineNote GetTimelineNote( float p_recordFrameRate, float p_scaleDuration, int p_thickSize, Mesh p_mesh, Dictionary<NoteType, Material> p_noteMaterials )
        {
            // Looks up by the cast enum value; a type missing from the dictionary throws
            // KeyNotFoundException.
            return new TimelineNote( GetTimeFromTimeline( startSample, p_recordFrameRate, p_scaleDuration, p_thickSize ), p_mesh, p_noteMaterials[ noteType ] );
        }
        
        private static float GetTimeFromTimeline( int p_sample, float p_frameRate, float p_timelineDuration, int p_thick )
        {
            // Sample to seconds, divided by the scale's duration to get a tick count, times the
            // tick width in pixels: sample 300 at 30 fps is 10 s, which over a 5 s scale is 2
            // ticks, and at 40 px a tick is 80.
            return ( ( p_sample / p_frameRate ) / p_timelineDuration ) * p_thick;
        }
        
        public override string ToString()
        {
            // Space-separated raw fields, e.g. "300 2 Check this", with the type as its number
            // rather than its name.
            return $"{m_startSample} {m_noteType} {m_description}";
        }
    }
}
