// Stand-in for Melmevo.Utilities' collection extensions: RemoveAll on an ObservableCollection.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Melmevo.Utilities
{
    public static class CollectionExtensions
    {
        public static int RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> match)
        {
            var removed = collection.Where(match).ToList();
            foreach (var item in removed)
            {
                collection.Remove(item);
            }
            return removed.Count;
        }
    }
}
