/*
 * Keeps copies of items in step between peers and hands each finished change to a handler chosen
 * by item type. Each item is keyed by three integers: id, author and type. The sending methods
 * turn an Item into a header call, one typed call per data value, and then a finish or delete
 * call. The bound RPC handlers rebuild the same key on the receiving side, find the item in
 * m_items, write the values into it and pass the item to the manager registered for its type.
 * Start takes the RPC API from the same GameObject, and the handlers are bound only once that API
 * reports ready.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XdeNetwork;

namespace Interact.RuntimeTools
{
    /// <summary>
    /// Mirrors items between peers over RPC. An item is announced with LS_SendItem, then its data
    /// values follow, then LS_FinishedItem tells the registered manager for its type to raise an
    /// event.
    /// </summary>
    public class MyModeManager : MonoBehaviour
    {
        // ===========================

        private XdeRPCApi m_rpcApi;
        /// <summary>
        /// Holds only items received from peers. SendItem adds them and the incoming delete removes
        /// them. A finish call leaves the entry in place.
        /// </summary>
        private Dictionary<HeaderItem, Item> m_items;
        /// <summary>
        /// One manager per item type. RegisterManager keeps the first manager given for a type.
        /// </summary>
        private Dictionary<int, ItemManager> m_managers;

        /// <summary>
        /// Collections exist before Start, so managers can register from other Awake or constructor
        /// code.
        /// </summary>
        void Awake()
        {
            if (m_items == null)
            {
                m_items = new Dictionary<HeaderItem, Item>();
            }
            if (m_managers == null)
            {
                m_managers = new Dictionary<int, ItemManager>();
            }
        }

        // ===========================

        void Start()
        {
            // XdeRPCApi must be on this same GameObject. Without it, WaitAndBind throws the first
            // time it reads Ready.
            m_rpcApi = GetComponent<XdeRPCApi>();
            StartCoroutine(WaitAndBind());
        }

        // ===========================

        IEnumerator WaitAndBind()
        {
            // Checks once per frame and has no timeout. Until the API is ready, nothing is bound.
            while (!m_rpcApi.Ready)
            {
                yield return null;
            }
            // BindModManager is async void, so the coroutine ends without waiting for the binds to
            // finish.
            BindModManager();
        }

        // ===========================

        async void BindModManager()
        {
            // Binds are awaited one at a time. Each set of generic arguments must match what the
            // sender passes to CallRPC. For example, LS_SendInt carries three ints, a label and an
            // int.
            await m_rpcApi.BindRPCAsync<int, int, int>("LS_SendItem", SendItem);
            await m_rpcApi.BindRPCAsync<int, int, int, string, int>("LS_SendInt", SendInt);
            await m_rpcApi.BindRPCAsync<int, int, int, string, float>("LS_SendFloat", SendFloat);
            await m_rpcApi.BindRPCAsync<int, int, int, string, string>("LS_SendString", SendString);
            await m_rpcApi.BindRPCAsync<int, int, int, string, Vector2>("LS_SendVector2", SendVector2);
            await m_rpcApi.BindRPCAsync<int, int, int, string, Vector3>("LS_SendVector3", SendVector3);
            // Both of these calls carry four ints. FinishedItem reads the last int as the action
            // code, and DeletedItem ignores it.
            await m_rpcApi.BindRPCAsync<int, int, int, int>("LS_FinishedItem", FinishedItem);
            await m_rpcApi.BindRPCAsync<int, int, int, int>("LS_DeletedItem", DeletedItem);
        }

        // ===========================

        internal void RegisterItem(Item p_item)
        {
            // Calls are ordered: the header first so receivers create the Item, then the data,
            // then the finish code 0, which means create.
            m_rpcApi.CallRPC("LS_SendItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type);
            // Each data entry goes out as its own typed call, sent between the header call and the
            // finish call.
            foreach (DataItem data in p_item)
            {
                SendGenData(p_item.Header, data);
            }
            m_rpcApi.CallRPC("LS_FinishedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 0);
        }

        // ===========================

        internal void UpdateItem(Item p_item, IEnumerable<string> p_attrs)
        {
            // Only entries whose label is in p_attrs are sent. An empty p_attrs sends nothing but
            // the finish code.
            foreach (DataItem data in p_item.DataSegment.Where(p_d => p_attrs.Contains(p_d.m_label)))
            {
                SendGenData(p_item.Header, data);
            }
            // Finish code 1 means update and only the named attributes are sent; code 2, finish,
            // is never sent from here.
            m_rpcApi.CallRPC("LS_FinishedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 1);
        }

        // ===========================

        internal void DeletedItem(Item p_item)
        {
            // The trailing 1 only fills the fourth int of the signature.
            m_rpcApi.CallRPC("LS_DeletedItem", false, p_item.Header.m_id, p_item.Header.m_author, p_item.Header.m_type, 1);
        }

        // ===========================

        public bool HasManager(int p_type)
        {
            return m_managers.ContainsKey(p_type);
        }

        // ===========================

        internal void RegisterManager(ItemManager p_manager, int p_type)
        {
            // Registering the same type again does nothing, so Dictionary.Add never throws here.
            if (!HasManager(p_type))
            {
                m_managers.Add(p_type, p_manager);
            }
        }

        // ===========================

        internal ItemManager GetManager(int p_type)
        {
            // Returns null for a type that has no registered manager.
            if (m_managers.ContainsKey(p_type))
            {
                return m_managers[p_type];
            }
            return null;
        }

        // ===========================

        [XdeRPC]
        public void FinishedItem(int p_id, int p_author, int p_type, int p_wichone)
        {
            // The key is rebuilt from the call arguments, so this finds the Item that an earlier
            // SendItem created. Codes other than 0, 1 and 2 do nothing.
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            ItemManager l_manager = GetManager(p_type);

            // Code 0 comes from RegisterItem, so a remote create reaches ActiveCreateItem. For
            // example, the call (5, 2, 1, 0) creates item 5 by author 2 with the manager for type
            // 1.
            if (p_wichone == 0)
            {
                l_manager.ActiveCreateItem(l_item);
            }
            else if (p_wichone == 1)
            {
                l_manager.ActiveUpdateItem(l_item);
            }
            else if (p_wichone == 2)
            {
                l_manager.ActiveFinishItem(l_item);
            }
        }

        [XdeRPC]
        public void DeletedItem(int p_id, int p_author, int p_type, int p_wichone)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            ItemManager l_manager = GetManager(p_type);

            // A delete for an unknown key returns before any manager is asked. The entry is
            // removed before the manager is told, and it is removed even if no manager is
            // registered.
            if (l_item == null)
            {
                return;
            }
            m_items.Remove(l_header);
            if (l_manager != null)
            {
                l_manager.ActiveDeleteItem(l_item);
            }
        }

        // ===========================

        internal void SendGenData(HeaderItem p_item, DataItem p_datas)
        {
            // Chooses the call from the exact runtime type of the stored value, so a null value
            // throws here. A value of any other type, such as a double, is only logged and
            // skipped, and the caller still sends its finish code.
            System.Type l_type = p_datas.m_obj.GetType();
            if (l_type == typeof(int))
            {
                // The label goes with each value so the receiver's SetData can store it under the
                // same name.
                m_rpcApi.CallRPC("LS_SendInt", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (int) p_datas.m_obj);
            }
            else if (l_type == typeof(float))
            {
                m_rpcApi.CallRPC("LS_SendFloat", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (float)p_datas.m_obj);
            }
            else if (l_type == typeof(string))
            {
                m_rpcApi.CallRPC("LS_SendString", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (string)p_datas.m_obj);
            }
            else if (l_type == typeof(Vector2))
            {
                m_rpcApi.CallRPC("LS_SendVector2", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (Vector2)p_datas.m_obj);
            }
            else if (l_type == typeof(Vector3))
            {
                m_rpcApi.CallRPC("LS_SendVector3", true, p_item.m_id, p_item.m_author, p_item.m_type, p_datas.m_label, (Vector3)p_datas.m_obj);
            }
            else
            {
                Debug.LogError("Can't serialize data type : " + l_type);
            }
        }

        // ===========================

        [XdeRPC]
        public void SendItem(int p_id, int p_author, int p_type)
        {
            // Dictionary.Add throws if the same header arrives twice, so this depends on
            // HeaderItem equality.
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            // The new Item starts empty. Any data call that arrives before this one is dropped,
            // because FindItem returns null for it.
            m_items.Add(l_header, new Item(l_header));
        }

        // ===========================

        [XdeRPC]
        public void SendData(int p_id, int p_author, int p_type, string p_label, object p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            if (l_item != null)
            {
                l_item.SetData(p_label, p_obj);
            }
        }

        // ===========================

        [XdeRPC]
        public void SendInt(int p_id, int p_author, int p_type, string p_label, int p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            // Values for a key that has not been announced, or has already been deleted, are
            // silently discarded.
            Item l_item = FindItem(l_header);
            if (l_item != null)
            {
                l_item.SetData(p_label, p_obj);
            }
        }

        // ===========================

        [XdeRPC]
        public void SendFloat(int p_id, int p_author, int p_type, string p_label, float p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            if (l_item != null)
            {
                l_item.SetData(p_label, p_obj);
            }
        }

        // ===========================

        [XdeRPC]
        public void SendString(int p_id, int p_author, int p_type, string p_label, string p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            if (l_item != null)
            {
                l_item.SetData(p_label, p_obj);
            }
        }

        // ===========================

        [XdeRPC]
        public void SendVector2(int p_id, int p_author, int p_type, string p_label, Vector2 p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            if (l_item != null)
            {
                l_item.SetData(p_label, p_obj);
            }
        }

        // ===========================

        [XdeRPC]
        public void SendVector3(int p_id, int p_author, int p_type, string p_label, Vector3 p_obj)
        {
            HeaderItem l_header = CreateHeader(p_id, p_author, p_type);
            Item l_item = FindItem(l_header);
            if (l_item != null)
            {
                l_item.SetData(p_label, p_obj);
            }
        }

        // ===========================

        internal HeaderItem CreateHeader(int p_id, int p_author, int p_type)
        {
            // The sending and receiving sides both build keys from the same three ints in the same
            // order: id, author, type.
            return new HeaderItem { m_id = p_id, m_author = p_author, m_type = p_type };
        }

        // ===========================

        internal Item FindItem(HeaderItem p_header)
        {
            Item l_item;
            // TryGetValue sets l_item to null when the key is missing, so callers get null for
            // unknown headers.
            m_items.TryGetValue(p_header, out l_item);
            return l_item;
        }

        // ===========================
    }
}
