using System.Collections.Generic;

namespace LiveCharts.Helpers
{
    /// <summary>
    /// When a NoisyCollectionChanged happens
    /// </summary>
    public delegate void NoisyCollectionCollectionChanged<in T>(IEnumerable<T> oldItems, IEnumerable<T> newItems);

    /// <summary>
    /// Defines a collection that is aware of AddRange and InsertRange
    /// </summary>
    public interface INoisyCollection: System.Collections.IList, System.ComponentModel.INotifyPropertyChanged, System.Collections.Specialized.INotifyCollectionChanged
    {
        /// <summary>
        /// Occours when values are added or inserted in a batch way.
        /// </summary>
        event NoisyCollectionCollectionChanged<object> NoisyCollectionChanged;

        /// <summary>
        /// Adds a range to the collection.
        /// </summary>
        /// <param name="items">The items.</param>
        void AddRange(IEnumerable<object> items);

        /// <summary>
        /// Inserts a range into the collection
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="collection">The collection.</param>
        void InsertRange(int index, IEnumerable<object> collection);
    }
}
