using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Collections;

namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// Collection that forward the calls to another collection, but also allow you to get notified by the changes that are made to this collection
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BindingCollection<T> : INotifyPropertyChanged, INotifyCollectionChanged, IList<T>, IList, IDisposable
    {
        #region Public methods

        /// <summary>
        /// Create a new instance of the BindingCollection
        /// </summary>
        /// <param name="sourceCollection">the collection calls are forwarded to</param>
        public BindingCollection(ObservableCollection<T> sourceCollection)
            : this(sourceCollection, null)
        {
        }

        /// <summary>
        /// Create a new instance of the BindingCollection
        /// </summary>
        /// <param name="sourceCollection">the collection calls are forwarded to</param>
        /// <param name="dispatcher">dispatcher used for threading (cross thread access)</param>
        public BindingCollection(ObservableCollection<T> sourceCollection, Dispatcher dispatcher)
        {
            // Wraps an ObservableCollection. Reads and writes go straight to it, and its change
            // events are re-raised with this wrapper as sender on the dispatcher thread. The
            // wrapper holds no items of its own, so its count and contents are always those of the
            // source.
            if (sourceCollection == null)
            {
                throw new ArgumentNullException("The list must not be null for BindingCollection constructor");
            }

            SourceCollection = sourceCollection;

            if (sourceCollection is INotifyCollectionChanged)
            {
                (sourceCollection as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(collectionChanged_CollectionChanged);
            }
            if (sourceCollection is INotifyPropertyChanged)
            {
                (sourceCollection as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(propertyChanged_PropertyChanged);
            }
            // May be null. CheckDispatcher then takes the root visual's dispatcher when the first
            // notification is raised.
            currentDispatcher = dispatcher;
        }

        /// <summary>
        /// Called when the source collection is fired with a PropertyChanged event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">property changed info</param>
        private void propertyChanged_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Source property events are re-raised under the same property name.
            NotifyPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Called when the source collection is fired with a CollectionChanged event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">collection changed info</param>
        private void collectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The event arguments are passed on unchanged; only the sender becomes this wrapper.
            NotifyCollectionChanged(this, e);
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Shared empty handler that the field starts with. The field is thus never null and can be
        /// invoked without a check, and removing every subscriber leaves this handler in place.
        /// </summary>
        static PropertyChangedEventHandler noopPropertyChanged = delegate { };

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        PropertyChangedEventHandler handlerPropertyChanged = noopPropertyChanged;

        /// <summary>
        /// Subscription without a lock. The combined list is stored only if the field still holds
        /// the value it was built from; otherwise the loop rebuilds from the fresh value.
        /// Subscribers added at the same time from different threads are therefore not lost.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler original;
                PropertyChangedEventHandler combination;

                do
                {
                    original = this.handlerPropertyChanged;
                    combination = (PropertyChangedEventHandler)System.Delegate.Combine(original, value);
                }
                while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref handlerPropertyChanged, combination, original) != original);
            }
            // Same retry loop for removal. Removing a handler that was never added leaves the list
            // unchanged.
            remove
            {
                PropertyChangedEventHandler original;
                PropertyChangedEventHandler removal;

                do
                {
                    original = this.handlerPropertyChanged;
                    removal = (PropertyChangedEventHandler)System.Delegate.Remove(original, value);
                }
                while (System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref handlerPropertyChanged, removal, original) != original);
            }
        }

        /// <summary>
        /// Raised the PropertyChanged event given the specified propertyName.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Until a dispatcher is known, meaning no application or root visual exists yet,
            // notifications are dropped rather than queued.
            if (!CheckDispatcher())
            {
                return;
            }
            // On the dispatcher thread the handlers run at once, before this method returns.
            if (currentDispatcher.CheckAccess())
            {
                handlerPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                // From another thread the call is posted back to this method, so it runs again on
                // the dispatcher thread and takes the branch above.
                currentDispatcher.BeginInvoke(new Action<string>(NotifyPropertyChanged), propertyName);
            }
        }

        #endregion

        #region INotifyCollectionChanged Members
        /// <summary>
        /// Same role as noopPropertyChanged, for collection change handlers.
        /// </summary>
        static NotifyCollectionChangedEventHandler noopCollectionChanged = delegate { };

        /// <summary>
        /// Occurs when a property collection changed.
        /// </summary>
        NotifyCollectionChangedEventHandler handlerCollectionChanged = noopCollectionChanged;

        /// <summary>
        /// Same combine-and-retry loop as PropertyChanged.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler original;
                NotifyCollectionChangedEventHandler combination;

                do
                {
                    original = this.handlerCollectionChanged;
                    combination = (NotifyCollectionChangedEventHandler)System.Delegate.Combine(original, value);
                }
                while (System.Threading.Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref handlerCollectionChanged, combination, original) != original);
            }
            remove
            {
                NotifyCollectionChangedEventHandler original;
                NotifyCollectionChangedEventHandler removal;

                do
                {
                    original = this.handlerCollectionChanged;
                    removal = (NotifyCollectionChangedEventHandler)System.Delegate.Remove(original, value);
                }
                while (System.Threading.Interlocked.CompareExchange<NotifyCollectionChangedEventHandler>(ref handlerCollectionChanged, removal, original) != original);
            }
        }

        /// <summary>
        /// Raised the CollectionChanged event given the specified sender and event argument.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">event argument.</param>
        protected void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender argument is not used; handlers always receive this wrapper.
            if (!CheckDispatcher())
            {
                return;
            }
            if (currentDispatcher.CheckAccess())
            {
                handlerCollectionChanged(this, e);
            }
            else
            {
                // The handler list is captured at posting time, so subscribers added or removed
                // before the dispatch runs are not reflected. The same event arguments object is
                // delivered later, and by then the source may have changed further, so its indexes
                // can be stale.
                currentDispatcher.BeginInvoke(new NotifyCollectionChangedEventHandler(handlerCollectionChanged), new object[] { this, e });
            }
        }

        #endregion

        #region IList<T> Members

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        public void Add(T item)
        {
            // All mutations go to the source. Its events, not this method, produce the
            // notifications, which then pass through the dispatcher as above.
            SourceCollection.Add(item);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        public void Clear()
        {
            SourceCollection.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if item is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
        /// </returns>
        public bool Contains(T item)
        {
            return SourceCollection.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1"/> to an <see cref="T:System.Array"/>, starting at a particular <see cref="T:System.Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            SourceCollection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <returns>The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</returns>
        public int Count
        {
            get { return SourceCollection.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only; otherwise, false.</returns>
        public bool IsReadOnly
        {
            // Collection<T> implements IsReadOnly only explicitly, hence the cast.
            get { return (SourceCollection as ICollection<T>).IsReadOnly; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if item was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if item is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </returns>
        public bool Remove(T item)
        {
            return SourceCollection.Remove(item);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return SourceCollection.GetEnumerator();
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        /// <returns>The index of item if found in the list; otherwise, -1.</returns>
        public int IndexOf(T item)
        {
            return SourceCollection.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        public void Insert(int index, T item)
        {
            SourceCollection.Insert(index, item);
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            SourceCollection.RemoveAt(index);
        }

        /// <summary>
        /// Gets or sets the <see cref="T:System.Collections.Generic.IList`1"/> at the specified index.
        /// </summary>
        /// <value></value>
        public T this[int index]
        {
            get
            {
                return SourceCollection[index];
            }
            set
            {
                SourceCollection[index] = value;
            }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.ICollection"/> to an <see cref="T:System.Array"/>, starting at a particular <see cref="T:System.Array"/> index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from <see cref="T:System.Collections.ICollection"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        void ICollection.CopyTo(Array array, int index)
        {
            (SourceCollection as ICollection).CopyTo(array, index);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.ICollection"/>.
        /// </summary>
        /// <returns>The number of elements contained in the <see cref="T:System.Collections.ICollection"/>.</returns>
        int ICollection.Count
        {
            // The non-generic members are explicit on the source as well, so each one goes through
            // a cast to ICollection or IList.
            get { return (SourceCollection as ICollection).Count; }
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe).
        /// </summary>
        /// <returns>true if access to the <see cref="T:System.Collections.ICollection"/> is synchronized (thread safe); otherwise, false.</returns>
        bool ICollection.IsSynchronized
        {
            get { return (SourceCollection as ICollection).IsSynchronized; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"/>.
        /// </summary>
        /// <returns>An object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection"/>.</returns>
        object ICollection.SyncRoot
        {
            get { return (SourceCollection as ICollection).SyncRoot; }
        }

        #endregion

        #region IList Members

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.IList"/>.
        /// </summary>
        /// <param name="value">The object to add to the <see cref="T:System.Collections.IList"/>.</param>
        /// <returns>The position into which the new element was inserted.</returns>
        int IList.Add(object value)
        {
            // The source rejects values that are not of type T with ArgumentException. The return
            // value is the new element's index.
            return (SourceCollection as IList).Add(value);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.IList"/>.
        /// </summary>
        void IList.Clear()
        {
            (SourceCollection as IList).Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.IList"/> contains a specific value.
        /// </summary>
        /// <param name="value">The object to locate in the <see cref="T:System.Collections.IList"/>.</param>
        /// <returns>
        /// true if the <see cref="T:System.Object"/> is found in the <see cref="T:System.Collections.IList"/>; otherwise, false.
        /// </returns>
        bool IList.Contains(object value)
        {
            return (SourceCollection as IList).Contains(value);
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.IList"/>.
        /// </summary>
        /// <param name="value">The object to locate in the <see cref="T:System.Collections.IList"/>.</param>
        /// <returns>
        /// The index of value if found in the list; otherwise, -1.
        /// </returns>
        int IList.IndexOf(object value)
        {
            return (SourceCollection as IList).IndexOf(value);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.IList"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">The object to insert into the <see cref="T:System.Collections.IList"/>.</param>
        void IList.Insert(int index, object value)
        {
            (SourceCollection as IList).Insert(index, value);
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.IList"/> has a fixed size.
        /// </summary>
        /// <value></value>
        /// <returns>true if the <see cref="T:System.Collections.IList"/> has a fixed size; otherwise, false.</returns>
        bool IList.IsFixedSize
        {
            get { return (SourceCollection as IList).IsFixedSize; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.IList"/> is read-only.
        /// </summary>
        /// <value></value>
        /// <returns>true if the <see cref="T:System.Collections.IList"/> is read-only; otherwise, false.</returns>
        bool IList.IsReadOnly
        {
            get { return (SourceCollection as IList).IsReadOnly; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.IList"/>.
        /// </summary>
        /// <param name="value">The object to remove from the <see cref="T:System.Collections.IList"/>.</param>
        void IList.Remove(object value)
        {
            (SourceCollection as IList).Remove(value);
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.IList"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        void IList.RemoveAt(int index)
        {
            (SourceCollection as IList).RemoveAt(index);
        }

        /// <summary>
        /// Gets or sets the <see cref="T:System.Object"/> at the specified index.
        /// </summary>
        /// <value></value>
        object IList.this[int index]
        {
            get
            {
                return (SourceCollection as IList)[index];
            }
            set
            {
                (SourceCollection as IList)[index] = value;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Same enumerator as the generic GetEnumerator.
            return SourceCollection.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Detaches from the source and drops the reference to it. Afterwards every forwarding
        /// member throws NullReferenceException. A second call finds no source and does nothing.
        /// </summary>
        public void Dispose()
        {
            // A new delegate for the same method on this instance equals the one added in the
            // constructor, so the removal matches it.
            if (SourceCollection is INotifyCollectionChanged)
            {
                (SourceCollection as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(collectionChanged_CollectionChanged);
            }
            if (SourceCollection is INotifyPropertyChanged)
            {
                (SourceCollection as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(propertyChanged_PropertyChanged);
            }
            SourceCollection = null;
        }

        #endregion

        #region Private and protected fields

        /// <summary>
        /// The original collection we are forwarding calls to.
        /// </summary>
        protected ObservableCollection<T> SourceCollection;

        /// <summary>
        /// Current dispatcher, used to solve threading problems
        /// </summary>
        private Dispatcher currentDispatcher;

        #endregion

        #region Protected methods

        /// <summary>
        /// Ensure the currentDispatcher field is set and points to a valid dispatcher
        /// </summary>
        /// <returns>true if currentDispatcher points to a valid dispatcher</returns>
        protected bool CheckDispatcher()
        {
            // Return true if we have already found the dispatcher
            if (currentDispatcher != null)
            {
                // Once found, the dispatcher is kept for the life of the wrapper.
                return true;
            }

            // Try to find the dispatcher
            if (Application.Current != null && Application.Current.RootVisual != null && Application.Current.RootVisual.Dispatcher != null)
            {
                currentDispatcher = Application.Current.RootVisual.Dispatcher;
                
                return true;
            }

            // No application or root visual yet; callers drop the notification.
            return false;
        }

        #endregion
    }
}
