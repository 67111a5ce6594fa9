/*
 * Read-only view over a SortedDictionary that is held by reference, so later changes to the source
 * show through.
 */
using System.Collections.Generic;

namespace Dorlenia
{
    public class DorleniaReadOnlySortedDictionary <K,V>
    {
        private SortedDictionary<K, V> dictionary;
        
        public DorleniaReadOnlySortedDictionary(SortedDictionary<K, V> dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>
        /// A missing key throws, as SortedDictionary does.
        /// </summary>
        public V this[K key] => dictionary[key];
        
        public SortedDictionary<K, V>.ValueCollection Values => dictionary.Values;
    }
}
