/*
 * Holds one topic's cached state for the LVC worker: the latest frames in MM, a FrameBuffer queue
 * only when buffered, and a version that LVC increments on each arrival.
 */
using System;
using ZMQ;

namespace xde.client
{
    public class TopicStorage : IDisposable
    {
        public MultiMessage MM;

        public bool buffered;
        public FrameBuffer FB;
        public int version;

        public TopicStorage(bool addbuffer)
        {
            version = 0;
            this.MM = new MultiMessage();
            buffered = addbuffer;
            if (buffered)
            {
                FB = new FrameBuffer(10);
            }
        }

        public void Dispose()
        {
            this.MM.Dispose();
            if (FB != null)
            {
                FB.Dispose();
            }
        }

        public void Clear()
        {
            // Set to -1 so that the next arrival, which increments it, reports version 0.
            version = -1;
            this.MM.Reset();
            if (FB != null)
            {
                FB.Clear();
            }
        }
    }
}
