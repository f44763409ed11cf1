/*
 * Checks the WAMP client against an in-process router. Each client only advances when its Update
 * is called, so every await or wait is passed a pump action that updates the clients involved. The
 * tests cover authentication by ticket and by challenge signature, publish and subscribe, register
 * and call, the errors a caller gets back, and the hello and goodbye rules. A final test checks
 * the signature helpers directly.
 */
using System;
using System.Collections.Generic;
using almedor.wamp;
using Xunit;

namespace Tests.XsmSdk
{
    public class WampClientTests
    {
        /// <summary>
        /// Joins a client to a router that may have no ticket, so authid defaults to empty and
        /// methods to null. The client is returned only after its hello has completed.
        /// </summary>
        static Client Join(InProcessRouter router, string name, string authid = "", List<string> methods = null)
        {
            var client = new Client(name, router.Connect());
            Pump.Await(client.Hello("xsm", authid, methods), () => client.Update());
            return client;
        }

        [Fact]
        public void SessionsAuthenticateSubscribePublishRegisterAndCall()
        {
            var router = new InProcessRouter { Ticket = "s3cret" };
            var methods = new List<string> { "ticket", "wampcra" };
            var a = new Client("a", router.Connect()) { Ticket = "s3cret" };
            var b = new Client("b", router.Connect()) { Ticket = "s3cret" };
            Action pump = () => { a.Update(); b.Update(); };
            // Both hellos are awaited with a pump that updates a and b, because each session
            // advances only through Update.
            Id ida = Pump.Await(a.Hello("xsm", "user", methods), pump);
            Pump.Await(b.Hello("xsm", "user", methods), pump);
            Assert.Equal(SessionState.ESTABLISHED, a.State);
            Assert.NotEqual(0ul, ida.Value);

            var got = new List<string>();
            // The handler joins its two arguments, so publishing "x" and 7 records "x7".
            Pump.Await(b.subscriber.Subscribe<string, int>("demo.topic", (s, i) => got.Add(s + i)), pump);
            a.publisher.Publish("demo.topic", "x", 7);
            Pump.Until(() => got.Count == 1, pump);
            Assert.Equal("x7", got[0]);

            Pump.Await(b.callee.Register<double, double, double>("demo.mul", (x, y) => x * y), pump);
            // The callee multiplies its two arguments, so 2.5 and 3.0 give 7.5.
            Assert.Equal(7.5, Pump.Await(a.caller.CallRPC<double, double, double>("demo.mul", 2.5, 3.0), pump));
        }

        [Fact]
        public void TicketAuthenticationAndRefusedTicket()
        {
            var router = new InProcessRouter { Ticket = "s3cret", AuthMethod = "ticket" };
            var ok = new Client("ok", router.Connect()) { Ticket = "s3cret" };
            Pump.Await(ok.Hello("xsm", "user", new List<string> { "ticket" }), () => ok.Update());
            Assert.Equal(SessionState.ESTABLISHED, ok.State);

            var bad = new Client("bad", router.Connect()) { Ticket = "wrong" };
            var hello = bad.Hello("xsm", "user", new List<string> { "ticket" });
            // Waits for completion rather than success, so the fault stays on the task for the
            // checks below.
            Pump.Until(() => hello.IsCompleted, () => bad.Update());
            Assert.True(hello.IsFaulted);
            // A faulted task's Exception is an AggregateException, so the router's error text is
            // read from its InnerException.
            Assert.Contains("wamp.error.not_authorized", hello.Exception.InnerException.Message);
            Assert.Equal(SessionState.CNX_FAILED, bad.State);
        }

        [Fact]
        public void CallErrorsReachTheCaller()
        {
            var router = new InProcessRouter();
            var a = Join(router, "a");
            var b = Join(router, "b");
            Action pump = () => { a.Update(); b.Update(); };

            var missing = a.caller.CallRPC<int>("demo.none");
            Pump.Until(() => missing.IsCompleted, pump);
            // A call to a name nobody registered fails with the router's error, followed by the
            // procedure name in quotes.
            Assert.Equal("wamp.error.no_such_procedure : 'demo.none'", missing.Exception.InnerException.Message);

            Pump.Await(b.callee.Register<int, int>("demo.fail", x => { throw new InvalidOperationException("bad " + x); }), pump);
            var failing = a.caller.CallRPC<int, int>("demo.fail", 3);
            Pump.Until(() => failing.IsCompleted, pump);
            // The callee's exception message comes back to the caller unchanged, here "bad "
            // followed by the argument 3.
            Assert.Equal("bad 3", failing.Exception.InnerException.Message);

            var again = b.callee.Register<int, int>("demo.fail", x => x);
            Pump.Until(() => again.IsCompleted, pump);
            // A second registration of a name already held fails, even when it comes from the same
            // callee.
            Assert.Equal("wamp.error.procedure_already_exists", again.Exception.InnerException.Message);

            // a result of another type than the caller's faults the call, and the session goes on
            Pump.Await(b.callee.Register<string, string>("demo.echo", x => x), pump);
            var wrong = a.caller.CallRPC<int, string>("demo.echo", "abc");
            Pump.Until(() => wrong.IsCompleted, pump);
            Assert.True(wrong.IsFaulted);
            Assert.Equal("abc", Pump.Await(a.caller.CallRPC<string, string>("demo.echo", "abc"), pump));
        }

        [Fact]
        public void SessionRulesOfHelloAndGoodbye()
        {
            var router = new InProcessRouter();
            var a = Join(router, "a");
            // Hello on an established session throws rather than opening a second session.
            Assert.Throws<Exception>(() => { a.Hello("xsm", "", null).GetAwaiter().GetResult(); });
            a.Goodbye("wamp.close.normal");
            Pump.Until(() => a.State == SessionState.CLOSED, () => a.Update());
            Assert.Equal(0ul, a.SessionId.Value);
            // Goodbye after the session has closed throws.
            Assert.Throws<Exception>(() => a.Goodbye("again"));
        }

        [Fact]
        public void SignaturesAreHmacSha256InBase64()
        {
            Assert.Equal("97yD9DBThCSxMpjmqm+xQ+9NWaFJRhdZl0edvC0aPNg=",
                ClientSession.WAMPCRASignature("The quick brown fox jumps over the lazy dog", "key"));
            // The cast applies to TotalSeconds before the integer division by 30, so 95 seconds
            // after the epoch gives window 3.
            int epoch = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds / 30;
            string now = ClientSession.TimeBasedSignature("key");
            Assert.True(now == ClientSession.WAMPCRASignature(epoch + "", "key") || now == ClientSession.WAMPCRASignature(epoch + 1 + "", "key"));
        }
    }
}
