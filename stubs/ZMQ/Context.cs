// Stand-in for the ZMQ binding (namespace ZMQ): the context, socket types, flags and errors.
// NetMQ keeps one process-wide context, so a Context here is only the token the callers pass on.
using System;

namespace ZMQ
{
    public class Context : IDisposable
    {
        public Context() { }
        /// <summary>Wraps a native context pointer in the binding; NetMQ needs none.</summary>
        public Context(IntPtr native) { }
        public void Dispose() { }
    }

    namespace Binding
    {
        public enum SocketType { PAIR, PUB, SUB, REQ, REP, DEALER, ROUTER, PULL, PUSH }
    }

    public static class Constants
    {
        public const int SNDMORE = 2;
    }

    public class ZMQException : Exception
    {
        public ZMQException(string message) : base(message) { }
    }

    public class ZMQTimeoutException : ZMQException
    {
        public ZMQTimeoutException() : base("receive timed out") { }
    }
}
