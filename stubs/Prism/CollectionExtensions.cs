// Stand-in for Prism's collection helper: AddRange on a Collection<T> (such as an
// ObservableCollection bound to a list), used by the picker view models of 009, 022 and 024.
using System.Collections.Generic;

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items one by one, in order.</summary>
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                collection.Add(item);
            return collection;
        }
    }
}
