/*
 * Runs an action on each item in enumeration order; a null sequence throws NullReferenceException
 * at the foreach.
 */
using System;
using System.Collections.Generic;

namespace ZalmeNo.Utils
{
    public static class EnumerableUtils
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
