/*
 * Unity asset that keeps named entries in a dictionary and serializes them through two parallel
 * lists, because Unity does not serialize Dictionary. Before serialization the keys and values are
 * copied into m_names and m_entries in matching order. After deserialization the lists are zipped
 * back into m_contents and then emptied. The values alone can also be exported as JSON through
 * SerializedLibrary.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.Utility.Data
{
    public abstract class Library<T> : ScriptableObject, ISerializationCallbackReceiver where T: class
    {
        public event System.Action LibraryChanged;

        protected Dictionary<string, T> m_contents;

        [SerializeField]
        protected List<string> m_names;
        [SerializeField]
        protected List<T> m_entries;

        public IEnumerable<string> Entries => m_contents.Keys;

        protected Library()
        {
            m_contents = new Dictionary<string, T>();
            m_names = new List<string>();
            m_entries = new List<T>();
        }

        public void OnBeforeSerialize()
        {
            m_names.Clear();
            m_entries.Clear();

            m_names.AddRange(m_contents.Keys);

            foreach (var key in m_names)
            {
                // Values are added in key order, so m_names[i] and m_entries[i] stay paired.
                var l_each = m_contents[key];
                m_entries.Add(l_each);
            }
        }

        public void OnAfterDeserialize()
        {
            m_contents.Clear();
            var l_numFacials = m_names.Count;

            for (var i = 0; i < l_numFacials; i++)
            {
                // A duplicate name, or m_entries shorter than m_names, throws here.
                m_contents.Add(m_names[i], m_entries[i]);
            }
            // The lists hold data only during serialization; between callbacks m_contents is the
            // live store.
            m_names.Clear();
            m_entries.Clear();
        }

        public T GetEntry(string p_tag)
        {
            return !m_contents.ContainsKey(p_tag) ? default(T) : m_contents[p_tag];
        }

        /// <summary>
        /// On a duplicate tag the existing entry is kept and false is returned. Neither this nor
        /// the other mutators raise LibraryChanged; OnLibraryChanged has to be called for that.
        /// </summary>
        public bool AddEntry(string p_tag, T p_entry)
        {
            if (m_contents.ContainsKey(p_tag))
            {
                return false;
            }

            m_contents.Add(p_tag, p_entry);
            return true;
        }

        public bool RemoveEntry(string p_tag)
        {
            return m_contents.Remove(p_tag);
        }

        public void Clear()
        {
            m_contents.Clear();
        }

        public void OnLibraryChanged()
        {
            LibraryChanged?.Invoke();
        }

        /// <summary>
        /// Creates the instance through ScriptableObject.CreateInstance and gives it new empty
        /// collections.
        /// </summary>
        public static TC CreateDefault<TC>() where TC: Library<T>
        {
            var l_singleton = CreateInstance<TC>();
            l_singleton.m_contents = new Dictionary<string, T>();
            l_singleton.m_names = new List<string>();
            l_singleton.m_entries = new List<T>();

            return l_singleton;
        }

	    /// <summary>
	    /// Only the values are written, as {"contents":[...]}, so the tags do not appear in the
	    /// JSON.
	    /// </summary>
	    public string GetSerializedContent()
	    {
		    var l_serialized = new SerializedLibrary<T>();
			m_contents.Values.ForEach(p_content => {l_serialized.contents.Add(p_content); });
		    return JsonUtility.ToJson(l_serialized);
	    }

        public void Serialize(string p_path)
        {
            File.WriteAllText(p_path, GetSerializedContent());
        }
    }
}
