using System;
using System.Linq;

namespace Manager.Models
{
    /// <summary>
    /// Provides useful extension methods
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Returns a subset of an array
        /// </summary>
        /// <typeparam name="T">Type of the first array</typeparam>
        /// <param name="array">Raw array</param>
        /// <param name="offset">Where to start the subarray</param>
        /// <param name="length">How long the subarray should be</param>
        /// <param name="reverse">Whether the returned subarray should be reversed</param>
        /// <returns>A new array of the same type as <paramref name="array"/></returns>
        public static T[] SubArray<T>(this T[] array, int offset, int length, bool reverse = false)
        {
            // length must be zero or more and offset + length must lie within array, or Array.Copy
            // throws; a length of 0 gives an empty array.
            T[] result = new T[length];
            Array.Copy(array, offset, result, 0, length);
            // Only the copy is reversed; the source array is left as it was.
            if (reverse) Array.Reverse(result);
            return result;
        }

    }
}
