/*
 * A drop-down control whose popup hosts a TreeList found in the template under the name
 * PART_TreeList, and which mostly forwards its own settings to that inner list. The icon
 * templates, the parent key path and the checked-items source are copied across once, in
 * OnApplyTemplate. Indent, ShowCheckBoxes and ItemSelectedBackgroundIncludesIndentation are pushed
 * through UpdateInnerProperties there and each time the Indent or flag setters see a new value.
 * Checked items are not stored here: CheckedItems reads them straight from the inner list. Until the template has been applied
 * and the part found, the inner list reference is null and every forwarding step does nothing.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// A TreeList with a popup for selection.  
    /// </summary>
    public class DropDownTreeList : DropDownList
    {
        /// <summary>
        /// Backing value for ItemSelectedBackgroundIncludesIndentation. It is a plain field rather
        /// than a dependency property, so it cannot be bound or styled, and changes reach the inner
        /// list only through the setter.
        /// </summary>
        bool _includesIndentation = false;

        #region ParentItemKeyPath Behavior

        /// <summary>
        /// Identifies the <see cref="ParentItemKeyPath"/> Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ParentItemKeyPathProperty =
            DependencyProperty.Register("ParentItemKeyPath", typeof(string), typeof(DropDownTreeList), new PropertyMetadata(null, new PropertyChangedCallback(OnParentItemKeyPathChanged)));

        /// <summary>
        /// Gets or sets a string value that specifies the path to a child collection within an object.
        /// </summary>
        /// <value>A string representation of a path to a child collection within an object.</value>
        public string ParentItemKeyPath
        {
            get { return (string)GetValue(ParentItemKeyPathProperty); }
            set { SetValue(ParentItemKeyPathProperty, value); }
        }

        /// <summary>
        /// Called when the value of the <see cref="ParentItemKeyPathProperty" /> dependency property changes.
        /// </summary>
        private static void OnParentItemKeyPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DropDownTreeList).OnParentItemKeyPathChanged(e);
        }
        /// <summary>
        /// Extension point for derived classes, and empty here. The inner list receives
        /// ParentItemKeyPath only in OnApplyTemplate.
        /// </summary>
        protected virtual void OnParentItemKeyPathChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        #endregion

        #region Indent Behavior

        /// <summary>
        /// Default indentation per level is 30, and UpdateInnerProperties hands it to the inner
        /// list.
        /// </summary>
        double _indent = 30;

        /// <summary>
        /// Gets or sets the amount to indent child items by.
        /// </summary>
        /// <value>
        /// A double representing the amount to indent items.
        /// </value>
        public double Indent
        {
            get { return _indent; }
            // Setting the same value again does no work; only a real change calls
            // UpdateInnerProperties, which also resends ShowCheckBoxes and the indentation flag.
            set { if (value != _indent)
                {
                    _indent = value;
                    UpdateInnerProperties();
                }
            }
        }
        #endregion

        #region CheckedItems Behavior

        #region CheckedItems (read-only: ObservableCollection)

        /// <summary>
        /// Specifies the items that are checked.
        /// </summary>
        /// <value>An <see cref="ObservableCollection{Object}" />, which contains the items currently marked as checked.</value>
        public ObservableCollection<Object> CheckedItems
        {
            get
            {
                // Looks the part up again on every read and stores it in itemsControl, so reading
                // this property also refreshes the reference that the other forwarding methods
                // use.
                itemsControl = GetTemplateChild("PART_TreeList") as TreeList;
                if (itemsControl != null)
                    return itemsControl.CheckedItems;
                // Returns null, not an empty collection, when the template has not been applied or
                // has no TreeList named PART_TreeList.
                return null;
            }
        }
        #endregion

        #region CheckedItemsSource Behavior

        /// <summary>
        /// Identifies the <see cref="CheckedItemsSource"/> Dependency Property.
        /// </summary>
        public static readonly DependencyProperty CheckedItemsSourceProperty =
            DependencyProperty.Register("CheckedItemsSource", typeof(object), typeof(DropDownTreeList), new PropertyMetadata(null, new PropertyChangedCallback(OnCheckedItemsSourceChanged)));

        /// <summary>
        /// Gets or sets an item source which allows the control to bind to the CheckedItems collection.  This will allow the control to be preloaded
        /// with values on startup and also allows for binding.
        /// </summary>
        /// <value>
        /// An object containing the an item source to the collection.
        /// </value>
        public object CheckedItemsSource
        {
            get { return GetValue(CheckedItemsSourceProperty); }
            set { SetValue(CheckedItemsSourceProperty, value); }
        }

        /// <summary>
        /// Called when the value of the <see cref="CheckedItemsSourceProperty" /> dependency property changes.
        /// </summary>
        private static void OnCheckedItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            DropDownTreeList that = o as DropDownTreeList;
            // The callback is registered only for this class, so o is a DropDownTreeList here.
            that.OnCheckedItemsSourceChanged(e.OldValue, e.NewValue);
        }
        private void OnCheckedItemsSourceChanged(object oldValue, object newValue)
        {
            // Before the template is applied, the new source is only kept in the dependency
            // property; OnApplyTemplate copies it across once the inner list exists.
            if (itemsControl != null)
                itemsControl.CheckedItemsSource = newValue;
        }

        #endregion
        #endregion

        #region ItemSelectedBackgroundIncludesIndentation Behavior

        /// <summary>
        /// Gets or sets a value indicating whether the indentation should be considered part of the selection element.
        /// </summary>
        /// <value>
        /// A boolean value indicating if the indentation should be considered part of the selection element.
        /// </value>
        public bool ItemSelectedBackgroundIncludesIndentation
        {
            get { return _includesIndentation; }
            // Uses the same change check as Indent: only a different value calls
            // UpdateInnerProperties.
            set { if (value != _includesIndentation)
                {
                    _includesIndentation = value;
                    UpdateInnerProperties();
                }
            }
        }
        #endregion

        #region LeafIconTemplate
        /// <summary>
        /// Identifies the <see cref="LeafIconTemplate"/> Dependency Property.
        /// </summary>
        public static readonly DependencyProperty LeafIconTemplateProperty =
            DependencyProperty.Register("LeafIconTemplate", typeof(DataTemplate),
                typeof(DropDownTreeList), null);

        /// <summary>
        /// Gets or sets the template applied to the node icon of leaf (childless) nodes.
        /// </summary>
        /// <value>
        /// A DataTemplate applied to the node icon of leaf (childless) nodes.
        /// </value>
        public DataTemplate LeafIconTemplate
        {
            get { return GetValue(LeafIconTemplateProperty) as DataTemplate; }
            set { SetValue(LeafIconTemplateProperty, value); }
        }
        #endregion

        #region NonLeafIconTemplate
        /// <summary>
        /// Identifies the <see cref="NonLeafIconTemplate"/> Dependency Property.
        /// </summary>
        public static readonly DependencyProperty NonLeafIconTemplateProperty =
            DependencyProperty.Register("NonLeafIconTemplate", typeof(DataTemplate),
                typeof(DropDownTreeList), null);

        /// <summary>
        /// Gets or sets the template applied to the node icon of non-leaf nodes.
        /// </summary>
        /// <value>
        /// A DataTemplate applied to the node icon of non-leaf nodes.
        /// </value>
        public DataTemplate NonLeafIconTemplate
        {
            get { return GetValue(NonLeafIconTemplateProperty) as DataTemplate; }
            set { SetValue(NonLeafIconTemplateProperty, value); }
        }
        #endregion

        #region ctor

        public DropDownTreeList()
            : base()
        {
            // Makes the theme style keyed to this type, and therefore its template, apply instead
            // of the base drop-down's style.
            this.DefaultStyleKey = typeof(DropDownTreeList);
        }

        #endregion

        #region OnApplyTemplate

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call
        /// <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is
        /// called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Cached in itemsControl for later forwarding. It is null when the template has no
            // TreeList named PART_TreeList, and then none of the settings below are applied.
            itemsControl = GetTemplateChild("PART_TreeList") as TreeList;
            if (itemsControl != null)
            {
                // These four values are copied once; UpdateInnerProperties sends Indent,
                // ShowCheckBoxes and ItemSelectedBackgroundIncludesIndentation, here and from the
                // Indent and indentation-flag setters.
                itemsControl.LeafIconTemplate = LeafIconTemplate;
                itemsControl.NonLeafIconTemplate = NonLeafIconTemplate;                
                itemsControl.ParentItemKeyPath = ParentItemKeyPath;
                itemsControl.CheckedItemsSource = CheckedItemsSource;
                UpdateInnerProperties();
            }
        }

        /// <summary>
        /// Called to update the popup items control so that the popup contents reflect dependency property changes.
        /// </summary>
        private void UpdateInnerProperties()
        {
            // Does nothing before the template part exists; OnApplyTemplate sends the values then.
            if (itemsControl != null)
            {
                // Sends all three values together, so changing either Indent or the indentation
                // flag also resends the current ShowCheckBoxes.
                itemsControl.Indent = Indent;
                itemsControl.ShowCheckBoxes = ShowCheckBoxes;
                itemsControl.ItemSelectedBackgroundIncludesIndentation = ItemSelectedBackgroundIncludesIndentation;
            }
        }


        #endregion

    }
}
