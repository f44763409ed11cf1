/*
 * Keeps labelled data records and broadcasts changes to them. An Item pairs a header with an
 * ordered list of label/value pairs, each looked up by exact label. ItemManager owns the list of
 * items. CreateItem, FetchItem and DeleteItem change that list, pass the change to the mode
 * manager when one is set, and then raise the matching event. The Active* methods raise the same
 * events without touching the list or the mode manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Interact.RuntimeTools
{
    /// <summary>
    /// One label/value pair. The value is stored as object, so readers cast it back to the type
    /// that was set.
    /// </summary>
    internal class DataItem
    {
        public string m_label;
        public object m_obj;
    }

    internal class Item : IEnumerable<DataItem>
    {
        public HeaderItem Header { get; protected set; }
        public List<DataItem> DataSegment { get; protected set; }

        public Item(int p_id, int p_author, int p_type )
        {
            Header = new HeaderItem { m_id = p_id, m_author = p_author, m_type = p_type  };
            DataSegment = new List<DataItem>();
        }

        public Item(HeaderItem p_header)
        {
            Header = p_header;
            DataSegment = new List<DataItem>();
        }

        /// <summary>
        /// Updates or inserts by label. An existing entry keeps its position and gets the new
        /// value; otherwise a new entry is appended. SetData("pos0", a) followed by SetData("pos0",
        /// b) leaves one entry holding b.
        /// </summary>
        public void SetData(string p_label, object p_obj)
        {
            DataItem l_data = DataSegment.FirstOrDefault(p_d => p_d.m_label.Equals(p_label));
            if (l_data == null)
            {
                l_data = new DataItem();
                DataSegment.Add(l_data);
            }
            l_data.m_label = p_label;
            l_data.m_obj = p_obj;
        }

        /// <summary>
        /// Returns false and changes nothing when no entry has the label. Only the first match is
        /// removed.
        /// </summary>
        public bool RemoveData(string p_label)
        {
            DataItem l_data = DataSegment.FirstOrDefault(p_d => p_d.m_label.Equals(p_label));
            if (l_data != null)
            {
                DataSegment.Remove(l_data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges values from p_item by label. Labels already present here are overwritten. Labels
        /// missing here are appended only when p_force is true and are ignored otherwise. If p_item
        /// repeats a label, its later value wins.
        /// </summary>
        public void Copy(Item p_item, bool p_force = false)
        {
            foreach(DataItem i_data in p_item)
            {
                DataItem l_myData = DataSegment.FirstOrDefault( p_d => p_d.m_label.Equals( i_data.m_label ) );
                if (l_myData == null)
                {
                    if (p_force)
                    {
                        l_myData = new DataItem { m_label = i_data.m_label, m_obj = i_data.m_obj };
                        DataSegment.Add(l_myData);
                    }
                }
                else
                {
                    l_myData.m_obj = i_data.m_obj;
                }
            }
        }

        public IEnumerator<DataItem> GetEnumerator()
        {
            return DataSegment.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public DataItem FindData(string p_label)
        {
            return DataSegment.FirstOrDefault(d => d.m_label.Equals(p_label));
        }
    }

    /// <summary>
    /// The mode manager is optional. With the parameterless constructor, every call that would
    /// notify it is skipped.
    /// </summary>
    internal class ItemManager
    {
        public MyModeManager ModeManager { get; protected set; }
        protected List<Item> m_items;

        public ItemManager()
        {
            ModeManager = null;
            m_items = new List<Item>();
        }

        public ItemManager(MyModeManager p_modeManager)
        {
            ModeManager = p_modeManager;
            m_items = new List<Item>();
        }

        public class ItemEvent : EventArgs
        {
            public Item Item { get; }

            public ItemEvent(Item p_item)
            {
                this.Item = p_item;
            }
        }

        public delegate void ItemEventHandler(object p_sender, ItemEvent p_args);

        public event ItemEventHandler ItemCreated;
        public event ItemEventHandler ItemUpdated;
        public event ItemEventHandler ItemFinished;
        public event ItemEventHandler ItemDeleted;

        // ===========================

        public virtual void CreateItem(Item p_item)
        {
            if (ModeManager != null)
            {
                ModeManager.RegisterItem(p_item);
            }
            m_items.Add(p_item);
            
            ItemCreated?.Invoke(this, new ItemEvent(p_item));
        }

        /// <summary>
        /// Raises ItemCreated only. The list and the mode manager are left unchanged.
        /// </summary>
        public virtual void ActiveCreateItem(Item p_item)
        {
            ItemCreated?.Invoke(this, new ItemEvent(p_item));
        }

        public virtual void ActiveUpdateItem(Item p_item)
        {
            ItemUpdated?.Invoke(this, new ItemEvent(p_item));
        }
        
        public virtual void ActiveFinishItem(Item p_item)
        {
            ItemFinished?.Invoke(this, new ItemEvent(p_item));
        }

        public virtual void ActiveDeleteItem(Item p_item)
        {
            ItemDeleted?.Invoke(this, new ItemEvent(p_item));
        }

        /// <summary>
        /// Finds the stored item whose header equals p_item's header and merges p_item's data into
        /// it with p_force set, so new labels are added. The mode manager then receives the
        /// incoming item plus the label names of the merged stored item. ItemUpdated carries the
        /// incoming item, not the stored one. The stored item is returned; when nothing matches,
        /// the method returns null and raises no event.
        /// </summary>
        public virtual Item FetchItem(Item p_item)
        {
            Item l_finded = m_items.FirstOrDefault(p_i => p_i.Header.Equals(p_item.Header));
            if (l_finded != null)
            {
                l_finded.Copy(p_item, p_force: true);
                List<string> l_datasName = new List<string>();
                foreach(DataItem data in l_finded.DataSegment)
                {
                    l_datasName.Add(data.m_label);
                }
                if (ModeManager != null)
                {
                    ModeManager.UpdateItem(p_item, l_datasName);
                }
                ItemUpdated?.Invoke(this, new ItemEvent(p_item));
                return l_finded;
            }
            return null;
        }

        public virtual void FinishItem(Item p_item)
        {
        }

        /// <summary>
        /// Null items and items not in the list are ignored without any notification. The event
        /// fires only after a successful removal.
        /// </summary>
        public virtual void DeleteItem(Item p_item)
        {
            if (p_item != null)
            {
                if (m_items.Remove(p_item))
                {
                    if (ModeManager != null)
                    {
                        ModeManager.DeletedItem(p_item);
                    }
                    ItemDeleted?.Invoke(this, new ItemEvent(p_item));
                }  
            }
        }

        public virtual void DeleteAllItems()
        {
            if (m_items == null) { return; }
            // Walks backwards because DeleteItem removes from this same list. With three items it
            // deletes index 2, then 1, then 0, without skipping any.
            for (int i_item = m_items.Count - 1; i_item >= 0; i_item--)
            {
                DeleteItem(m_items[i_item]);
            }
        }
    }
}
