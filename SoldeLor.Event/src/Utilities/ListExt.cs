using System.Collections.Generic;

namespace SoldeLor.Utilities
{
    public static class ListExt
    {
        /// <summary>
        /// Splits a list into consecutive chunks of at most chunkSize items, for example 25 items
        /// in chunks of 10 give 10, 10 and 5. An empty list gives no chunk.
        /// </summary>
        public static List<List<T>> ChunkList<T>(this List<T> list, int chunkSize)
        {
            List<List<T>> chunks = new List<List<T>>();
            if (chunkSize <= 0) chunkSize = list.Count > 0 ? list.Count : 1;
            for (int i = 0; i < list.Count; i += chunkSize)
            {
                chunks.Add(list.GetRange(i, System.Math.Min(chunkSize, list.Count - i)));
            }
            return chunks;
        }
    }
}
