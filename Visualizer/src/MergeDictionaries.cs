using System.Collections.Generic;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// Copies the entries of one dictionary into another; a key already there takes the new value.
    /// </summary>
    public static class MergeDictionaries
    {
        public static void Merge<TKey, TValue>(IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            foreach (KeyValuePair<TKey, TValue> entry in source)
            {
                // The indexer, not Add, so a duplicate key overwrites instead of throwing; an
                // empty source leaves target unchanged.
                target[entry.Key] = entry.Value;
            }
        }
    }
}
