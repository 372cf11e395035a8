using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dash.Util
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Counts the number of items in the IEnumerable
        /// Casts to arrays or collections before enumerating. Enumerables with large memory sizes may cause issues
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static int Count(this IEnumerable source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // An ICollection reports its Count directly. Any other sequence is fully materialized,
            // e.g. a lazy million-item sequence allocates a million-element array.
            return (source as ICollection ?? source.Cast<object>().ToArray()).Count;
        }

        /// <summary>
        /// Replaces the oldItem in the source with a new item
        /// If the old item isn't found in the source, the new item will be appended to the end
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="oldItem"></param>
        /// <param name="newItem"></param>
        public static void AddOrReplace<T>(this IList<T> source, T oldItem, T newItem)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // IndexOf uses default equality, so only the first matching item is replaced.
            var index = source.IndexOf(oldItem);

            if (index == -1)
            {
                //If the source doesn't contain the old item, append the new item
                source.Add(newItem);
                return;
            }

            //Remove the old item and replace it with the new item
            source.RemoveAt(index);
            // Removing and then inserting keeps the position, e.g. replacing b in [a, b, c] with x
            // gives [a, x, c].
            source.Insert(index, newItem);
        }
    }
}
