using System;

namespace Calnelix.Serialization
{
    /// <summary>
    /// Exception occurring while loading / de-serializing a DIF file. Usually contains details of internal error.
    /// </summary>
    public class SerilalisationException : Exception
    {
        /// Constructor
        public SerilalisationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Exception if a mesh requires more then 65000 vertices
    /// </summary>
    public class MaxVertexSerilalisationException : Exception
    {
        /// <summary>
        /// Exception if a mesh requires more then 65000 vertices
        /// </summary>
        public MaxVertexSerilalisationException() : base("Max 65000 vertex reached") { }
    }

}
