/*
 * Extension helpers that copy any sequence into an observable or read-only observable collection,
 * and that remove matching items from a collection in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VBECS.Contract.Extensions
{
    public static class ObservableCollectionExtension
    {
        #region Methods

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new ObservableCollection<T>(source);
        }

        /// <summary>
        /// The read-only view wraps a fresh observable copy that nothing else holds, so later
        /// changes to source do not show through it.
        /// </summary>
        public static ReadOnlyObservableCollection<T> ToReadOnlyObservableCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new ReadOnlyObservableCollection<T>(source.ToObservableCollection());
        }

        /// <summary>
        /// A null collection or a null predicate removes nothing and throws no exception.
        /// </summary>
        public static void RemoveAll<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            if (collection != null)
            {
                // Walks backwards by index so removals do not shift positions still to visit. For
                // example, with [a, b, c] and c matching, index 2 is removed first and indexes 1
                // and 0 remain valid.
                for (var i = collection.Count - 1; i >= 0; i--)
                {
                    T item = collection.ElementAt(i);
                    if (predicate != null && predicate.Invoke(item))
                    {
                        collection.Remove(item);
                    }
                }
            }
        }
        #endregion
    }
}
