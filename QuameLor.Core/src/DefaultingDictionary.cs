/*
 * Gives a dictionary whose indexer read returns the value type's default, rather than throwing,
 * when a key is absent.
 */
using System;
using System.Collections.Generic;

namespace QuameLor.Core
{
    /// <summary>
    /// Dictionary which will not throw exceptions for invalid keys
    /// </summary>
    public class DefaultingDictionary<K, V> : Dictionary<K, V> 
    {
        public DefaultingDictionary()
        {

        }

        public V this[K key]
        {
            get
            {
                try
                {
                    return base[key];
                }
                catch (Exception)
                {
                    // A missing or null key ends here, so an int value reads as 0 and a reference
                    // value as null.
                    return default;
                }
            }

            set
            {
                base[key] = value;
            }
        }
    }
}
