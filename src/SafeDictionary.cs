using System.Collections.Concurrent;

namespace Garletor.Core.FileCheck
{
    /// <summary>
    /// A dictionary that may be read and filled from several threads at once. Adding a key that
    /// another thread added first replaces its value.
    /// </summary>
    internal class SafeDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        public void Add(TKey key, TValue value)
        {
            this[key] = value;
        }
    }
}
