/*
 * Adds ForEach to any sequence, calling the action on each item in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace VRage.Utils
{
    public static class MyEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (var item in collection)
                action(item);
        }
    }
}
