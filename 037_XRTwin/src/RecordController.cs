using XRTwin;

/// <summary>
/// Holds the metadata kept with a record (replay) file: its duration, last modification time,
/// description, and the activities and notes edited on its timeline.
/// </summary>
public class RecordController
{
    public struct MetaDataRecord
    {
        public string duration;
        public string lastModifiedTime;
        public string description;
        public RecordActivityNotes recordActivityNotes;
    }
}
