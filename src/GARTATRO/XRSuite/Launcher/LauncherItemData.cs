/*
 * Holds a project's descriptive text and its three dates; it can be copied shallowly and is
 * ordered by opening date.
 */
using System;

namespace GARTATRO.XRSuite.Launcher
{
    /// <summary>What the launcher grid shows of a project.</summary>
    public class LauncherItemData : IComparable
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public string Tags { get; set; }
        public string PreviewImagePath { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifyDate { get; set; }
        public DateTime OpeningDate { get; set; }

        public LauncherItemData()
        {
        }

        /// <summary>
        /// A new project's modify and opening dates both start at its creation date.
        /// </summary>
        public LauncherItemData(string p_name, string p_author, string p_description, string p_tags, DateTime p_creationDate)
        {
            Name = p_name;
            Author = p_author;
            Description = p_description;
            Tags = p_tags;
            CreationDate = p_creationDate;
            ModifyDate = p_creationDate;
            OpeningDate = p_creationDate;
        }

        /// <summary>A copy to edit without touching this one.</summary>
        public LauncherItemData Clone()
        {
            // A memberwise copy; all members are strings or DateTime values, so changing the
            // copy's properties leaves this one as it was.
            return (LauncherItemData)MemberwiseClone();
        }

        /// <summary>The project opened last comes first.</summary>
        public int CompareTo(object p_other)
        {
            // Compares OpeningDate in ascending order, so an earlier opening gives a negative
            // result; any other object, null included, gives 1.
            return p_other is LauncherItemData other ? OpeningDate.CompareTo(other.OpeningDate) : 1;
        }
    }
}
