/*
 * Array helpers for bounds-checked reads and for copying an array into a list.
 */
using System.Collections.Generic;

namespace Melbetix.Core.Extensions
{
    public static class ArrayExtensions
    {
        public static bool TryGetValue<T>(this T[] arr, int index, out T value)
        {
            // This also rejects negative indexes and index equal to Length, returning default(T)
            // and false.
            if (index < 0 || arr.Length <= index)
            {
                value = default(T);
                return false;
            }
            
            value = arr[index];
            return true;
        }
       
        /// <summary>
        /// A null array gives null rather than an empty list.
        /// </summary>
        public static List<T> ToListForAOTCompile<T>(this T[] arr)
        {
            if (arr == null)
            {
                return null;
            }
            
            var list = new List<T> ();
            list.AddRange(arr);
            
            return list;
        }
    }
}
