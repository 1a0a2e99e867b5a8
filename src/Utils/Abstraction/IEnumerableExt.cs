/*
 * Returns the zero-based position of the first item equal to searchedItem under object.Equals, or
 * -1 if none matches; enumeration stops at the match.
 */
using System;
using System.Collections.Generic;

namespace Utils.Abstraction
{
    public static class IEnumerableExt
    {
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T searchedItem)
        {
            int i = 0;
            foreach (T item in enumerable)
                if (object.Equals(item, searchedItem))
                    return i;
                else
                    i++;
            return -1;
        }
    }
}
