using System.Collections.Generic;

namespace Dorlenia
{
    public class IEnumerableUtility
    {
        /// <summary>
        /// Search the toSearch element inside the list. 
        /// </summary>
        public static bool Search<T>(IEnumerable<T> list, T toSearch)
        {
            foreach (T item in list)
            {
                // A null item matches only a null toSearch. Otherwise the item's Equals decides.
                if (item == null ? toSearch == null : item.Equals(toSearch))
                    return true;
            }
            return false;
        }
    }
}
