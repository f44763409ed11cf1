/*
 * Extension methods that call Erase on every element of a list of erasable items, doing nothing
 * for a null list. EraseList also empties the list afterwards, while EraseItems leaves it
 * unchanged.
 */
using System.Collections.Generic;
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects
{
    public static class ErasableItemExtensions
    {
        public static void EraseItems<T>(this List<T> lst) where T : IErasableItem
        {
            lst?.ForEach(i => i.Erase());
        }

        public static void EraseList<T>(this List<T> lst) where T : IErasableItem
        {
            if (lst != null)
            {
                lst.ForEach(i => i.Erase());
                lst.Clear();
            }
        }
    }
}
