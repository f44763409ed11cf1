// Stand-in for the Unity engine: UnityException, the exception the engine's API throws.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
