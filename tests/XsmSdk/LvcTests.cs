/*
 * Checks that LVC keeps the last value and a version number for each subscribed topic and answers
 * requests by topic. A PUB socket sends two-frame messages, topic then value, and a REQ socket
 * asks for a topic. Every socket shares one context, as ZeroMQ's inproc transport requires.
 */
using System;
using System.Text;
using xde.client;
using Xunit;

namespace Tests.XsmSdk
{
    public class LvcTests
    {
        [Fact]
        public void CachesTheLastValuePerTopicAndAnswersRequests()
        {
            var ctx = new ZMQ.Context();
            var pub = new ZMQ.Socket(ctx, ZMQ.Binding.SocketType.PUB);
            pub.Bind("inproc://lvc_test_pub");
            var lvc = new LVC();
            lvc.Init(ctx, "lvc_test", null, "inproc://lvc_test_rep");
            lvc.Connect("inproc://lvc_test_pub");
            lvc.Subscribe("pose");
            lvc.Subscribe("speed");
            var req = new ZMQ.Socket(ctx, ZMQ.Binding.SocketType.REQ);
            req.Connect("inproc://lvc_test_rep");

            // A reply is a bool frame; when it is true, an int version and then the value follow,
            // and the value is the last frame.
            Func<string, string> ask = topic =>
            {
                req.Send(topic);
                bool has = false;
                xde_types_zmq.xde_bool.recv(req, ref has);
                if (!has) return null;
                int version = 0;
                xde_types_zmq.xde_int.recv(req, ref version);
                var frame = ZMQ.Message.Init();
                frame.Recv(req);
                Assert.False(frame.More);
                return version + ":" + frame.DataAsString();
            };

            // A subscribed topic with no value is at version 0; an unknown topic is at -1.
            Assert.Equal(0, lvc.GetTopicVersion("pose"));
            Assert.Equal(-1, lvc.GetTopicVersion("other"));
            Assert.Null(ask("pose"));
            // a subscription reaches the publisher after a moment: publish until one arrives
            for (int i = 0; i < 200 && lvc.GetTopicVersion("pose") < 1; i++)
            {
                pub.Send("pose", ZMQ.Socket.SNDMORE);
                pub.Send("first");
                System.Threading.Thread.Sleep(10);
            }
            int v = lvc.GetTopicVersion("pose");
            pub.Send("pose", ZMQ.Socket.SNDMORE);
            pub.Send("second");
            pub.Send("speed", ZMQ.Socket.SNDMORE);
            pub.Send("3.5");
            for (int i = 0; i < 200 && lvc.GetTopicVersion("speed") < 1; i++) System.Threading.Thread.Sleep(10);

            // One more message on "pose" raises its version from v to v + 1.
            Assert.Equal((v + 1) + ":second", ask("pose"));
            Assert.Equal("1:3.5", ask("speed"));
            lvc.ClearTopic("pose");
            // Once cleared, the topic reads like an unknown one: version -1 and no value.
            Assert.Equal(-1, lvc.GetTopicVersion("pose"));
            Assert.Null(ask("pose"));

            lvc.Dispose();
            req.Dispose();
            pub.Dispose();
        }
    }
}
