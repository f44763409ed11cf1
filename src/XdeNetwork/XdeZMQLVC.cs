using UnityEngine;
using Zenject;

namespace XdeNetwork
{
    public class XdeZMQLVC : IInitializable, System.IDisposable
    {

        [Inject] private XdeZMQContext m_context;

        xde.client.LVC m_lvc;
        public xde.client.LVC lvc { get { return m_lvc; } }

        ZMQ.Socket m_output;
        public ZMQ.Socket output { get { return m_output; } }

        public void Initialize()
        {

            // With no ZMQ context, m_output stays null and every read returns false or an empty
            // message.
            if (m_context.ctx == null) return;

            string addr = "inproc://unityLVC";
            m_lvc = new xde.client.LVC();
            m_lvc.Init(m_context.ctx, "unityLVC", null, addr);
            m_output = new ZMQ.Socket(m_context.ctx, ZMQ.Binding.SocketType.REQ);
            m_output.Connect(addr);

        }

        public void Dispose()
        {
            if (m_lvc != null)
            {
                m_lvc.Dispose();
            }
            if (m_output != null)
            {
                m_output.Dispose();
            }
        }

        /// <summary>
        /// Returns true only for a version newer than the caller's and updates it; e.g. version 3
        /// and ver 5 sets version to 5 and returns true, and the caller must then read the frames.
        /// </summary>
        public bool startRead(string topic, ref int version)
        {
            if (m_output == null) return false;
            output.Send(topic);

            bool has_data = false;

            xde_types_zmq.xde_bool.recv(output, ref has_data);

            if (has_data)
            {

                int ver = 0;
                xde_types_zmq.xde_int.recv(output, ref ver);

                if (ver > version)
                {
                    version = ver;
                    return true;
                }
                else
                {
                    // Stale data frames are drained here so the next request on this REQ does
                    // not receive them.
                    bool continue_flush = true;
                    while (continue_flush)
                    {
                        ZMQ.Message msg = ZMQ.Message.Init();
                        msg.Recv(output);
                        continue_flush = msg.More;
                        msg.Dispose();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Ignores the version; when it returns true, the caller must read every data frame before
        /// the next request.
        /// </summary>
        public bool startRead(string topic)
        {
            if (m_output == null) return false;
            output.Send(topic);
            bool has_data = false;

            xde_types_zmq.xde_bool.recv(output, ref has_data);

            if (has_data)
            {
                int ver = 0;
                xde_types_zmq.xde_int.recv(output, ref ver);
            }

            return has_data;
        }



        /// <summary>
        /// Receives one frame, or returns an empty message when there is no socket; the caller
        /// disposes it and checks More for further frames.
        /// </summary>
        public ZMQ.Message read()
        {

            ZMQ.Message msg = ZMQ.Message.Init();
            if (output != null)
            {
                msg.Recv(output);
            }
            return msg;

        }

    }

}
