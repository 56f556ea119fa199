/*
 * Empties a BlockingCollection by calling TryTake until Count reaches zero, discarding the items;
 * a null collection throws ArgumentNullException.
 */
using System;
using System.Collections.Concurrent;

namespace CyleNo.WinApp.BLL.Utilities
{
    public static class CollectionExtension
    {
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null)
                throw new ArgumentNullException("blockingCollection");

            while (blockingCollection.Count > 0)
                blockingCollection.TryTake(out var temp);
        }
    }
}
