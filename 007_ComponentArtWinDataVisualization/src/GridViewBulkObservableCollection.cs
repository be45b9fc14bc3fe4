/*
 * An observable collection whose change notifications can be batched. BeginUpdate sets a flag that
 * makes OnCollectionChanged swallow events and record that something changed. EndUpdate clears the
 * flag and, only if a change was recorded, raises one Reset event in place of all the swallowed
 * ones. AddRange and RemoveRange wrap their loops in this pair, so adding 100 items yields a
 * single Reset instead of 100 Add events, and an empty range raises nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.DataGrids
{
    /// <summary>
    /// Same as an ObservableCollection, except notification of collection changes can be deferred via the BeginUpdate() and EndUpdate() methods.
    /// </summary>
    public class GridViewBulkObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// A single flag rather than a counter: after nested BeginUpdate calls, the first EndUpdate
        /// ends the deferral.
        /// </summary>
        private bool _deferNotification;
        private bool _changedPending;

        /// <summary>
        /// Adds the elements of the specified collection to the end of the ObservableBulkCollection
        /// </summary>
        /// <param name="collection">The collection whose elements should be added to the end of the ObservableBulkCollection.</param>
        public void AddRange(IEnumerable<T> collection)
        {
            BeginUpdate();
            foreach (T item in collection)
            {
                Add(item);
            }
            EndUpdate();
        }

        /// <summary>
        /// Removes the elements of the specified collection to the end of the ObservableBulkCollection
        /// </summary>
        /// <param name="collection">The collection whose elements should be removed to the end of the ObservableBulkCollection.</param>
        public void RemoveRange(IEnumerable<T> collection)
        {
            BeginUpdate();
            foreach (T item in collection)
            {
                Remove(item);
            }
            EndUpdate();
        }

        /// <summary>
        /// Defers firing CollectionChanged events until EndUpdate is called
        /// </summary>
        public void BeginUpdate()
        {
            _deferNotification = true;
        }

        /// <summary>
        /// Ends a deferral of firing CollectionChanged events, and fires events for any previously queued up changes
        /// </summary>
        public void EndUpdate()
        {
            _deferNotification = false;
            if (_changedPending)
            {
                // Reset carries no item details, so listeners must re-read the whole collection.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                _changedPending = false;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_deferNotification)
                base.OnCollectionChanged(e);
            else
                _changedPending = true;
        }
    }
}
