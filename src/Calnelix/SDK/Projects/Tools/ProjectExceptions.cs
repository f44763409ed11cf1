/*
 * Declares an abstract base for project errors that carries a message, plus one concrete subclass
 * with a fixed message.
 */
using System;

namespace Calnelix.SDK.Projects.Tools
{
    public abstract class ProjectException : Exception
    {
        public ProjectException(string message)
            : base(message)
        {
        }
    }

    public class ProjectAttributeException : ProjectException
    {
        public ProjectAttributeException() : base("Missing attribute path") { }
    }
}
