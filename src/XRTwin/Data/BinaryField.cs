using System;

namespace XRTwin.Data
{
    /// <summary>
    /// Defines the ID of a field contained in a behaviours component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class BinaryField : Attribute
    {
        #region Private data

        /// <summary>
        /// The id names the field inside a behaviour's binary data; it is fixed when the attribute
        /// is applied, one per field.
        /// </summary>
        private readonly int m_id;

        #endregion

        /// <summary>
        /// The id of field.
        /// </summary>
        public int Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Creates a new instance of the binary field.
        /// </summary>
        /// <param name="p_id">The id of the field.</param>
        public BinaryField(int p_id)
        {
            m_id = p_id;
        }
    }
}
