using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObviLio.Extensions
{
    /// <summary>
    /// Observable collection that adds and inserts several items at once, raising one Add
    /// notification per item, since WPF item controls refuse range notifications.
    /// </summary>
    public class ObservableCollectionExt<T> : ObservableCollection<T>
    {
        public ObservableCollectionExt()
        {
        }

        public ObservableCollectionExt(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Lets a built list of items be assigned where the collection is expected.
        /// </summary>
        public static implicit operator ObservableCollectionExt<T>(List<T> items)
        {
            return new ObservableCollectionExt<T>(items);
        }

        public void AddRange(IEnumerable<T> items)
        {
            InsertRange(Count, items);
        }

        public void InsertRange(int index, IEnumerable<T> items)
        {
            foreach (var item in new List<T>(items))
            {
                Insert(index++, item);
            }
        }
    }
}
