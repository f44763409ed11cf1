/*
 * Exception signalling that some entities lack an ID.
 */
using System;

namespace XRTwin.Data
{
    public class EntityIdMissingException : Exception
    {
        /// <summary>
        /// Message is fixed; no custom text or inner exception.
        /// </summary>
        public EntityIdMissingException() : base("Missing ID on some entities.") { }
    }
}
