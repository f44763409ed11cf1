namespace GARTATRO.RuntimeEditor
{
    internal static class Extension
    {
        /// <summary>
        /// Find the item of the library with the given name
        /// </summary>
        /// <param name="p_array">library items</param>
        /// <param name="p_name">item name</param>
        /// <returns>the item, or null when not found</returns>
        public static T GetItem<T>(this LibraryItem<T>[] p_array, string p_name) where T : class
        {
            // Linear search that returns the first match; a null array throws, and so does an
            // entry with a null Name.
            foreach (LibraryItem<T> libraryItem in p_array)
            {
                if (libraryItem.Name.Equals(p_name))
                    return libraryItem.Item;
            }
            // Returns null, since T is constrained to a class.
            return default(T);
        }
    }
}
