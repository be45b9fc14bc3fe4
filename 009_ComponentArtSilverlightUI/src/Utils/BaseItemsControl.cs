/*
 * Keeps a typed, observable list of item containers, ItemContainers, in step with the control's
 * Items in both directions. The framework's container-generation overrides and OnItemsChanged each
 * fill in part of a pending ContainerInWorks entry, and these can run in either order. Once an
 * entry holds a container, an item and an index, the container is placed in ItemContainers and
 * mapped to its item in MapContainerItem. Going the other way, adding or removing a container in
 * ItemContainers inserts or removes the matching entry in Items. ignoredItems and
 * ignoredContainers mark the echo of such a change, so the opposite handler skips it exactly once.
 * ItemsBindingHelper copies or binds same-named item properties onto the container, and
 * ItemContainerMapper answers lookups from the shared collections.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;

namespace ComponentArt.Silverlight.UI.Utils
{
    /// <summary>
    /// Base controller for a collection of items. It returns a list of items, but has no concrete main container.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseItemsControl<T> : ItemsControl, IDisposable where T : class, new()
    {
        #region Types

        /// <summary>
        /// Coordination information about an item in works.
        /// </summary>
        private class ContainerInWorks
        {
            /// <summary>
            /// -2 marks an entry whose position is not known yet, and HasAllIngredients treats it
            /// as missing; -1 counts as known and means "append", and TryAddToItemContainers
            /// appends for any negative index.
            /// </summary>
            public static readonly int UninitializedIndex = -2;
            public static readonly int AddOperationIndex = -1;

            /// <summary>
            /// Container and Item are set by different callbacks in no fixed order, and either may
            /// still be null while the entry is pending.
            /// </summary>
            public object Container;
            public object Item;
            /// <summary>
            /// True when the entry was created from a change to ItemContainers itself, so
            /// TryAddToItemContainers must record the mapping without inserting the container a
            /// second time.
            /// </summary>
            public bool IsItemContainersAlreadyUpdated;
            public bool HasAllIngredients
            {
                get
                {
                    return Container != null && Item != null && Index != UninitializedIndex;
                }
            }
            public int Index = UninitializedIndex;
        }

        /// <summary>
        /// A collection of container prepared with a parameter Item = null, and to be prepared in ContainerForItem operation with a parameter Container = null.
        /// </summary>
        private class PreparedContainers : Collection<ContainerInWorks>
        {
            /// <summary>
            /// Linear search by reference equality that returns the first matching entry, or null
            /// when there is none.
            /// </summary>
            public ContainerInWorks GetByContainer(object container)
            {
                foreach (ContainerInWorks c in this)
                {
                    if (c.Container == container)
                    {
                        return c;
                    }
                }
                return null;
            }

            /// <summary>
            /// Same search by item; if the same item is pending twice, only the first entry is
            /// found.
            /// </summary>
            public ContainerInWorks GetByItem(object item)
            {
                foreach (ContainerInWorks c in this)
                {
                    if (c.Item == item)
                    {
                        return c;
                    }
                }
                return null;
            }

            /// <summary>
            /// Registers an empty entry whose index is UninitializedIndex; callers fill in the
            /// rest.
            /// </summary>
            public ContainerInWorks New()
            {
                ContainerInWorks c = new ContainerInWorks();
                Add(c);
                return c;
            }
        }
        #endregion


        /// <summary>
        /// Holds each fully placed container and its item; Dictionary.Add throws on a duplicate
        /// key, so a container can be mapped only once until ClearContainerForItemOverride or a
        /// Remove drops it.
        /// </summary>
        internal Dictionary<T, object> MapContainerItem;

        /// <summary>
        /// Ordered containers meant to sit at the same positions as their items in Items;
        /// ItemContainerMapper relies on that pairing.
        /// </summary>
        protected internal readonly ObservableCollection<T> ItemContainers = new ObservableCollection<T>();

        /// <summary>
        /// Entries still waiting for a container, an item or an index.
        /// </summary>
        private PreparedContainers preparedContainers;

        public BaseItemsControl()
        {
            // Uses the default style of a plain ItemsControl.
            DefaultStyleKey = typeof(ItemsControl);
            MapContainerItem = new Dictionary<T, Object>();
            preparedContainers = new PreparedContainers();
            // Lets code that edits ItemContainers directly add or remove the matching items in
            // Items.
            ItemContainers.CollectionChanged += OnItemContainersChanged;
            ignoredItems = new Collection<object>();
            ignoredContainers = new Collection<T>();
            ItemContainerMapper = new ItemContainerMapper<T>(this);
        }

        /// <summary>
        /// Items that OnItemContainersChanged inserts into Items itself; the Add notification this
        /// causes in OnItemsChanged is skipped once per mark.
        /// </summary>
        private Collection<object> ignoredItems;

        /// <summary>
        /// Containers that ClearContainerForItemOverride removes from ItemContainers, so the Remove
        /// handler does not remove their item from Items a second time.
        /// </summary>
        private Collection<T> ignoredContainers;

        // returns and cleares the flag
        private bool itemIsIgnored(object item)
        {
            // Remove drops one occurrence only, so each mark absorbs exactly one notification.
            if (ignoredItems.Contains(item))
            {
                ignoredItems.Remove(item);
                return true;
            }
            return false;
        }

        // returns and cleares the flag
        private bool containerIsIgnored(T container)
        {
            if (ignoredContainers.Contains(container))
            {
                ignoredContainers.Remove(container);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false and leaves the entry pending when a piece is missing; otherwise it places
        /// the container, maps it and retires the entry.
        /// </summary>
        private bool TryAddToItemContainers(ContainerInWorks map)
        {
            if (map.HasAllIngredients)
            {
                //we are now ready to update the ItemContainers collection, but we may already be in a correct state.
                if (!map.IsItemContainersAlreadyUpdated) // we are not yet fully compliant with ItemContainers
                {
                    // A negative index or one past the end appends, and anything else inserts.
                    // With 5 containers, Index 2 inserts at position 2, while Index 7 or -1
                    // appends at position 5.
                    if (map.Index < 0 || map.Index >= ItemContainers.Count)
                    {
                        ItemContainers.Add(map.Container as T);
                    }
                    else
                    {
                        ItemContainers.Insert(map.Index, map.Container as T);
                    }
                }
                // The mapping is written after the insert. During the insert,
                // OnItemContainersChanged still finds this entry pending and therefore leaves
                // Items alone.
                MapContainerItem.Add(map.Container as T, map.Item);
                this.preparedContainers.Remove(map);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the container that belonged to a removed item and clears what BindItem set on it.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            // Only mapped containers are removed here; a container still pending keeps its entry.
            if (MapContainerItem.ContainsKey(element as T))
            {
                MapContainerItem.Remove(element as T);
                // The mark must be added before the Remove, because ObservableCollection raises
                // CollectionChanged synchronously inside Remove.
                ignoredContainers.Add(element as T);
                this.ItemContainers.Remove(element as T);
            }

            ItemsBindingHelper.UnbindItem(element, item);
        }

        // Used to set "_newContainer"
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Remembers the pending entry for this item, if there is one, for the
            // GetContainerForItemOverride call that follows; an item that is already a T serves as
            // its own container.
            _newContainer = preparedContainers.GetByItem(item);
            return item is T;
        }

        /// <summary>
        /// Handoff between IsItemItsOwnContainerOverride and GetContainerForItemOverride; it is
        /// cleared as soon as it is read.
        /// </summary>
        ContainerInWorks _newContainer;

        protected override DependencyObject GetContainerForItemOverride()
        {
            ContainerInWorks map = _newContainer;
            _newContainer = null;

            // An entry created from ItemContainers already carries its container, so that same
            // instance is returned rather than a new one.
            if (map != null && map.Container != null)
            {
                return map.Container as DependencyObject;
            }

            // Otherwise a new T is recorded in the item's pending entry, which
            // PrepareContainerForItemOverride then completes with its item and index.
            if (map == null)
            {
                map = preparedContainers.New();
            }
            // The new() constraint on T makes this parameterless construction possible.
            map.Container = new T();
            return map.Container as DependencyObject;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // Looks up an entry first by container, then by item, and otherwise creates a fresh
            // one. A fresh entry has no index and waits for OnItemsChanged to supply one.
            ContainerInWorks map = preparedContainers.GetByContainer(element);
            if (map == null)
            {
                map = preparedContainers.GetByItem(item);
            }

            if (map == null)
            {
                map = preparedContainers.New();
            }

            map.Container = element;
            map.Item = item;

            // The result is ignored: an entry that is still incomplete stays in preparedContainers
            // until the missing piece arrives.
            TryAddToItemContainers(map);

            base.PrepareContainerForItemOverride(element, item);
            ItemsBindingHelper.BindItem(element, item);
        }

        /// <summary>
        /// Only Add and Reset are handled here; removals reach this class through
        /// ClearContainerForItemOverride.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Starts at the reported position and moves forward by one for each item
                        // that is not ignored.
                        int realIndex = e.NewStartingIndex;
                        foreach (Object item in e.NewItems)
                        {
                            // An ignored item was inserted by OnItemContainersChanged, whose entry
                            // is already complete.
                            if (!itemIsIgnored(item))
                            {
                                ContainerInWorks map = preparedContainers.GetByItem(item);
                                if (map == null)
                                {
                                    map = preparedContainers.New();
                                }
                                map.Item = item;

                                // we did not have any idea of what the index should be,
                                // but it turned out that we are not in an "Add" operation,
                                // but most probably a "Change" operation.
                                if (map.Index == ContainerInWorks.UninitializedIndex && ItemContainers.Count > realIndex && MapContainerItem.ContainsKey(ItemContainers[realIndex]) && MapContainerItem[ItemContainers[realIndex]] == item)
                                {
                                    // search for the first occurrence of the item whose container is not in place yet
                                    for (int i = realIndex + 1; i < Items.Count; i++)
                                    {
                                        // Example: inserting A at 0 into Items [A, B] gives [A, A,
                                        // B] with ItemContainers [cA, cB]. Slot 0 already maps to
                                        // A, so the scan tests i = 1, where cB maps to B, and the
                                        // new container goes to index 1.
                                        if (Items[i] == item)
                                        {
                                            // The first later position holding the same item whose
                                            // container slot is missing, not yet mapped or maps to
                                            // something else becomes the target.
                                            if (ItemContainers.Count <= i || !MapContainerItem.ContainsKey(ItemContainers[i]) || MapContainerItem[ItemContainers[i]] != item)
                                            {
                                                realIndex = i;
                                                break;
                                            }
                                        }
                                    }
                                    // Applies when the item is its own container and is already
                                    // last in an ItemContainers list longer than Items. realIndex
                                    // then becomes at least Items.Count, so the next step turns it
                                    // into AddOperationIndex.
                                    if (ItemContainers.Count > Items.Count && ItemContainers[ItemContainers.Count - 1] == item)
                                    {
                                        realIndex = ItemContainers.Count - 1;
                                    }
                                }

                                // It is not in yet >> its an add operation!
                                map.Index = realIndex < Items.Count ? realIndex : ContainerInWorks.AddOperationIndex;


                                // Completes the entry only if a container has already been
                                // prepared for it; otherwise PrepareContainerForItemOverride
                                // completes it later.
                                TryAddToItemContainers(map);

                                realIndex = realIndex + 1;
                            }
                        }
                    }
                    break;

                // Rebuilds the pending list with one entry per current item at its position, and
                // containers attach as they are prepared; ItemContainers and MapContainerItem are
                // not touched here.
                case NotifyCollectionChangedAction.Reset:
                    this.preparedContainers.Clear();
                    for (int i = 0; i < Items.Count; i++)
                    {
                        ContainerInWorks map = preparedContainers.New();
                        map.Item = Items[i];
                        map.Index = i;
                    }

                    break;
            }
        }

        /// <summary>
        /// Propagates edits made to ItemContainers into Items. Reset and the other actions are not
        /// handled, so Clear on ItemContainers leaves Items unchanged.
        /// </summary>
        protected virtual void OnItemContainersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        int realIndex = e.NewStartingIndex;
                        foreach (T container in e.NewItems)
                        {
                            if (!containerIsIgnored(container))
                            {
                                // A container inserted by TryAddToItemContainers still has its
                                // pending entry at this point, so finding one means the change
                                // came from the Items side and nothing more is needed.
                                ContainerInWorks map = preparedContainers.GetByContainer(container);
                                if (map == null)
                                {
                                    map = preparedContainers.New();

                                    // The default GetContainerContent returns the container
                                    // itself, which then becomes the item.
                                    object newItem = GetContainerContent(container);

                                    map.Container = container;
                                    map.Item = newItem;
                                    // The container is already in ItemContainers, so realIndex is
                                    // normally in range and becomes the entry's index.
                                    map.Index = realIndex < ItemContainers.Count ? realIndex : ContainerInWorks.AddOperationIndex;
                                    map.IsItemContainersAlreadyUpdated = true;
                                    // Marked before touching Items, so OnItemsChanged skips this
                                    // item instead of creating a second entry for it.
                                    ignoredItems.Add(newItem);

                                    // The generation overrides later find this entry by item,
                                    // reuse the existing container and complete the mapping in
                                    // PrepareContainerForItemOverride.
                                    if (realIndex < Items.Count)
                                    {
                                        Items.Insert(realIndex, newItem);
                                    }
                                    else
                                    {
                                        Items.Add(newItem);
                                    }
                                }

                                realIndex = realIndex + 1;
                            }
                        }
                    }
                    break;
                // Removing a container removes its item from Items, unless
                // ClearContainerForItemOverride marked the container.
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (T item in e.OldItems)
                        {
                            if (!containerIsIgnored(item))
                            {
                                Object wrap;
                                // A container removed before it was prepared is not mapped yet:
                                // its pending entry is dropped and its item is taken from Items.
                                if (!MapContainerItem.TryGetValue(item, out wrap))
                                {
                                    // The lookup happens before MapContainerItem.Remove and
                                    // Items.Remove, so the item of a container that was never
                                    // prepared can still be found from its pending entry.
                                    ContainerInWorks map = preparedContainers.GetByContainer(item);
                                    if (map != null)
                                    {
                                        preparedContainers.Remove(map);
                                        wrap = map.Item;
                                    }
                                }

                                MapContainerItem.Remove(item);

                                // wrap is null when the container was neither mapped nor pending,
                                // and Items is then left as it is.
                                if (wrap != null)
                                {
                                    // Removes the first equal occurrence, so with duplicate items
                                    // the earliest copy goes.
                                    Items.Remove(wrap);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides which object enters Items when a container is added to ItemContainers directly;
        /// subclasses can return a data object instead of the container.
        /// </summary>
        protected virtual object GetContainerContent(T container)
        {
            return container;
        }

        protected virtual bool HasItems
        {
            get
            {
                return Items.Count > 0;
            }
        }

        public ItemContainerMapper<T> ItemContainerMapper { get; private set; }

        #region IDisposable Members

        /// <summary>
        /// Detaches the handler before clearing, so emptying the list cannot reach Items;
        /// MapContainerItem and any pending entries are kept.
        /// </summary>
        public virtual void Dispose()
        {
            ItemContainers.CollectionChanged -= OnItemContainersChanged;
            ItemContainers.Clear();
        }
        
        #endregion

        /// <summary>
        /// Links an item to its container by matching property names through reflection.
        /// </summary>
        private static class ItemsBindingHelper
        {
            /// <summary>
            /// Public static fields, including inherited ones, which is where dependency property
            /// identifiers are declared.
            /// </summary>
            private static readonly System.Reflection.BindingFlags dpIdent = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Static;

            public static void BindItem(DependencyObject target, object source)
            {
                // A container that is its own item has nothing to bind to.
                if (target == source)
                {
                    return;
                }

                Type sourceType = source.GetType();
                Type targetType = target.GetType();

                // persist the property names that exist on source type and are supported by target type
                foreach (System.Reflection.PropertyInfo sourceProp in sourceType.GetProperties())
                {
                    // Only the name is matched; types are not compared at this point.
                    if (targetType.GetProperty(sourceProp.Name) != null)
                    {
                        // if we can assume an element has propertychanged notification, we use a framework binding
                        if (target is FrameworkElement)
                        {
                            System.Reflection.FieldInfo[] dependencyProperties = target.GetType().GetFields(dpIdent);
                            System.Reflection.FieldInfo ownDp;

                            // A source property named Items is bound to the target's ItemsSource
                            // rather than to a property named ItemsProperty.
                            if (sourceProp.Name == "Items")
                            {
                                ownDp = dependencyProperties.FirstOrDefault(i => i.Name == "ItemsSourceProperty");
                            }
                            else
                            {
                                // Relies on the naming convention that property Foo is registered
                                // in a static field named FooProperty.
                                ownDp = dependencyProperties.FirstOrDefault(i => i.Name == sourceProp.Name + "Property");
                            }

                            // Null source values are skipped, so the target keeps its default.
                            if (ownDp != null && sourceProp.GetValue(source, null) != null)
                            {
                                DependencyProperty depP = ownDp.GetValue(null) as DependencyProperty;
                                ItemsBindingHelper.BindItemProperty(target as FrameworkElement, depP, source, sourceProp.Name);
                            }
                        }
                        // if we can not expect propertychanged notifications we set the value directly
                        else
                        {
                            System.Reflection.PropertyInfo ownProp = targetType.GetProperty(sourceProp.Name);
                            // Targets that are not FrameworkElement get a one-time copy, passed
                            // through XmlBindingHelper.ConvertValue with the target property.
                            ownProp.SetValue(target, XmlBindingHelper.ConvertValue(sourceProp.GetValue(source, null), ownProp), null);
                        }
                    }
                }
            }

            /// <summary>
            /// Clears the local value of every dependency property held in a public static field of
            /// the container's type that is not declared readonly.
            /// </summary>
            public static void UnbindItem(DependencyObject target, object source)
            {
                if (target == source)
                {
                    return;
                }

                System.Reflection.FieldInfo[] dependencyProperties = target.GetType().GetFields(dpIdent);

                foreach (System.Reflection.FieldInfo f in dependencyProperties)
                {
                    if (f != null && !f.IsInitOnly)
                    {
                        DependencyProperty depP = f.GetValue(null) as DependencyProperty;
                        target.ClearValue(depP);
                    }
                }
            }

            /// <summary>
            /// TwoWay mode sends edits made on the container back to the item; if SetBinding
            /// throws, the exception is swallowed and the property stays unbound.
            /// </summary>
            public static void BindItemProperty(FrameworkElement target, DependencyProperty targetProperty, object source, string sourceProperty)
            {
                Binding b = new Binding(sourceProperty);
                b.Mode = BindingMode.TwoWay;
                b.Source = source;
                try
                {
                    target.SetBinding(targetProperty, b);
                }
                catch (Exception)
                {

                }
            }
        }
    }

    /// <summary>
    /// Every lookup assumes that ItemContainers and Items hold matching entries at the same
    /// positions.
    /// </summary>
    public class ItemContainerMapper<T> where T : class, new()
    {
        private BaseItemsControl<T> _parent;

        internal ItemContainerMapper(BaseItemsControl<T> parent)
        {
            this._parent = parent;
        }

        public T ContainerFromIndex(int index)
        {
            if (index < 0 || index >= _parent.ItemContainers.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Parameter 'index' is out of range for the ItemCollection");
            }

            return _parent.ItemContainers[index];
        }

        /// <summary>
        /// An item that is not in Items gives IndexOf -1, and the ItemContainers indexer then
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public T ContainerFromItem(Object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "Parameter 'item' cannot be null.");
            }

            //Try to access the container
            return _parent.ItemContainers[_parent.Items.IndexOf(item)];
        }

        public int IndexFromContainer(T container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container", "Parameter 'container' cannot be null.");
            }

            // Only mapped containers are accepted; a container still pending is reported as not
            // being in the collection.
            if (_parent.MapContainerItem.ContainsKey(container))
            {
                return _parent.ItemContainers.IndexOf(container);
            }

            //Throw an error if specified container is not in a container collection
            string s = container.ToString();
            // The message includes the container's ToString text whenever that text is not empty.
            if (string.IsNullOrEmpty(s))
            {
                s = "Specified container is not in a collection.";
            }
            else
            {
                s = string.Format("Container {0} is not in a collection.", s);
            }
            throw new ArgumentException(s, "container");
        }

        public Object ItemFromContainer(T container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container", "Parameter 'container' cannot be null.");
            }

            // ArgumentOutOfRangeException derives from ArgumentException, so both an unmapped
            // container and an index beyond Items fall back to returning the container itself.
            try
            {
                return _parent.Items[IndexFromContainer(container)];
            }
            catch (ArgumentException)
            {
                //if the container was not found, return the container.
                return container;
            }
        }
    }
}
