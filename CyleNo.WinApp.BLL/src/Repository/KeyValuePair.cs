/*
 * Immutable generic pair whose ordering depends on the key alone, so sorting a list of pairs
 * orders them by key and leaves the value out of every comparison.
 */
using System;
using System.Collections.Generic;

namespace CyleNo.WinApp.BLL.Repository
{
    public class KeyValuePair<K, V> : IComparable<KeyValuePair<K, V>> where K : IComparable<K>
    {
        K _key;
        V _value;

        public K Key { get { return _key; } }
        public V Value { get { return _value; } }

        public KeyValuePair(K key, V value)
        {
            _key = key; _value = value;
        }

        public int CompareTo(KeyValuePair<K, V> other)
        {
            return _key.CompareTo(other._key);
        }
    }
}
