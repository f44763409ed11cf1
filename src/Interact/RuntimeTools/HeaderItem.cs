namespace Interact.RuntimeTools
{
    /// <summary>
    /// Identifies a shared item: its number, its author and its manager type. Two headers with the same three
    /// values are equal, so an item announced by one peer is found again from the values of a later RPC.
    /// </summary>
    internal struct HeaderItem
    {
        public int m_id;
        public int m_author;
        public int m_type;
    }
}
