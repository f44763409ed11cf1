using UnityEngine;
using XdeNetwork;

namespace Interact.RuntimeTools
{
    /// <summary>
    /// Represents the painter
    /// </summary>
    public class Painter
    {
        private readonly ItemManager m_itemManager;
        private readonly PaintingService m_paintingService;

        /// <summary>
        /// Gets the current painting state
        /// </summary>
        public bool IsPainting { get; private set; }

        // *********************************************************************************

        /// <summary>
        /// Creates a new painter
        /// </summary>
        /// <param name="p_modeManager">The mode manager used to create new lines items</param>
        /// <param name="p_paintingService">The service used to create lines. This service must be created prior this class, as a child component of this gameobject</param>
        public Painter(MyModeManager p_modeManager, PaintingService p_paintingService)
        {
            this.IsPainting = false;
            this.m_paintingService = p_paintingService;
            this.m_itemManager = new ItemManager(p_modeManager);
            // Registers lines as item type 1; ModeManager must be non-null here or this throws. A
            // second Painter does not replace the first manager.
            this.m_itemManager.ModeManager.RegisterManager(this.m_itemManager, 1);
            this.m_itemManager.ItemCreated += this.OnLineCreated;
            this.m_itemManager.ItemUpdated += this.OnLineUpdated;
            this.m_itemManager.ItemDeleted += this.OnLineDeleted;
            this.m_itemManager.ItemFinished += this.OnLineFinished;
        }

        /// <summary>
        /// Called when the user click down
        /// </summary>
        /// <param name="p_startingPoint">The starting point of the line</param>
        public void CreateLine(Vector3 p_startingPoint)
        {
            this.IsPainting = true;

            // The server side to be created
            this.m_paintingService.CreateLine(p_startingPoint);

            // Send data to client so it can create the line
            var l_item = this.GenerateItem(this.m_paintingService.LineNumber);
            l_item.SetData("pos0", this.m_paintingService.GetLinePoint(0));
            this.m_itemManager.CreateItem(l_item);
        }

        /// <summary>
        /// Called when the user drag the mouse / When the position change
        /// </summary>
        /// <param name="p_point">The new point to add to the line</param>
        public void AddToLine(Vector3 p_point)
        {
            try
            {
                // Add points to the line and checks if we can send them to the clients
                var l_pointAdded = this.m_paintingService.TryAddPoint(p_point);
                // Points are batched: every 10th point sends the last 10. For example, size 20
                // sends indices 10..19 as pos10..pos19.
                if (l_pointAdded && this.m_paintingService.LineSize % 10 == 0) // Send only the most recent changes
                {
                    int i = 0;

                    var l_item = this.GenerateItem(this.m_paintingService.LineNumber);

                    for(; i < 10; ++i)
                    {
                        var l_pointIndex = this.m_paintingService.LineSize - 10 + i;

                        var point = this.m_paintingService.GetLinePoint(l_pointIndex);
                        l_item.SetData("pos" + l_pointIndex, point);
                    }

                    this.m_itemManager.FetchItem(l_item);
                }
            }
            catch (System.Exception)
            {
                EndLine();
            }
        }

        /// <summary>
        /// Called when the user click up
        /// </summary>
        public void EndLine()
        {
            // FinishItem in ItemManager is empty, so nothing is sent here and peers get no finish
            // code from this path.
            var l_remaining = this.m_paintingService.LineSize % 10;
            if (l_remaining > 0)
            {
                var l_rest = this.GenerateItem(this.m_paintingService.LineNumber);
                for (int i = this.m_paintingService.LineSize - l_remaining; i < this.m_paintingService.LineSize; ++i)
                {
                    l_rest.SetData("pos" + i, this.m_paintingService.GetLinePoint(i));
                }
                this.m_itemManager.FetchItem(l_rest);
            }

            var item = this.GenerateItem(this.m_paintingService.LineNumber);
            this.m_itemManager.FinishItem(item);

            this.m_paintingService.EndLine();
            this.IsPainting = false;
        }

        /// <summary>
        /// Deletes all paintings on the network
        /// </summary>
        public void CleanAllPaintings()
        {
            this.m_itemManager.DeleteAllItems();
            this.m_paintingService.DeleteAllLines();
        }

        /// <summary>
        /// Utility method that creates a new item for the lines to send on the network
        /// </summary>
        /// <param name="p_id">The id of the item (should be the line's id)</param>
        /// <returns>A new item</returns>
        private Item GenerateItem(int p_id)
        {
            int l_author = -1;
            var l_clientSettings = ClientSettings.getClientSettings();
            // The author is the last character of the client id; a non-digit leaves -1. Ids that
            // differ only before that digit collide.
            int.TryParse(l_clientSettings.desc.id.ToCharArray()[l_clientSettings.desc.id.Length - 1].ToString(), out l_author);

            // The id comes from LineNumber, not p_id; both callers pass the same value.
            return new Item(this.m_paintingService.LineNumber, l_author, 1);
        }

        /// <summary>
        /// Event handler for line created items
        /// </summary>
        /// <param name="p_sender">Not used</param>
        /// <param name="p_args">Contains the new item</param>
        private void OnLineCreated(object p_sender, ItemManager.ItemEvent p_args)
        {
            var l_clientSettings = ClientSettings.getClientSettings();
            // int.Parse throws if the id does not end in a digit. Lines from this client are
            // skipped because they are already drawn locally.
            var l_id = int.Parse(l_clientSettings.desc.id.ToCharArray()[l_clientSettings.desc.id.Length - 1].ToString());
            if (p_args.Item.Header.m_author != l_id)
            {
                // Assumes the first data entry is a Vector3 start point, as CreateLine sends with
                // pos0.
                this.m_paintingService.CreateLine((Vector3)p_args.Item.DataSegment[0].m_obj);
            }
        }

        /// <summary>
        /// Event handler for line updated items
        /// </summary>
        /// <param name="p_sender">Not used</param>
        /// <param name="p_args">Contains the new item</param>
        private void OnLineUpdated(object p_sender, ItemManager.ItemEvent p_args)
        {
            var l_clientSettings = ClientSettings.getClientSettings();
            var l_id = int.Parse(l_clientSettings.desc.id.ToCharArray()[l_clientSettings.desc.id.Length - 1].ToString());
            if (p_args.Item.Header.m_author != l_id)
            {
                // Every data entry is cast to Vector3, in list order.
                Vector3[] l_newPoints = new Vector3[p_args.Item.DataSegment.Count];
                for (int i = 0; i < p_args.Item.DataSegment.Count; i++)
                {
                    l_newPoints[i] = (Vector3)p_args.Item.DataSegment[i].m_obj;
                }
                this.m_paintingService.UpdatePoints(l_newPoints);
            }
        }

        /// <summary>
        /// Event handler for finished line items
        /// </summary>
        /// <param name="p_sender">Not used</param>
        /// <param name="p_args">Contains the new item</param>
        private void OnLineFinished(object p_sender, ItemManager.ItemEvent p_args)
        {
            var l_clientSettings = ClientSettings.getClientSettings();
            var l_id = int.Parse(l_clientSettings.desc.id.ToCharArray()[l_clientSettings.desc.id.Length - 1].ToString());
            // While this user paints, the service's current line is theirs and stays open.
            if (p_args.Item.Header.m_author != l_id && !this.IsPainting)
            {
                this.m_paintingService.EndLine();
                this.IsPainting = false;
            }
        }

        /// <summary>
        /// Event handler for deleted line items
        /// </summary>
        /// <param name="p_sender">Not used</param>
        /// <param name="p_args">Contains the new item</param>
        private void OnLineDeleted(object p_sender, ItemManager.ItemEvent p_args)
        {
            // Not used
        }
    }
}
